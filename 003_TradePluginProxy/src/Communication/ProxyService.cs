/*
 * The proxy's WCF service for the client, run as one shared instance that may be called
 * concurrently. The Update... methods store the latest trades, per-symbol prices and time offset
 * so the Get... calls can answer. Each update is also forwarded through the callback channel of
 * the client that registered last. Client requests go into the request queue, and the queue's
 * callbacks are forwarded the same way. A failed callback drops the client until Register is
 * called again.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using NLog;
using TradePlugin.Proxy.Data;
using TradePlugin.Proxy.Queues;
using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Communication
{
    /// <summary>
    /// The service the client calls. Keeps what the terminal last reported for the Get... calls
    /// and pushes each update to the client that registered last.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class ProxyService : IProxyService
    {
        private static readonly Logger Logger = LogManager.GetLogger("ProxyService");

        private readonly ClientInfo _clientInfo;
        private readonly IRequestQueue _queue;
        /// <summary>
        /// Keyed by symbol, so each quote replaces the previous one for its symbol and GetPrices
        /// returns the latest quote per symbol.
        /// </summary>
        private readonly ConcurrentDictionary<string, BoQuote> _prices = new ConcurrentDictionary<string, BoQuote>();
        /// <summary>
        /// Starts empty, so GetOpenTrades returns an empty array before any update.
        /// </summary>
        private BoTrade[] _trades = new BoTrade[0];
        private TimeSpan _timeOffset;
        /// <summary>
        /// Replaced by each Register and cleared by Notify when a callback fails.
        /// </summary>
        private IProxyClient _client;

        public ProxyService(ClientInfo clientInfo, IRequestQueue queue)
        {
            _clientInfo = clientInfo;
            _queue = queue;
            _queue.CallbackReceived += callback => Notify(client => client.RequestCallback(callback));
        }

        /// <summary>
        /// The address of the service of the terminal process with the given id.
        /// </summary>
        public static string GetAddress(int processId)
        {
            // The process id is appended to a fixed named-pipe base, so each terminal process has
            // its own address.
            return "net.pipe://localhost/TradePlugin/" + processId;
        }

        public void Register()
        {
            // Must be called within the client's session. A later Register replaces the earlier
            // channel, so only one client receives updates.
            _client = OperationContext.Current.GetCallbackChannel<IProxyClient>();
            Logger.Info("Client registered");
        }

        public bool Heartbeat()
        {
            // The answer only matters in that the call gets through, which is what the client's
            // heartbeat tests.
            return true;
        }

        public void SendRequest(BoRequest request)
        {
            // The request is only queued; its outcome arrives later through RequestCallback.
            _queue.Enqueue(request);
        }

        public BoQuote[] GetPrices()
        {
            return _prices.Values.ToArray();
        }

        public TimeSpan GetTimeOffset()
        {
            return _timeOffset;
        }

        public BoTrade[] GetOpenTrades()
        {
            // Returns the array last passed to UpdateTrades as it is.
            return _trades;
        }

        public int GetProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }

        public ClientInfo GetClientInfo()
        {
            return _clientInfo;
        }

        public void UpdateTrades(BoTrade[] trades)
        {
            _trades = trades;
            Notify(client => client.UpdateTrades(trades));
        }

        public void UpdateBalance(double balance)
        {
            Notify(client => client.UpdateBalance(balance));
        }

        public void UpdatePrice(BoQuote quote)
        {
            _prices[quote.Symbol] = quote;
            Notify(client => client.UpdatePrice(quote));
        }

        public void UpdateTimeOffset(TimeSpan timeOffset)
        {
            _timeOffset = timeOffset;
            Notify(client => client.UpdateTimeOffset(timeOffset));
        }

        public void Shutdown()
        {
            Notify(client => client.Shutdown());
        }

        /// <summary>
        /// A client that can no longer be reached is dropped until one registers again.
        /// </summary>
        private void Notify(Action<IProxyClient> action)
        {
            // The field is read once, so a concurrent Register or reset cannot change the client
            // between the null check and the call.
            var client = _client;
            if (client == null)
            {
                return;
            }

            try
            {
                // Exceptions stop here, so a lost client never breaks the caller's update path.
                action(client);
            }
            catch (Exception ex)
            {
                Logger.Warn("Client is not reachable", ex);
                _client = null;
            }
        }
    }
}
