/*
 * Wraps a BoTrade for one row of the orders list. CloseTime.HasValue decides whether the trade is
 * open or closed. Closed trades show their profit and result in colour and bold. Open trades show
 * the possible payout and a ProgressBlock bound back to this model. The ProgressBlock reads
 * Interval, Elapsed and Remaining, and these are measured against the local clock shifted by the
 * server time offset. ClosePrice is the only value that raises change notification, and it is set
 * through SetCurrentPrice.
 */
using System;
using System.Windows;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Prism;
using TradePlugin.Client.Properties;
using TradePlugin.Client.Views.UserControls;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.ViewModels
{
    public class TradeViewModel : BindableBase
    {
        private readonly TimeSpan _timeOffset;
        private decimal _closePrice;

        public decimal ClosePrice
        {
            get { return _closePrice; }
            private set { SetProperty(ref _closePrice, value); }
        }

        public BoTrade Trade { get; private set; }

        public TradeViewModel(BoTrade trade, TimeSpan timeOffset)
        {
            _timeOffset = timeOffset;
            Trade = trade;
            // Starts from the trade's own ClosePrice. For open trades, SetCurrentPrice later
            // replaces it with live prices.
            ClosePrice = trade.ClosePrice;
        }

        public string ProfitDescription
        {
            get
            {
                if (Trade.CloseTime.HasValue)
                {
                    return Trade.Profit.ToString();
                }
                else
                {
                    // The possible profit is Amount times Payout percent. For example, an amount
                    // of 100 at payout 80 gives a profit of 80, shown followed by "(80%)".
                    var profit = Trade.Amount*Trade.Payout/100.0m;
                    return String.Format("{0} ({1}%)", profit, Trade.Payout);
                }
            }
        }

        public object ProfitContent
        {
            get
            {
                // A new TextBlock is built on every read, so no UI element is shared between
                // bindings.
                var textBlock = new System.Windows.Controls.TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Text = ProfitDescription
                };
                if (Trade.CloseTime.HasValue)
                {
                    textBlock.Foreground = GetResultColor();
                    textBlock.FontWeight = FontWeights.Bold;
                }

                return textBlock;
            }
        }

        public object ProgressContent
        {
            get
            {
                if (Trade.CloseTime.HasValue)
                {
                    // The result comes from the trade action applied to the open and close prices,
                    // as doubles, at the trade's digit count. The tooltip shows the close time in
                    // sortable "s" format.
                    var result = Trade.Action.GetResult(decimal.ToDouble(Trade.OpenPrice), decimal.ToDouble(Trade.ClosePrice), Trade.Digits);
                    return new System.Windows.Controls.TextBlock
                    {
                        HorizontalAlignment = HorizontalAlignment.Center,
                        TextAlignment = TextAlignment.Center,
                        FontWeight = FontWeights.Bold,
                        Text = result.ToStringLocalized(),
                        Foreground = result.ToBrush(),
                        ToolTip = Trade.CloseTime.Value.ToString("s")
                    };

                }

                return new ProgressBlock {Model = this};
            }
        }

        public TimeSpan Interval
        {
            get { return Trade.ExpirationTime - Trade.OpenTime; }
        }

        public TimeSpan Elapsed
        {
            get
            {
                // Estimates server time as the local clock plus the offset supplied by the orders
                // model.
                DateTime currentTime = DateTime.Now + _timeOffset;
                TimeSpan holdTime = currentTime - Trade.OpenTime.DateTime;
                TimeSpan waitTime = Interval;

                // Clamps to the range from zero to Interval. For example, with a 60 s interval a
                // trade opened 90 s ago gives 60 s elapsed and 0 remaining, and a trade whose open
                // time is still in the future gives 0 elapsed.
                if (holdTime.Ticks < 0)
                {
                    holdTime = TimeSpan.Zero;
                }
                else if (holdTime > waitTime)
                {
                    holdTime = waitTime;
                }

                return holdTime;
            }
        }

        public void SetCurrentPrice(decimal price)
        {
            // Once the trade is closed, quotes are ignored so the recorded close price stays.
            if (Trade.CloseTime.HasValue)
            {
                return;
            }

            ClosePrice = price;
        }

        public TimeSpan Remaining
        {
            get { return Interval - Elapsed; }
        }

        private System.Windows.Media.Brush GetResultColor()
        {
            // Uses the same result calculation as ProgressContent, so the colour matches the
            // result text.
            return Trade.Action.GetResult(decimal.ToDouble(Trade.OpenPrice), decimal.ToDouble(Trade.ClosePrice), Trade.Digits).ToBrush();
        }
    }
}
