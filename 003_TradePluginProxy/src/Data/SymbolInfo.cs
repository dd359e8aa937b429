using System.Collections.Generic;
using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// A tradable symbol: its configuration, amount range and the payout of each interval.
    /// </summary>
    public class SymbolInfo
    {
        public ClientSymbolConfiguration Configuration { get; set; }
        public AmountInfo AmountInfo { get; set; }
        public IEnumerable<IntervalPayout> IntervalPayouts { get; set; }
    }
}
