/*
 * WCF callback object that stores the balance, trades and time offset pushed to it and forwards
 * each push to the matching event.
 */
using System;
using System.ServiceModel;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    /// <summary>
    /// Multiple concurrency with no synchronization context lets callbacks run at once on pool
    /// threads, so event handlers must marshal to the UI themselves.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed class ProxyClient : IProxyClientExt
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action ShutdownTriggered = () => { };
        public event Action<BoRequestCallback> RequestCallbackReceived = b => { };
        public event Action<BoTrade[]> OpenTradesUpdated = b => { };
        public event Action<BoQuote> QuoteReceived = b => { };
        public event Action<double> BalanceUpdated = b => { };


        public TimeSpan TimeOffset { get; private set; }

        public double Balance { get; private set; }
        public BoTrade[] LastTrades { get; private set; }

        /// <summary>
        /// The property is set before the event fires, so handlers reading LastTrades already see
        /// the new array.
        /// </summary>
        public void UpdateTrades(BoTrade[] trades)
        {
            LastTrades = trades;
            OpenTradesUpdated(trades);
        }

        public void UpdateBalance(double balance)
        {
            Balance = balance;
            BalanceUpdated(balance);
        }

        public void Shutdown()
        {
            ShutdownTriggered();
        }

        public void RequestCallback(BoRequestCallback callback)
        {
            RequestCallbackReceived(callback);
        }

        public void UpdatePrice(BoQuote quote)
        {
            QuoteReceived(quote);
        }

        public void UpdateTimeOffset(TimeSpan timeOffset)
        {
            TimeOffset = timeOffset;
        }
    }
}
