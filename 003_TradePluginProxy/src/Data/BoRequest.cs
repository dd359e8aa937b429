/*
 * The request a client sends to open a binary option trade. A factory stamps it with a new Guid
 * and the local creation time, and a one-line text form is provided for logs.
 */
using System;
using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// Request to open a binary option trade.
    /// </summary>
    public class BoRequest : RequestBase
    {
        public BinaryAction Action { get; set; }
        public decimal Amount { get; set; }
        public string Symbol { get; set; }

        /// <summary>
        /// Interval in seconds.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// A percentage, as ToString and the localized text show it with a % sign.
        /// </summary>
        public decimal Payout { get; set; }
        public int Slippage { get; set; }
        public bool IsAutomatic { get; set; }

        /// <summary>
        /// deviation is stored as Slippage; Guid and Created are properties of RequestBase, set
        /// here for every new request.
        /// </summary>
        public static BoRequest Create(BinaryAction action, decimal amount, string symbol, int interval, decimal payout, int deviation, bool isAuto)
        {
            return new BoRequest
            {
                Guid = Guid.NewGuid(),
                Created = DateTime.Now,
                Action = action,
                Amount = amount,
                Symbol = symbol,
                Interval = interval,
                Payout = payout,
                Slippage = deviation,
                IsAutomatic = isAuto
            };
        }

        public override string ToString()
        {
            // Example: amount 10, interval 60, payout 80, slippage 3 and an automatic request give
            // "#<guid> <symbol> <action> 10 60s 80% slippage 3 auto"; " auto" is added only when
            // IsAutomatic is true.
            return string.Format("#{0} {1} {2} {3} {4}s {5}% slippage {6}{7}", Guid, Symbol, Action, Amount, Interval, Payout, Slippage,
                IsAutomatic ? " auto" : "");
        }
    }
}
