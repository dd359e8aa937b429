/*
 * Extends IProxyClient with events for shutdown, request callbacks, open trades, quotes and
 * balance, plus properties keeping the last balance, trades and time offset received.
 */
using System;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    public interface IProxyClientExt : IProxyClient
    {
        event Action ShutdownTriggered;
        event Action<BoRequestCallback> RequestCallbackReceived;
        event Action<BoTrade[]> OpenTradesUpdated;
        event Action<BoQuote> QuoteReceived;
        event Action<double> BalanceUpdated;

        double Balance { get; }
        BoTrade[] LastTrades { get; }
        TimeSpan TimeOffset { get; }
    }
}
