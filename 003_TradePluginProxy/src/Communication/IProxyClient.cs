/*
 * Callback contract the proxy uses to push terminal data to the client. Each operation is one-way,
 * so the proxy does not wait for the client to handle it.
 */
using System;
using System.ServiceModel;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Communication
{
    /// <summary>
    /// Callback contract: what the proxy pushes to the registered client.
    /// </summary>
    public interface IProxyClient
    {
        [OperationContract(IsOneWay = true)]
        void UpdateTrades(BoTrade[] trades);

        [OperationContract(IsOneWay = true)]
        void UpdateBalance(double balance);

        [OperationContract(IsOneWay = true)]
        void UpdatePrice(BoQuote quote);

        [OperationContract(IsOneWay = true)]
        void UpdateTimeOffset(TimeSpan timeOffset);

        [OperationContract(IsOneWay = true)]
        void RequestCallback(BoRequestCallback callback);

        /// <summary>
        /// Asks the client to close; the client queues its own shutdown on the UI thread.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Shutdown();
    }
}
