using System;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// A price of one symbol as the terminal sends it.
    /// </summary>
    public class BoQuote
    {
        public string Symbol { get; set; }
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
        public DateTime Time { get; set; }
    }
}
