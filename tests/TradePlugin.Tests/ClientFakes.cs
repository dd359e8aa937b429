/*
 * Fakes for the client's proxy service, progress dialog, configuration client and symbol spy, so
 * tests can run the client's models in one process without a terminal or windows. Requests and
 * callbacks land in blocking collections that a test takes from with a timeout. Configuration
 * pushes go straight to subscribers when a test calls Update.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Hooking;
using TradePlugin.Client.ViewModels;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Tests
{
    /// <summary>
    /// Answers where the proxy would; keeps the requests sent to it, or throws SendError.
    /// GetOpenTrades waits until OpenTradesReleased is set, so that a test subscribes before
    /// OrdersModel's initial load.
    /// </summary>
    class FakeProxyService : IProxyService
    {
        public readonly BlockingCollection<BoRequest> Requests = new BlockingCollection<BoRequest>();
        public readonly ManualResetEventSlim OpenTradesReleased = new ManualResetEventSlim();
        public BoQuote[] Prices = new BoQuote[0];
        public BoTrade[] Trades = new BoTrade[0];
        public Exception SendError;

        public void Register() { }
        public bool Heartbeat() { return true; }
        /// <summary>
        /// Throws before adding, so a failing send leaves Requests unchanged and the caller's error
        /// handling runs instead.
        /// </summary>
        public void SendRequest(BoRequest request) { if (SendError != null) throw SendError; Requests.Add(request); }
        public BoQuote[] GetPrices() { return Prices; }
        public TimeSpan GetTimeOffset() { return TimeSpan.Zero; }
        public BoTrade[] GetOpenTrades() { OpenTradesReleased.Wait(); return Trades; }
        public int GetProcessId() { return 0; }
        public ClientInfo GetClientInfo() { return null; }
    }

    /// <summary>
    /// Confirms every request where a dialog would ask; keeps the callbacks it gets.
    /// </summary>
    class FakeProgressViewModel : IProgressViewModel
    {
        public readonly BlockingCollection<Tuple<BoRequest, BoRequestCallback>> Callbacks = new BlockingCollection<Tuple<BoRequest, BoRequestCallback>>();

        public void Callback(BoRequest request, BoRequestCallback callback) { Callbacks.Add(Tuple.Create(request, callback)); }
        public Task<bool> Confirm(BoRequest request) { return Task.FromResult(true); }
        public void ShowProgress(BoRequest request) { }
    }

    class FakeConfigurationClient : IConfigurationClient
    {
        /// <summary>
        /// Starts with an empty handler so Update can raise the event when no subscriber is
        /// attached.
        /// </summary>
        public event Action<ClientConfiguration> ConfigurationUpdated = c => { };
        public ClientConfiguration ClientConfiguration { get; private set; }

        public void Start() { }

        /// <summary>
        /// Stores the configuration before raising the event, so a subscriber that reads
        /// ClientConfiguration sees the new value; null is passed on as is.
        /// </summary>
        public void Update(ClientConfiguration configuration)
        {
            ClientConfiguration = configuration;
            ConfigurationUpdated(configuration);
        }
    }

    class FakeSymbolSpy : ISymbolSpy
    {
        /// <summary>
        /// The empty handler lets the event exist without subscribers; nothing in this fake raises
        /// it.
        /// </summary>
        public event Action<string> SymbolSelected = s => { };
    }
}
