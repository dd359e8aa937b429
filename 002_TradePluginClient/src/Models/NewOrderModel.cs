/*
 * Sends one-off trade requests and matches each reply to its request by Guid. A request is stored
 * before it is sent, so even a fast reply finds it, and the reply removes it, so each request is
 * reported through Callback at most once. Replies with an unknown Guid are only logged. A failed
 * send raises MessageRequest and drops the stored request.
 */
using System;
using System.Collections.Concurrent;
using NLog;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Data;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Properties;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.Models
{
    public class NewOrderModel
    {
        private static readonly Logger Logger = LogManager.GetLogger("NewOrderModel");

        private readonly IProxyService _proxyService;

        /// <summary>
        /// Pending requests are keyed by Guid; sending a request whose Guid is already pending
        /// replaces the earlier entry.
        /// </summary>
        protected readonly ConcurrentDictionary<Guid, BoRequest> Requests = new ConcurrentDictionary<Guid, BoRequest>();

        public event Action<BoRequest, BoRequestCallback> Callback = delegate { };
        public event EventHandler<MessageEventArgs> MessageRequest = delegate { };

        public NewOrderModel(IProxyService proxyService, IProxyClientExt proxyClient)
        {
            _proxyService = proxyService;

            proxyClient.RequestCallbackReceived += OnCallback;
        }

        private void OnCallback(BoRequestCallback callback)
        {
            BoRequest request;
            if (Requests.TryRemove(callback.Guid, out request))
            {
                OnCallback(request, callback);
            }
            else
            {
                Logger.Warn("Request not found in queue: " + callback.Guid);
            }
        }

        /// <summary>
        /// This overridable hook runs after the request has left the queue; it logs by outcome and
        /// then raises Callback.
        /// </summary>
        protected virtual void OnCallback(BoRequest request, BoRequestCallback callback)
        {
            if (callback.IsError)
            {
                Logger.Warn("Request {0} failed: {1}", request, callback);    
            }
            else
            {
                Logger.Info("Request {0} successful: {1}", request, callback);
            }

            Callback(request, callback);
        }

        public void SendRequest(BoRequest request)
        {
            try
            {
                Requests[request.Guid] = request;
                Logger.Info("Sending request " + request);
                _proxyService.SendRequest(request);
                Logger.Info("Request #{0} sent", request.Guid);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to send request " + request, ex);
                OnMessageRequest(Translations.UnableOpen, request.ToStringLocalized() + Environment.NewLine + ex.Message);
                // The entry is removed after the message so a failed request does not stay
                // pending.
                Requests.TryRemove(request.Guid, out request);
            }
        }

        protected virtual void OnMessageRequest(string title, string message)
        {
            MessageRequest(this, new MessageEventArgs(title, message));
        }
    }
}
