/*
 * Same callback method and event as the request queue, but generic over RequestBase-derived items.
 */
using System;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Proxy.Queues
{
    internal interface IRequestQueue<T> : IQueue<T> where T : RequestBase
    {
        event Action<BoRequestCallback> CallbackReceived;
        void Callback(BoRequestCallback callback);
    }
}
