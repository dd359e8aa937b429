/*
 * Exercises the proxy end to end. A fixture hosts the proxy service on a loopback TCP endpoint,
 * opens a duplex channel whose callback object is the client's ProxyClient, and registers it.
 * Worker calls made as the expert advisor would make them then surface as client events. Requests
 * sent over the channel are pulled by the worker, and worker updates of trades, prices, balance
 * and time offset are pushed to the client and can be read back through the channel. xUnit shares
 * one fixture across the class, so each test subscribes its own BlockingCollection to client
 * events and unsubscribes at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using TradePlugin.Client.Communication;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Proxy.Exports;
using TradePlugin.Proxy.Queues;
using TradePlugin.Shared.Public;
using Xunit;

namespace TradePlugin.Tests
{
    /// <summary>
    /// The proxy's service hosted over TCP (Mono has no duplex named pipes), the client's real
    /// ProxyClient registered at it, and the worker driven as the expert advisor drives it.
    /// </summary>
    public sealed class ProxyFixture : IDisposable
    {
        /// <summary>
        /// The callback object of the duplex channel built below, so callbacks from the service
        /// raise this client's events.
        /// </summary>
        internal readonly ProxyClient Client = new ProxyClient();
        internal readonly ProxyService Service;
        internal readonly Worker Worker;
        public readonly IProxyService Channel;
        private readonly ServiceHost _host;

        public ProxyFixture()
        {
            // GetClientInfo returns these values, checked in the last test (Server "Local-Http",
            // Max 100).
            var clientInfo = new ClientInfo
            {
                AccountInfo = new AccountInfo { Login = 1001, Server = "Local-Http", Currency = "USD" },
                Symbols = new[] { new AmountInfo { Symbol = "EURUSD", Min = 1, Max = 100, Step = 1 } }
            };
            // The service and the worker share this queue, which is how a request received over
            // the channel becomes one the worker's GetNextRequest returns.
            var queue = new RequestQueue();
            Service = new ProxyService(clientInfo, queue);
            Worker = new Worker(Service, queue);

            var address = "net.tcp://127.0.0.1:" + FreePort() + "/TradePlugin";
            // Hosting the instance rather than a type means the channel talks to the very Service
            // object the worker also holds.
            _host = new ServiceHost(Service);
            _host.AddServiceEndpoint(typeof(IProxyService), new NetTcpBinding(SecurityMode.None), address);
            _host.Open();

            Channel = new DuplexChannelFactory<IProxyService>(new InstanceContext(Client), new NetTcpBinding(SecurityMode.None), address).CreateChannel();
            // Called once, before any test; every test relies on the service pushing callbacks to
            // Client from here on.
            Channel.Register();
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port, read back from
            // LocalEndpoint before the listener is released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            ((ICommunicationObject)Channel).Abort();
            // Abort tears channel and host down at once, without waiting for a graceful close.
            _host.Abort();
        }
    }

    public class ProxyTests : IClassFixture<ProxyFixture>
    {
        /// <summary>
        /// Upper bound on waiting for each pushed item, so a missing callback fails a test instead
        /// of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly ProxyFixture _proxy;

        public ProxyTests(ProxyFixture proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Blocks up to Wait for the next pushed item and fails with "nothing arrived" if none
        /// comes.
        /// </summary>
        private static T Take<T>(BlockingCollection<T> collection)
        {
            T item;
            Assert.True(collection.TryTake(out item, Wait), "nothing arrived");
            return item;
        }

        [Fact]
        public void RequestReachesTheTerminalAndItsAnswersReachTheClient()
        {
            var callbacks = new BlockingCollection<BoRequestCallback>();
            _proxy.Client.RequestCallbackReceived += callbacks.Add;
            // Down with amount 25, interval 60, payout 80, slippage 3 and automatic true; below
            // this shows up as Type 1, Amount 25, Slippage 3 and the comment "UpDown 60 80 a",
            // where "a" is the automatic flag.
            var request = BoRequest.Create(BinaryAction.Down, 25, "EURUSD", 60, 80, 3, true);

            _proxy.Channel.SendRequest(request);
            var mqlRequest = new MqlRequest();
            // Returns true and fills the struct when a request is queued; the second call
            // returning false shows the queue is now empty.
            Assert.True(_proxy.Worker.GetNextRequest(ref mqlRequest));

            Assert.Equal("EURUSD", mqlRequest.Symbol);
            Assert.Equal(1, mqlRequest.Type);
            Assert.Equal(25, mqlRequest.Amount);
            Assert.Equal(3, mqlRequest.Slippage);
            Assert.Equal(request.Guid.ToString(), mqlRequest.Id);
            Assert.Equal("UpDown 60 80 a", mqlRequest.Comment);
            Assert.False(_proxy.Worker.GetNextRequest(ref mqlRequest));

            // The worker answers by the string Id, which is the request Guid's text, and the
            // client gets it back as that Guid with ticket 777.
            _proxy.Worker.RequestCallbackSuccess(mqlRequest.Id, 777);
            var success = Take(callbacks);
            Assert.Equal(request.Guid, success.Guid);
            Assert.False(success.IsError);
            Assert.Equal(777, success.Ticket);

            // Code 10004 arrives on the client as RetCodes.REQUOTE, together with the given
            // description.
            _proxy.Worker.RequestCallbackError(mqlRequest.Id, 10004, "Requote");
            var error = Take(callbacks);
            Assert.Equal(request.Guid, error.Guid);
            Assert.True(error.IsError);
            Assert.Equal(RetCodes.REQUOTE, error.Error);
            Assert.Equal("Requote", error.ErrorDescription);
            // The fixture outlives the test, so the handler must be removed or later tests would
            // feed this collection.
            _proxy.Client.RequestCallbackReceived -= callbacks.Add;
        }

        [Fact]
        public void AnErrorCodeThatRetCodesDoesNotNameReachesTheClient()
        {
            var callbacks = new BlockingCollection<BoRequestCallback>();
            var quotes = new BlockingCollection<BoQuote>();
            _proxy.Client.RequestCallbackReceived += callbacks.Add;
            _proxy.Client.QuoteReceived += quotes.Add;
            var id = Guid.NewGuid();

            // An error for a Guid never sent still reaches the client, and 10019 survives the trip
            // as its number even though RetCodes has no name for it.
            _proxy.Worker.RequestCallbackError(id.ToString(), 10019, "No money");
            var error = Take(callbacks);
            // A quote pushed after that error still arrives, so the unnamed code leaves the
            // callback path working.
            _proxy.Worker.UpdatePrice(new BoQuote { Symbol = "EURUSD", Bid = 1.3m, Ask = 1.3002m });

            Assert.Equal(id, error.Guid);
            Assert.Equal(10019, (int)error.Error);
            Assert.Equal("No money", error.ErrorDescription);
            Assert.Equal(1.3m, Take(quotes).Bid);
            _proxy.Client.RequestCallbackReceived -= callbacks.Add;
            _proxy.Client.QuoteReceived -= quotes.Add;
        }

        [Fact]
        public void FirstActionOfTheTypeIsBuy()
        {
            // Odd is the first action of OddEven, giving Type 0, and automatic false leaves the
            // flags empty, so the comment ends in a space.
            _proxy.Channel.SendRequest(BoRequest.Create(BinaryAction.Odd, 5, "EURUSD", 120, 75, 0, false));
            var mqlRequest = new MqlRequest();

            Assert.True(_proxy.Worker.GetNextRequest(ref mqlRequest));
            Assert.Equal(0, mqlRequest.Type);
            Assert.Equal("OddEven 120 75 ", mqlRequest.Comment);
        }

        [Fact]
        public void TradesAreConvertedFromTheirComment()
        {
            var updates = new BlockingCollection<BoTrade[]>();
            _proxy.Client.OpenTradesUpdated += updates.Add;

            // Only the first trade carries a trade comment; the second, "opened by hand", is left
            // out, which is why a single trade is expected.
            _proxy.Worker.UpdateTrades(new[]
            {
                new MqlTrade
                {
                    // 1709649000 Unix seconds is 2024-03-05 14:30:00 UTC and the close is 60
                    // seconds later; payout 80, the expiration and the automatic flag come from
                    // the comment.
                    Ticket = 42, Symbol = "EURUSD", Amount = 10, OpenPrice = 1.1, ClosePrice = 1.2, Digits = 5, Profit = 8,
                    OpenTime = 1709649000, CloseTime = 1709649060, Comment = "Up 80% 24.03.05-14:31:00 a"
                },
                new MqlTrade { Ticket = 43, Symbol = "EURUSD", Comment = "opened by hand" }
            });

            var trade = Take(updates).Single();
            Assert.Equal(42, trade.Id);
            Assert.Equal("EURUSD", trade.Symbol);
            Assert.Equal(BinaryAction.Up, trade.Action);
            Assert.Equal(10m, trade.Amount);
            Assert.Equal(1.1m, trade.OpenPrice);
            Assert.Equal(1.2m, trade.ClosePrice);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), trade.OpenTime.DateTime);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 31, 0), trade.ExpirationTime.DateTime);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 31, 0), trade.CloseTime.Value.DateTime);
            Assert.Equal(80m, trade.Payout);
            Assert.Equal(8m, trade.Profit);
            Assert.True(trade.IsAutomatic);
            // The converted trades are also kept by the service, so GetOpenTrades returns the same
            // single trade.
            Assert.Equal(42, _proxy.Channel.GetOpenTrades().Single().Id);
            _proxy.Client.OpenTradesUpdated -= updates.Add;
        }

        [Fact]
        public void PricesBalanceAndTimeOffsetAreKeptAndPushed()
        {
            var quotes = new BlockingCollection<BoQuote>();
            var balances = new BlockingCollection<double>();
            _proxy.Client.QuoteReceived += quotes.Add;
            _proxy.Client.BalanceUpdated += balances.Add;

            // Two quotes for one symbol: the first is taken from the event stream, while GetPrices
            // holds one entry per symbol with the latest bid 1.2346.
            _proxy.Worker.UpdatePrice(new BoQuote { Symbol = "EURUSD", Bid = 1.2345m, Ask = 1.2347m });
            _proxy.Worker.UpdatePrice(new BoQuote { Symbol = "EURUSD", Bid = 1.2346m, Ask = 1.2348m });
            _proxy.Worker.UpdateBalance(1500);
            // Given in seconds; 3600 comes back from the channel as one hour.
            _proxy.Worker.UpdateTimeOffset(3600);

            Assert.Equal(1.2345m, Take(quotes).Bid);
            Assert.Equal(1500, Take(balances));
            Assert.Equal(1.2346m, _proxy.Channel.GetPrices().Single().Bid);
            Assert.Equal(TimeSpan.FromHours(1), _proxy.Channel.GetTimeOffset());
            Assert.Equal("Local-Http", _proxy.Channel.GetClientInfo().AccountInfo.Server);
            Assert.Equal(100m, _proxy.Channel.GetClientInfo().Symbols.Single().Max);
            _proxy.Client.QuoteReceived -= quotes.Add;
            _proxy.Client.BalanceUpdated -= balances.Add;
        }
    }
}
