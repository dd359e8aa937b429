/*
 * Buffers BoRequest items in a thread-safe first-in-first-out queue, logging each enqueue and each
 * successful dequeue, and forwards callbacks to subscribers of CallbackReceived. Consumers poll
 * TryDequeue.
 */
namespace TradePlugin.Proxy.Queues
{
    using System;
    using System.Collections.Concurrent;

    using TradePlugin.Proxy.Data;

    internal sealed class RequestQueue : IRequestQueue
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("RequestQueue");
        private readonly ConcurrentQueue<BoRequest> _queue = new ConcurrentQueue<BoRequest>();

        public void Enqueue(BoRequest value)
        {
            Logger.Info($"Request queued: {value}");
            _queue.Enqueue(value);
        }

        public bool TryDequeue(out BoRequest value)
        {
            // On an empty queue this returns false, leaves value null and logs nothing.
            if (_queue.TryDequeue(out value))
            {
                Logger.Info($"Request dequeued: {value}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The no-op initial handler keeps the delegate non-null, so Callback can invoke it without
        /// subscribers.
        /// </summary>
        public event Action<BoRequestCallback> CallbackReceived = s => { };

        public void Callback(BoRequestCallback callback)
        {
            Logger.Info($"Callback received: {callback}");
            // Handlers run synchronously on the caller's thread.
            CallbackReceived(callback);
        }
    }
}
