/*
 * Polls a configuration endpoint on a timer for one account and raises ConfigurationUpdated when a
 * new configuration arrives. Each tick asks the URL factory for a URL if none is held, then
 * requests '{url}/configuration/{login}' with the last ETag. On success it stores the result,
 * passes its server URLs back to the factory and adjusts the poll period. An empty or unparsable
 * body blacklists the URL, while a 304 or another HTTP error keeps it. Nothing is fetched until
 * Start creates the timer.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using NLog;
using Newtonsoft.Json;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    public class RestClient : IConfigurationClient, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("RestClient");

        private string _fastestUrl;
        /// <summary>
        /// Starts as '0' so even the first request carries an If-None-Match header, and it is
        /// replaced by each non-empty ETag returned.
        /// </summary>
        private string _etag = "0";
        private Timer _timer;
        /// <summary>
        /// The poll period is in milliseconds and is replaced by the configuration's RequestPeriod
        /// once one arrives.
        /// </summary>
        private int _period = 10 * 1000;
        private readonly IUrlFactory _urlFactory;
        private readonly AccountInfo _accountInfo;
        private ClientConfiguration _clientConfiguration;
        private readonly object _fetchLock = new object();

        /// <summary>
        /// The event starts with an empty handler so that the Invoke below never meets a null
        /// delegate.
        /// </summary>
        public event Action<ClientConfiguration> ConfigurationUpdated = b => { };

        public RestClient(AccountInfo accountInfo, IUrlFactory urlFactory)
        {
            Logger.Info("Created: account '{0}', server '{1}'", accountInfo.Login, accountInfo.Server);
            if (urlFactory == null)
            {
                throw new ArgumentNullException("urlFactory");
            }

            _accountInfo = accountInfo;
            _urlFactory = urlFactory;
        }

        public void Start()
        {
            if (_timer == null)
            {
                // A due time of 0 runs the first fetch at once on a thread-pool thread. Calling
                // Start again does nothing while the timer exists.
                _timer = new Timer(TimerOnElapsed, null, 0, _period);
            }
        }

        public ClientConfiguration ClientConfiguration
        {
            get
            {
                return _clientConfiguration;
            }
            private set
            {
                _clientConfiguration = value;
            }
        }

        void TimerOnElapsed(object state)
        {
            // A tick that comes while the last fetch still runs is skipped.
            if (!Monitor.TryEnter(_fetchLock))
            {
                return;
            }

            try
            {
                GetConfiguration();
            }
            catch (Exception e)
            {
                Logger.Warn("Unexpected exception", e);
            }
            finally
            {
                Monitor.Exit(_fetchLock);
            }
        }

        private void GetConfiguration()
        {
            // The URL is chosen lazily and kept across ticks until it is blacklisted.
            if (_fastestUrl == null)
            {
                _fastestUrl = _urlFactory.GetUrl(_accountInfo.Server);
                Logger.Info("Picked url '{0}' for server '{1}'", _fastestUrl, _accountInfo.Server);
            }

            // The factory gave no URL, so this tick ends and the next tick asks again.
            if(_fastestUrl == null)
            {
                return; 
            }

            ClientConfiguration clientConfiguration = null;

            try
            {
                using (var client = new WebClient())
                {
                    if (string.IsNullOrEmpty(_etag) == false)
                    {
                        client.Headers.Add("If-None-Match", _etag);
                    }

                    var url = new StringBuilder();
                    url.AppendFormat("{0}/configuration/{1}", _fastestUrl, _accountInfo.Login);

                    var data = client.DownloadString(url.ToString());
                    // 204 comes without content and throws nothing, so it is caught as bad data
                    // below and drops the URL too.
                    if (string.IsNullOrEmpty(data))
                    {
                        throw new InvalidOperationException("No configuration for login " + _accountInfo.Login);
                    }

                    var newETag = client.ResponseHeaders?.Get("ETag");

                    if (String.IsNullOrEmpty(newETag) == false)
                    {
                        _etag = newETag;
                    }

                    clientConfiguration = JsonConvert.DeserializeObject<ClientConfiguration>(data);
                }

            }
            catch (WebException we)
            {
                if (we.Response != null)
                {
                    var r = (HttpWebResponse)we.Response;

                    var status = r.StatusCode;
                    // WebClient raises a 304 as a WebException, and the held configuration is
                    // still current, so nothing is logged or changed.
                    if (status == HttpStatusCode.NotModified)
                        return;

                    // WebClient does not throw on 204 (the empty answer above drops the URL), so
                    // this branch is not reached by it. Other HTTP errors keep the URL.
                    if (status == HttpStatusCode.NoContent)
                    {
                        BlackListUrl();
                    }
                }

                Logger.Warn("Web Exception", we);
                return;
            }
            catch (Exception ex)
            {
                // Any other failure here, such as a body that is not valid JSON, drops the URL so
                // that the next tick asks for a new one.
                BlackListUrl();
                Logger.Warn("Exception", ex);
                return;
            }

            // A body that deserializes to null, such as the JSON literal null, leaves the current
            // configuration untouched.
            if (clientConfiguration != null)
            {
                _clientConfiguration = clientConfiguration;

                _urlFactory.AddUrls(_accountInfo.Server, clientConfiguration.ServerUrls);

                if (_period != clientConfiguration.RequestPeriod)
                {
                    // The first argument is the delay to the next tick. With the period at 10000
                    // and a new RequestPeriod of 30000, the next fetch comes 10 s later and then
                    // every 30 s.
                    _timer.Change(_period, clientConfiguration.RequestPeriod);
                    _period = clientConfiguration.RequestPeriod;
                }

                Logger.Info("Configuration updated: " + Environment.NewLine + _clientConfiguration);

                ConfigurationUpdated.Invoke(_clientConfiguration);
            }
        }

        private void BlackListUrl()
        {
            _urlFactory.Blacklist(_accountInfo.Server, _fastestUrl);
            // Clearing the field makes the next tick ask the factory for a URL again.
            _fastestUrl = null;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
