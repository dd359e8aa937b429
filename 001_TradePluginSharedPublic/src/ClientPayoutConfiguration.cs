/*
 * Groups symbols and interval lengths with payout info, an amount range and an auto-trade flag,
 * and formats them as one line of text.
 */
using System;
using System.Linq;

namespace TradePlugin.Shared.Public
{
    public class ClientPayoutConfiguration
    {
        public string[] Symbols
        {
            get; set;
        }

        public int[] Intervals
        {
            get; set;
        }

        public PayoutInfo PayoutInfo
        {
            get; set;
        }

        public AmountRange AmountRange
        {
            get;
            set;
        }

        public bool AutoTradeEnabled
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Each interval is read as seconds, so 90 prints as 00:01:30, and both Symbols and
            // Intervals must be non-null here.
            return $"Symbols: {string.Join(", ", Symbols)}, Payouts: {PayoutInfo}, Intervals = {string.Join(", ", Intervals.Select(i => TimeSpan.FromSeconds(i)))}, AutoTrade = {AutoTradeEnabled}";
        }
    }
}
