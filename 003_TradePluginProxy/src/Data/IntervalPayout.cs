using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// Payout and amount range of one interval (in seconds).
    /// </summary>
    public class IntervalPayout
    {
        public int Interval { get; set; }
        public PayoutInfo PayoutInfo { get; set; }
        public AmountRange AmountRange { get; set; }
    }
}
