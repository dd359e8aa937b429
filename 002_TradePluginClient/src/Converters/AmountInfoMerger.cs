/*
 * WPF multi-binding converter that narrows an AmountInfo's stepped amounts to the range an
 * IntervalPayout allows. It returns a new AmountInfo holding the bounds that can actually be
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.Converters
{
    class AmountInfoMerger : IMultiValueConverter
    {
        public static readonly IMultiValueConverter Instance = new AmountInfoMerger();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other shape of input, including unset binding values, gives null.
            if (values.Length != 2)
            {
                return null;
            }

            var amountInfo = values[0] as AmountInfo;
            var intervalPayout = values[1] as IntervalPayout;

            if (intervalPayout == null || amountInfo == null)
            {
                return null;
            }

            var amounts = new SortedSet<decimal>();

            // A range maximum of 0 or less means the payout sets no upper limit.
            var configMax = intervalPayout.AmountRange.Max > 0 ? intervalPayout.AmountRange.Max : amountInfo.Max;
            var max = Math.Min(configMax, amountInfo.Max);

            // Example: Min 10, Max 100 and Step 10 with a range of 25 to 60 keep 30, 40, 50 and
            // 60, so the result is Min 30, Max 60, Step 10.
            for (var val = amountInfo.Min; val <= max; val += amountInfo.Step)
            {
                if (val >= intervalPayout.AmountRange.Min)
                {
                    amounts.Add(val);
                }
            }

            // When no amount can be reached, the result has all-zero bounds rather than being
            // null.
            if (amounts.Any() == false)
            {
                return new AmountInfo
                {
                    Symbol = amountInfo.Symbol,
                    Min = 0,
                    Max = 0,
                    Step = 0
                };
            }

            return new AmountInfo
            {
                Symbol = amountInfo.Symbol,
                Min = amounts.Min,
                Max = amounts.Max,
                Step = amountInfo.Step
            };

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
