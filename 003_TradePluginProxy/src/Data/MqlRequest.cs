using System.Runtime.InteropServices;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// The next request, written for the expert advisor: Type is 0 (buy) for the first action of
    /// the action type and 1 (sell) for the second.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MqlRequest
    {
        public string Symbol;
        public int Type;
        public double Amount;
        public int Slippage;
        public string Id;
        public string Comment;
    }
}
