/*
 * Keeps the latest quote per symbol and the list of open trades, fed by pushes from the proxy
 * client and by a one-time load on a background task at construction. Every new trades list passes
 * through expiration correction against the client configuration, when one exists, before
 * TradesUpdated is raised. GetCurrentPrice reads the bid of the stored quote.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using TradePlugin.Client.Communication;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Models
{
    public class OrdersModel
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(OrdersModel).Name);

        private readonly IProxyService _proxyService;
        private readonly IProxyClientExt _proxyClient;
        private readonly IConfigurationClient _configurationClient;

        /// <summary>
        /// The dictionary is concurrent because quotes are written both by the start-up task and by
        /// pushed quotes.
        /// </summary>
        private readonly IDictionary<string, BoQuote> _quotes = new ConcurrentDictionary<string, BoQuote>();
        private BoTrade[] _trades = new BoTrade[0];

        public event Action<BoTrade[]> TradesUpdated = delegate { };
        public event Action<BoQuote> QuotesUpdated = delegate { };

        public BoTrade[] Trades 
        {
            get { return _trades; }
            private set
            {
                // A null list is stored as an empty array so readers never see null.
                _trades = value ?? new BoTrade[0];
                Logger.Info("Trades updated: " + string.Join(", ", _trades.Select(t => "#" + t.Id)));

                OnTradesUpdated(_trades);
            }
        }

        public TimeSpan TimeOffset
        {
            get { return _proxyClient.TimeOffset; }
        }

        public OrdersModel(IProxyService proxyService, IProxyClientExt proxyClient, IConfigurationClient configurationClient)
        {
            _proxyService = proxyService;
            _proxyClient = proxyClient;
            _configurationClient = configurationClient;

            proxyClient.QuoteReceived += ProxyClientOnQuoteReceived;
            // Pushed trade lists go through the Trades setter and so get the same correction and
            // event as the initial load.
            proxyClient.OpenTradesUpdated += trades => Trades = trades;

            Trades = new BoTrade[0];

            // The initial load runs on the thread pool, so the constructor returns before quotes,
            // time offset and trades arrive.
            Task.Factory.StartNew(Start);
        }

        private void OnTradesUpdated(BoTrade[] trades)
        {
            var correctedTrades = ManageExpirationTime(trades);
            TradesUpdated(correctedTrades);
        }

        private BoTrade[] ManageExpirationTime(BoTrade[] trades)
        {
            // Before the first configuration there is nothing to snap an expiration to, so the
            // terminal's expiration stays.
            if (_configurationClient.ClientConfiguration == null)
                return trades;

            return trades.Select(ValidateExpirationTime).ToArray();
        }

        private BoTrade ValidateExpirationTime(BoTrade boTrade)
        {
            // The duration is floored to whole seconds, so a duration of 59.8 seconds gives 59.
            var interval = (int)Math.Floor((boTrade.ExpirationTime - boTrade.OpenTime).TotalSeconds);
            var found = _configurationClient.ClientConfiguration.PayoutConfigurations.Any(p =>
                p.Symbols.Any(s => s == boTrade.Symbol) && p.Intervals.Any(i => i == interval));

            // When the duration matches no configured interval for the symbol, the expiry is
            // snapped to the configured interval within 4 seconds of it if exactly one exists;
            // otherwise it is left alone.
            if (!found)
            {
                    var list =
                        _configurationClient.ClientConfiguration.PayoutConfigurations.Where(
                            p => p.Symbols.Any(s => s == boTrade.Symbol) && p.Intervals.Any(s => Math.Abs(s - interval) < 4))
                            .SelectMany(c => c.Intervals.Where(s => Math.Abs(s - interval) < 4))
                            .Distinct()
                            .ToList();

                if (list.Count == 1)
                {
                    // For example, a duration of 62 seconds against configured intervals of 60 and
                    // 120 leaves only 60 in range, so the expiry becomes the open time plus 60
                    // seconds; with intervals of 60 and 64, both qualify and nothing changes.
                    var expirationTime = boTrade.OpenTime.AddSeconds(list.First());
                    Logger.Warn(string.Format("Expiration time corrected to {0}, {1}, {2},, {3}", expirationTime, boTrade.Id, boTrade.OpenTime, boTrade.ExpirationTime));
                    boTrade.ExpirationTime = expirationTime;
                }
            }

            return boTrade;
        }

        private void ProxyClientOnQuoteReceived(BoQuote quote)
        {
            _quotes[quote.Symbol] = quote;
            QuotesUpdated(quote);
        }

        private void Start()
        {
            Logger.Info("Starting...");

            try
            {
                foreach (var price in _proxyService.GetPrices())
                {
                    _quotes[price.Symbol] = price;
                    QuotesUpdated(price);
                }

                _proxyClient.UpdateTimeOffset(_proxyService.GetTimeOffset());
                // The time offset is applied before the trades are set; a failure stops the
                // remaining steps and is only logged, with no retry.
                Trades = _proxyService.GetOpenTrades();
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to start", ex);
            }
        }

        public decimal GetCurrentPrice(string symbol)
        {
            BoQuote q;
            // An unknown symbol returns 0 rather than throwing.
            if (!_quotes.TryGetValue(symbol, out q)) return 0;
            return q.Bid;
        }
    }
}
