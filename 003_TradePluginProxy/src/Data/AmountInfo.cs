namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// Amount range of one symbol as the terminal allows it.
    /// </summary>
    public class AmountInfo
    {
        public string Symbol { get; set; }
        public decimal Min { get; set; }
        public decimal Max { get; set; }
        public decimal Step { get; set; }
    }
}
