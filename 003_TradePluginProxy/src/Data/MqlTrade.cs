using System.Runtime.InteropServices;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// A trade as the expert advisor passes it; times are the terminal's, in seconds since 1970,
    /// and CloseTime is 0 while the trade is open.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MqlTrade
    {
        public int Ticket;
        public string Symbol;
        public double Amount;
        public double OpenPrice;
        public double ClosePrice;
        public int OpenTime;
        public int CloseTime;
        public double Profit;
        public int Digits;
        public string Comment;
    }
}
