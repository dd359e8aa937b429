/*
 * Keeps a SignalR connection to one of the account's servers and tracks the ClientConfiguration it
 * delivers. Start opens a connection to an address chosen by the URL factory. Once connected, the
 * client calls GetConfiguration, and the server can also push UpdateConfiguration. A failed
 * configuration call, or a timer tick that finds the connection not connected, reports the current
 * address to the factory's Blacklist and reconnects. Changed server URL lists in a configuration
 * are passed back to the factory.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web.Script.Serialization;
using Microsoft.AspNet.SignalR.Client;
using NLog;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    internal class SignalrClient : IConfigurationClient, IDisposable
    {
        private readonly AccountInfo _accountInfo;
        private readonly IUrlFactory _urlFactory;
        /// <summary>
        /// Checks the connection state every 5000 ms once Start has run.
        /// </summary>
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(5000);
        
        private SignalrConnection _connection;

        public ClientConfiguration ClientConfiguration { get; private set; }

        public event Action<ClientConfiguration> ConfigurationUpdated = b => { };
        private static readonly Logger Logger = LogManager.GetLogger("SignalrClient");

        public SignalrClient(AccountInfo accountInfo, UrlFactory urlFactory)
        {
            Logger.Info("Created: account '{0}', server '{1}'", accountInfo.Login, accountInfo.Server);
            if(urlFactory == null)
                throw new ArgumentNullException("urlFactory");

            _accountInfo = accountInfo;
            _urlFactory = urlFactory;

            _timer.Elapsed += TimerOnElapsed;
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                // checking connection status
                if(_connection.HubConnection.State != ConnectionState.Connected)
                {
                    Logger.Warn("Connection to '{0}' failed", _connection.Url);
                    RestartHubConnection();
                }
            }
            catch(Exception ex)
            {
                Logger.Warn("Unexpected exception", ex);
            }
            _timer.Start();
        }

        public void Start()
        {
            RestartHubConnection();

            _timer.Start();
        }

        // The timer and a failed download may restart at once; one restart runs at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void RestartHubConnection()
        {
            // Passing false reports the dropped address to the factory's Blacklist before the new
            // address is requested.
            DisposeConnection(false);

            try
            {
                _connection = CreateConnection();
                // Start returns a task that is not awaited, so an asynchronous connect failure
                // surfaces only through the state check on the timer.
                _connection.HubConnection.Start();
            }
            catch(Exception ex)
            {
                Logger.WarnException("Unable to start", ex);
            }
        }

        private SignalrConnection CreateConnection()
        {
            var addr = _urlFactory.GetUrl(_accountInfo.Server);
            Logger.Info("Picked url '{0}' for server '{1}'", addr, _accountInfo.Server);
            Logger.Info("Starting hub connection to " + addr);

            var result = new SignalrConnection(_accountInfo, addr);
            // Handlers are attached before Start so the Connected transition and early pushes are
            // not missed.
            result.HubConnection.StateChanged += HubConnectionOnStateChanged;
            result.ConfigurationUpdated += OnConfigurationUpdated;
            return result;
        }

        private void OnConfigurationUpdated(ClientConfiguration configuration)
        {
            Logger.Info("Configuration updated: "+Environment.NewLine+configuration);
            if(configuration != null)
            {
                // URL lists are compared by their JSON text, which is order-sensitive, and a null
                // list differs from an empty one; only a real change reaches AddUrls.
                var serializer = new JavaScriptSerializer();
                var newUrls = serializer.Serialize(configuration.ServerUrls);
                var oldUrls = serializer.Serialize(ClientConfiguration?.ServerUrls);
                if(newUrls != oldUrls)
                    _urlFactory.AddUrls(_accountInfo.Server, configuration.ServerUrls);
            }

            // A null configuration is still stored and announced.
            ClientConfiguration = configuration;
            ConfigurationUpdated(configuration);
        }

        private void HubConnectionOnStateChanged(StateChange stateChange)
        {
            Logger.Info("Connection state: {0} -> {1} ({2})",
                stateChange.OldState, stateChange.NewState, _connection.Url);

            switch(stateChange.NewState)
            {
                case ConnectionState.Connected:
                    OnConnected();
                    break;
            }
        }

        private void OnConnected()
        {
            Logger.Info("Connected, requesting configuration");
            try
            {
                // ContinueWith runs whether the invoke succeeded or faulted; the continuation
                // sorts that out through task.Result.
                DownloadConfiguration()
                    .ContinueWith(OnConfigurationDownloaded);
            }
            catch (Exception ex)
            {
                OnConnectedExceptionHandler(ex);
            }
        }

        private void OnConfigurationDownloaded(System.Threading.Tasks.Task<ClientConfiguration> task)
        {
            try
            {
                Logger.Debug("Configuration download task finished");
                // Result rethrows a faulted invocation as an AggregateException, which leads to a
                // restart.
                OnConfigurationUpdated(task.Result);
            }
            catch (Exception ex)
            {
                OnConnectedExceptionHandler(ex);
            }
        }

        private void OnConnectedExceptionHandler(Exception ex)
        {
            Logger.Error("Unable to invoke function GetConfiguration", ex);
            RestartHubConnection();
        }

        private System.Threading.Tasks.Task<ClientConfiguration> DownloadConfiguration()
        {
            return _connection.HubProxy.Invoke<ClientConfiguration>("GetConfiguration");
        }

        public void Dispose()
        {
            _timer.Dispose();
            DisposeConnection(true);
        }

        /// <summary>
        /// disposing is true only from Dispose, where the address is dropped without blacklisting.
        /// Handlers are detached before disposal so state changes of the old connection no longer
        /// reach this client.
        /// </summary>
        private void DisposeConnection(bool disposing)
        {
            var conn = _connection;
            if(conn != null)
            {
                if(!disposing)
                    _urlFactory.Blacklist(_accountInfo.Server, conn.Url);
                conn.HubConnection.StateChanged -= HubConnectionOnStateChanged;
                conn.ConfigurationUpdated -= OnConfigurationUpdated;
                conn.Dispose();
            }
        }
    }
}
