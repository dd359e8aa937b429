/*
 * Combines the client configuration with per-symbol amount data into a list of SymbolInfo sorted
 * by name. A symbol is kept only if it has both amount data and at least one payout interval.
 * GetPayouts gathers, for one symbol, each interval once from the payout configurations that list
 * that symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Data
{
    static class DataExtensions
    {
        private static readonly Logger Logger = LogManager.GetLogger("DataExtensions");

        public static IEnumerable<SymbolInfo> Merge(ClientConfiguration clientConfiguration, IEnumerable<AmountInfo> amountInfo, bool autoTrade)
        {
            // ToDictionary throws if two AmountInfo entries share a symbol.
            var symbolAmountInfo = amountInfo.ToDictionary(info => info.Symbol, info => info);
            var symbolInfos = new List<SymbolInfo>(clientConfiguration.Symbols.Count());

            foreach (var clientSymbolConfiguration in clientConfiguration.Symbols)
            {
                var symbol = clientSymbolConfiguration.Name;
                // With autoTrade set, only configurations with AutoTradeEnabled count; otherwise
                // all of them do.
                var intervalPayouts = GetPayouts(clientConfiguration.PayoutConfigurations.Where(conf => autoTrade == false || conf.AutoTradeEnabled),
                    symbol);

                AmountInfo amountInfoValue;
                if (intervalPayouts.Any() && symbolAmountInfo.TryGetValue(symbol, out amountInfoValue))
                {
                    symbolInfos.Add(new SymbolInfo
                    {
                        Configuration = clientSymbolConfiguration,
                        AmountInfo = amountInfoValue,
                        IntervalPayouts = intervalPayouts
                    });
                }
            }

            // Ordinal comparison sorts by character code, so 'Z' comes before 'a'.
            symbolInfos.Sort((s1, s2) => String.Compare(s1.Configuration.Name, s2.Configuration.Name, StringComparison.Ordinal));

            return symbolInfos;
        }

        private static List<IntervalPayout> GetPayouts(this IEnumerable<ClientPayoutConfiguration> configurations, string symbol)
        {
            var list = new List<IntervalPayout>();

            foreach (var configuration in configurations.Where(c => c.Symbols.Contains(symbol)))
            {
                foreach (var interval in configuration.Intervals)
                {
                    // The first configuration that lists an interval supplies its payout and
                    // amount range. Example: A with 60 and 300, then B with 300 and 900, give 60
                    // and 300 from A and 900 from B.
                    if (list.Any(p => p.Interval == interval) == false)
                    {
                        list.Add(new IntervalPayout { Interval = interval, PayoutInfo = configuration.PayoutInfo, AmountRange = configuration.AmountRange });
                    }
                }
            }

            list.Sort((p1, p2) => p1.Interval.CompareTo(p2.Interval));
            return list;
        }
    }
}
