/*
 * Tests for the client's server list, saved settings and trading logic. TradingTests builds
 * OrdersModel, ConfigurationStorage and the action view models over one FakeProxyService and one
 * ProxyClient. A test drives them by selecting in a view model, or by calling ProxyClient's update
 * and callback methods where the proxy would push data, and reads the outcome from the fakes'
 * blocking collections with a ten-second limit. xUnit makes a new TradingTests for each test, so
 * configuration, fakes and models start anew every time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Data;
using TradePlugin.Client.Models;
using TradePlugin.Client.Properties;
using TradePlugin.Client.ViewModels;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;
using Xunit;

namespace TradePlugin.Tests
{
    public class ServerListTests
    {
        /// <summary>
        /// IsHttpConnection tells the HTTP server names from the SignalR ones, and no line that
        /// GetLines returns starts with the ';' marker. The Blacklist call has no assertion and
        /// must only not throw for a known server, while GetUrl for a name that no entry lists
        /// throws KeyNotFoundException.
        /// </summary>
        [Fact]
        public void ServersComeFromTheUrlsResource()
        {
            var factory = new UrlFactory();

            Assert.True(ConfigReader.IsHttpConnection("Local-Http"));
            Assert.False(ConfigReader.IsHttpConnection("Local-SignalR"));
            Assert.False(ConfigReader.IsHttpConnection("Unknown"));
            Assert.DoesNotContain(ConfigReader.GetLines(), line => line.StartsWith(";"));
            factory.Blacklist("Local-SignalR", "http://127.0.0.1:8731");
            Assert.Throws<KeyNotFoundException>(() => factory.GetUrl("Unknown"));
        }

        /// <summary>
        /// Expected: the '#' and the spaces go, the empty entry between two commas gives no name,
        /// '/Http' and '/signalr' are cut whatever their case, and 'Delta/SignalR/HTTP' keeps
        /// '/SignalR', losing only its last marker.
        /// </summary>
        [Fact]
        public void ServerNamesLoseSpacesAndTheFirstMarker()
        {
            Assert.Equal(new[] { "Alpha", "BetaLive", "Gamma", "Delta/SignalR" },
                ConfigReader.GetServerNames("#Alpha/Http, Beta Live/signalr,, Gamma ,Delta/SignalR/HTTP"));
        }
    }

    public class SettingsTests
    {
        /// <summary>
        /// The settings are read back through a separate SettingsModel, so they must have been
        /// stored rather than only kept in memory; Updated fires once for the one assignment.
        /// </summary>
        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            var updates = new List<Settings>();
            var model = new SettingsModel();
            model.Updated += updates.Add;

            model.Settings = new Settings { OneClickEnabled = true, TopmostType = TopmostType.Terminal };
            var read = new SettingsModel().Settings;

            Assert.True(read.OneClickEnabled);
            Assert.Equal(TopmostType.Terminal, read.TopmostType);
            Assert.Single(updates);
            // Assigning null resets what was stored: a fresh model then reads OneClickEnabled as
            // false.
            model.Settings = null;
            Assert.False(new SettingsModel().Settings.OneClickEnabled);
        }
    }

    /// <summary>
    /// The client's models and view models joined as the App joins them, with fakes where the
    /// proxy and the dialogs would answer.
    /// </summary>
    public class TradingTests
    {
        /// <summary>
        /// How long Take waits before the test fails.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly FakeProxyService _service = new FakeProxyService();
        private readonly ProxyClient _proxyClient = new ProxyClient();
        private readonly FakeConfigurationClient _configurationClient = new FakeConfigurationClient();
        private readonly FakeProgressViewModel _progress = new FakeProgressViewModel();
        private readonly ConfigurationStorage _storage;
        private readonly OrdersModel _ordersModel;

        /// <summary>
        /// The configuration is pushed before ConfigurationStorage is built, so the storage has it
        /// from the start. ClientInfo gives amounts only for EURUSD and GBPUSD, while the
        /// configuration also lists USDJPY. The last step waits for OrdersModel's initial load, so
        /// a test's own Take sees only updates its own actions cause.
        /// </summary>
        public TradingTests()
        {
            _configurationClient.Update(Configuration());
            var clientInfo = new ClientInfo
            {
                AccountInfo = new AccountInfo { Login = 1001, Server = "Local-Http", Currency = "USD" },
                Symbols = new[]
                {
                    new AmountInfo { Symbol = "EURUSD", Min = 1, Max = 100, Step = 1 },
                    new AmountInfo { Symbol = "GBPUSD", Min = 1, Max = 100, Step = 1 }
                }
            };
            _storage = new ConfigurationStorage(_configurationClient, clientInfo);
            _ordersModel = new OrdersModel(_service, _proxyClient, _configurationClient);
            Take(Load(_ordersModel, _service));
        }

        /// <summary>
        /// The model's trade updates, from its initial load on.
        /// </summary>
        private static BlockingCollection<BoTrade[]> Load(OrdersModel model, FakeProxyService service)
        {
            var updates = new BlockingCollection<BoTrade[]>();
            // Subscribes before releasing GetOpenTrades, so the update from the initial load
            // cannot arrive ahead of the handler.
            model.TradesUpdated += updates.Add;
            service.OpenTradesReleased.Set();
            return updates;
        }

        /// <summary>
        /// EURUSD is in both payout configurations: 60 s in each, 120 s only in the first and 300 s
        /// only in the second. Only the first has AutoTradeEnabled, and its payout is 80 against
        /// 70.
        /// </summary>
        private static ClientConfiguration Configuration()
        {
            return new ClientConfiguration(Guid.NewGuid())
            {
                Symbols = new[]
                {
                    new ClientSymbolConfiguration { Name = "GBPUSD", ActionTypes = new[] { BinaryActionType.UpDown } },
                    new ClientSymbolConfiguration { Name = "EURUSD", ActionTypes = new[] { BinaryActionType.UpDown } },
                    new ClientSymbolConfiguration { Name = "USDJPY", ActionTypes = new[] { BinaryActionType.UpDown } }
                },
                PayoutConfigurations = new[]
                {
                    new ClientPayoutConfiguration { Symbols = new[] { "EURUSD", "USDJPY" }, Intervals = new[] { 120, 60 }, PayoutInfo = new PayoutInfo { WinPayout = 80 }, AutoTradeEnabled = true },
                    new ClientPayoutConfiguration { Symbols = new[] { "EURUSD", "GBPUSD" }, Intervals = new[] { 60, 300 }, PayoutInfo = new PayoutInfo { WinPayout = 70 } }
                }
            };
        }

        private ActionViewModel CreateActionViewModel()
        {
            return new ActionViewModel(_storage, new FakeSymbolSpy(), _progress, _ordersModel);
        }

        /// <summary>
        /// Fails the test, instead of hanging, when nothing arrives within the given time.
        /// </summary>
        private static T Take<T>(BlockingCollection<T> collection)
        {
            T item;
            Assert.True(collection.TryTake(out item, Wait), "nothing arrived");
            return item;
        }

        /// <summary>
        /// Picks from the lists the view model offers, so Single throws if that symbol or interval
        /// is not offered; the deviation of 2 becomes the request's Slippage.
        /// </summary>
        private static void Select(IActionViewModel viewModel, string symbol, int interval, double amount)
        {
            viewModel.SelectedSymbol = viewModel.Symbols.Single(s => s.Configuration.Name == symbol);
            viewModel.SelectedInterval = viewModel.SelectedSymbol.IntervalPayouts.Single(p => p.Interval == interval);
            viewModel.SelectedAmount = amount;
            viewModel.SelectedDeviation = 2;
        }

        [Fact]
        public void ManualTradeIsSentAndItsCallbackShown()
        {
            var newOrderModel = new NewOrderModel(_service, _proxyClient);
            var newOrder = new NewOrderViewModel(newOrderModel, CreateActionViewModel(), null);
            // 300 s exists only in the second payout configuration, so the request carries its
            // payout of 70.
            Select(newOrder.Base, "EURUSD", 300, 10);

            newOrder.Base.Command.Execute(BinaryAction.Down);
            var request = Take(_service.Requests);
            // The proxy's reply is matched to the request by its Guid; ticket 55 then reaches the
            // progress view model together with the same request object.
            _proxyClient.RequestCallback(new BoRequestCallback { Guid = request.Guid, Ticket = 55 });
            var shown = Take(_progress.Callbacks);

            Assert.Equal("EURUSD", request.Symbol);
            Assert.Equal(BinaryAction.Down, request.Action);
            Assert.Equal(10m, request.Amount);
            Assert.Equal(300, request.Interval);
            Assert.Equal(70m, request.Payout);
            Assert.Equal(2, request.Slippage);
            Assert.False(request.IsAutomatic);
            Assert.Same(request, shown.Item1);
            Assert.Equal(55, shown.Item2.Ticket);
        }

        [Fact]
        public void ManualTradeThatCannotBeSentIsReported()
        {
            var model = new NewOrderModel(_service, _proxyClient);
            var messages = new List<MessageEventArgs>();
            model.MessageRequest += (s, e) => messages.Add(e);
            // SendRequest now throws; the model is expected to catch it and raise MessageRequest
            // instead of letting the exception escape.
            _service.SendError = new InvalidOperationException("The proxy is gone");

            model.SendRequest(BoRequest.Create(BinaryAction.Up, 5, "EURUSD", 60, 80, 0, false));

            Assert.Equal(Translations.UnableOpen, messages.Single().Title);
            Assert.EndsWith("The proxy is gone", messages.Single().Message);
        }

        [Fact]
        public void SubmitWithoutSymbolGivesInvalidData()
        {
            var viewModel = CreateActionViewModel();

            // No symbol, interval or amount has been selected, so the view model answers with an
            // error callback that carries no request and an empty Guid, and sends nothing to the
            // proxy.
            viewModel.Command.Execute(BinaryAction.Up);
            var shown = Take(_progress.Callbacks);

            Assert.Null(shown.Item1);
            Assert.True(shown.Item2.IsError);
            Assert.Equal(Guid.Empty, shown.Item2.Guid);
            Assert.Equal(RetCodes.InvalidArgument, shown.Item2.Error);
            Assert.Equal(Translations.InvalidData, shown.Item2.ErrorDescription);
            Assert.Empty(_service.Requests);
        }

        [Fact]
        public void AutoTradeRepeatsItsRequestWhenTheTradeEnds()
        {
            var model = new AutoTradeModel(_service, _proxyClient, _ordersModel);
            var autoTrade = new AutoTradeViewModel(model, CreateActionViewModel(), null) { StopLoss = 500, TakeProfit = 2000 };
            // EURUSD at 60 s in the automatic list comes from the first payout configuration,
            // hence the payout of 80 expected below.
            Select(autoTrade.Base, "EURUSD", 60, 5);

            autoTrade.Base.Command.Execute(BinaryAction.Up);
            var request = Take(_service.Requests);
            _proxyClient.RequestCallback(new BoRequestCallback { Guid = request.Guid, Ticket = 7 });
            // The trade with ticket 7 is still open, so the model waits and sends nothing more.
            _proxyClient.UpdateTrades(new[] { Trade(7, 60) });

            Assert.True(request.IsAutomatic);
            Assert.Equal(80m, request.Payout);
            Assert.True(autoTrade.IsRunning);
            Assert.Equal(7, model.Ticket);
            Assert.Empty(_service.Requests);

            // Ticket 7 is gone from the open trades: the model sends the same request object again
            // and clears its ticket to 0.
            _proxyClient.UpdateTrades(new BoTrade[0]);
            Assert.Same(request, Take(_service.Requests));
            Assert.Equal(0, model.Ticket);
        }

        [Fact]
        public void AutoTradeStopsAtItsLimitsAndOnError()
        {
            var model = new AutoTradeModel(_service, _proxyClient, _ordersModel);
            var messages = new List<MessageEventArgs>();
            model.MessageRequest += (s, e) => messages.Add(e);

            // Limits of 500 and 2000 against the balance: 1000 lies between them and the run goes
            // on; 499 is below the stop loss and stops it.
            model.Start(BoRequest.Create(BinaryAction.Up, 5, "EURUSD", 60, 80, 0, false), 500, 2000);
            _proxyClient.UpdateBalance(1000);
            Assert.True(model.IsRunning);
            _proxyClient.UpdateBalance(499);
            Assert.False(model.IsRunning);
            Assert.StartsWith(Translations.StopLoss, messages.Single().Title);

            model.Start(BoRequest.Create(BinaryAction.Up, 5, "EURUSD", 60, 80, 0, false), 500, 2000);
            // 2001 is above the take profit of 2000, so this run stops too.
            _proxyClient.UpdateBalance(2001);
            Assert.False(model.IsRunning);
            Assert.StartsWith(Translations.TakeProfit, messages.Last().Title);

            model.Start(BoRequest.Create(BinaryAction.Up, 5, "EURUSD", 60, 80, 0, false), 0, 0);
            // Last rather than Take, since any request sent by the earlier starts is still in the
            // collection and the newest belongs to this start.
            var request = _service.Requests.Last();
            // An error reply for the running request ends the run.
            _proxyClient.RequestCallback(BoRequestCallback.CreateError(request.Guid, RetCodes.TRADE_DISABLED, "disabled"));
            Assert.False(model.IsRunning);
        }

        [Fact]
        public void AutoTradeAdoptsALateReply()
        {
            var model = new AutoTradeModel(_service, _proxyClient, _ordersModel);
            var callbacks = new List<BoRequestCallback>();
            var messages = new List<MessageEventArgs>();
            model.Callback += (r, c) => callbacks.Add(c);
            model.MessageRequest += (s, e) => messages.Add(e);

            model.Start(BoRequest.Create(BinaryAction.Up, 5, "EURUSD", 60, 80, 0, false), 0, 0);
            var request = Take(_service.Requests);
            // Backdates the request by six seconds before its reply arrives; the model is still
            // expected to take ticket 9, pass the callback on and raise no message.
            request.Created = DateTime.Now.AddSeconds(-6);
            _proxyClient.RequestCallback(new BoRequestCallback { Guid = request.Guid, Ticket = 9 });

            Assert.Equal(9, callbacks.Single().Ticket);
            Assert.Equal(9, model.Ticket);
            Assert.Empty(messages);
            // As in the test above, an empty trade list makes the adopted ticket count as ended,
            // and the request is sent again.
            _proxyClient.UpdateTrades(new BoTrade[0]);
            Assert.Same(request, Take(_service.Requests));
        }

        private static BoTrade Trade(int id, int seconds)
        {
            // A fixed open time makes the trades identical on every run; only the distance to the
            // expiration matters to the tests.
            var open = new DateTimeOffset(2024, 3, 5, 14, 30, 0, TimeSpan.Zero);
            return new BoTrade { Id = id, Symbol = "EURUSD", OpenTime = open, ExpirationTime = open.AddSeconds(seconds) };
        }

        [Fact]
        public void OrdersModelKeepsQuotesAndCorrectsExpiration()
        {
            var configuration = Configuration();
            // Keeps only the first payout configuration, whose intervals are 120 and 60.
            configuration.PayoutConfigurations = configuration.PayoutConfigurations.Take(1).ToArray();
            _configurationClient.Update(configuration);
            var updates = new BlockingCollection<BoTrade[]>();
            _ordersModel.TradesUpdated += updates.Add;

            _proxyClient.UpdatePrice(new BoQuote { Symbol = "EURUSD", Bid = 1.5m });
            _proxyClient.UpdatePrice(new BoQuote { Symbol = "GBPUSD", Bid = 1.3m });
            // Expected after correction: 62 s becomes 60 s, a configured interval; 120 s stays as
            // it is; 90 s, which lies between the two, is left unchanged.
            _proxyClient.UpdateTrades(new[] { Trade(1, 62), Trade(2, 120), Trade(3, 90) });
            var trades = Take(updates);

            Assert.Equal(new[] { 1, 2, 3 }, _ordersModel.Trades.Select(t => t.Id));
            Assert.Equal(1.5m, _ordersModel.GetCurrentPrice("EURUSD"));
            Assert.Equal(1.3m, _ordersModel.GetCurrentPrice("GBPUSD"));
            // USDJPY never had a quote, so the model gives 0 for it.
            Assert.Equal(0m, _ordersModel.GetCurrentPrice("USDJPY"));
            Assert.Equal(60, (trades[0].ExpirationTime - trades[0].OpenTime).TotalSeconds);
            Assert.Equal(120, (trades[1].ExpirationTime - trades[1].OpenTime).TotalSeconds);
            Assert.Equal(90, (trades[2].ExpirationTime - trades[2].OpenTime).TotalSeconds);
        }

        [Fact]
        public void TradesBeforeTheFirstConfigurationKeepTheirExpiration()
        {
            // The configuration client is never updated, so its ClientConfiguration stays null.
            // Both the loaded and the pushed trade are then expected to keep 62 s, which the test
            // above corrects to 60 s.
            var service = new FakeProxyService { Trades = new[] { Trade(1, 62) } };
            var proxyClient = new ProxyClient();
            var updates = Load(new OrdersModel(service, proxyClient, new FakeConfigurationClient()), service);

            var loaded = Take(updates).Single();
            proxyClient.UpdateTrades(new[] { Trade(2, 62) });
            var pushed = Take(updates).Single();

            Assert.Equal(62, (loaded.ExpirationTime - loaded.OpenTime).TotalSeconds);
            Assert.Equal(62, (pushed.ExpirationTime - pushed.OpenTime).TotalSeconds);
        }

        [Fact]
        public void SymbolListsFollowTheConfiguration()
        {
            var updated = 0;
            // Counts the storage's own event, raised when the configuration client pushes.
            _storage.ConfigurationUpdated += () => updated++;

            var manual = _storage.GetSymbols(false).ToList();
            var auto = _storage.GetSymbols(true).ToList();

            // USDJPY, configured but without an AmountInfo, is expected to be absent, and the
            // expected order differs from the configuration's GBPUSD-first order.
            Assert.Equal(new[] { "EURUSD", "GBPUSD" }, manual.Select(s => s.Configuration.Name));
            // The intervals of both payout configurations, merged and sorted; 60 is in both and is
            // expected to carry 80, the payout of the first.
            Assert.Equal(new[] { 60, 120, 300 }, manual[0].IntervalPayouts.Select(p => p.Interval));
            Assert.Equal(80m, manual[0].IntervalPayouts.First().PayoutInfo.WinPayout);
            // Max 100 comes from ClientInfo's AmountInfo, not from the configuration.
            Assert.Equal(100m, manual[0].AmountInfo.Max);
            // Only the AutoTradeEnabled configuration feeds the automatic list, so EURUSD gets
            // only that configuration's 60 and 120.
            Assert.Equal(new[] { "EURUSD" }, auto.Select(s => s.Configuration.Name));
            Assert.Equal(new[] { 60, 120 }, auto[0].IntervalPayouts.Select(p => p.Interval));

            // A null configuration raises the event once and empties the list.
            _configurationClient.Update(null);
            Assert.Equal(1, updated);
            Assert.Empty(_storage.GetSymbols(false));
        }
    }
}
