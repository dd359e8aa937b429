/*
 * Queue of BoRequest items with a Callback method and a CallbackReceived event, both carrying
 * BoRequestCallback.
 */
namespace TradePlugin.Proxy.Queues
{
    using System;

    using TradePlugin.Proxy.Data;

    internal interface IRequestQueue : IQueue<BoRequest>
    {
        event Action<BoRequestCallback> CallbackReceived;

        void Callback(BoRequestCallback callback);
    }
}
