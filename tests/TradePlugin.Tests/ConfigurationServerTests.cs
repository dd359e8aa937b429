/*
 * Runs the client's REST, SignalR, update and URL list code against a real configuration server on
 * the loopback address. One ConfigServerFixture is shared by every test of the ConfigServer
 * collection, so its data file carries each test's edits into the next. A test changes the data
 * with Edit, which returns only once the server has read the file again, and then waits up to
 * fifteen seconds for the client to notice. RecordingUrlFactory wraps UrlFactory so a test can see
 * blacklisted URLs, hold back the first lookup or point a client at another address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using TradePlugin.Client.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;
using Xunit;

namespace TradePlugin.Tests
{
    /// <summary>
    /// The configuration server stand-in on the port that the Urls resource names, serving a copy
    /// of its data file that the tests edit.
    /// </summary>
    public sealed class ConfigServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:8731";
        /// <summary>
        /// A fresh temporary name for each fixture, so the copied data can be edited without
        /// touching the file shipped with the tests.
        /// </summary>
        public readonly string DataFile = Path.Combine(Path.GetTempPath(), "configuration-" + Guid.NewGuid() + ".json");
        private readonly ConfigServer.Server _server;

        public ConfigServerFixture()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "configuration.json"), DataFile);
            _server = new ConfigServer.Server(DataFile, Url + "/");
            _server.Start();
        }

        /// <summary>
        /// Reads the current file, applies the change, writes it back with the current time as its
        /// write time, and blocks until the server raises DataChanged. The handler is attached
        /// before the write so a reload that follows at once is not missed, and it is removed
        /// afterwards so later edits don't set this call's event.
        /// </summary>
        public void Edit(Action<JObject> edit)
        {
            var data = JObject.Parse(File.ReadAllText(DataFile));
            edit(data);
            var changed = new ManualResetEventSlim();
            Action set = changed.Set;
            _server.DataChanged += set;
            File.WriteAllText(DataFile, data.ToString());
            File.SetLastWriteTimeUtc(DataFile, DateTime.UtcNow);
            Assert.True(changed.Wait(TimeSpan.FromSeconds(15)), "the data file was not read again");
            _server.DataChanged -= set;
        }

        public void Dispose()
        {
            // Stops the server before deleting the file it reads.
            _server.Dispose();
            File.Delete(DataFile);
        }
    }

    /// <summary>
    /// Tests marked with this collection share one ConfigServerFixture, and because xUnit runs a
    /// collection's tests one after another, they never edit the data file at the same time.
    /// </summary>
    [CollectionDefinition("ConfigServer")]
    public class ConfigServerCollection : ICollectionFixture<ConfigServerFixture>
    {
    }

    /// <summary>
    /// The program's UrlFactory, with the blacklisted URLs noted and the URL replaceable; GetUrl
    /// waits while Released is reset.
    /// </summary>
    class RecordingUrlFactory : IUrlFactory
    {
        public readonly UrlFactory Factory = new UrlFactory();
        public readonly BlockingCollection<string> Blacklisted = new BlockingCollection<string>();
        /// <summary>
        /// Starts set, so GetUrl passes until a test resets it.
        /// </summary>
        public readonly ManualResetEventSlim Released = new ManualResetEventSlim(true);
        public string Url;

        /// <summary>
        /// When set, Url replaces the factory's answer for every server name, while Blacklist still
        /// records against the wrapped factory.
        /// </summary>
        public string GetUrl(string serverName) { Released.Wait(); return Url ?? Factory.GetUrl(serverName); }
        public void Blacklist(string serverName, string addr) { Blacklisted.Add(addr); Factory.Blacklist(serverName, addr); }
        public void AddUrls(string serverName, string[] urls) { Factory.AddUrls(serverName, urls); }
    }

    [Collection("ConfigServer")]
    public class ConfigurationServerTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        private readonly ConfigServerFixture _server;

        public ConfigurationServerTests(ConfigServerFixture server)
        {
            _server = server;
        }

        private static T Take<T>(BlockingCollection<T> collection, TimeSpan wait)
        {
            T item;
            Assert.True(collection.TryTake(out item, wait), "nothing arrived");
            return item;
        }

        private static AccountInfo Account(int login, string server)
        {
            return new AccountInfo { Login = login, Server = server, Currency = "USD" };
        }

        [Fact]
        public void RestClientPollsTheConfiguration()
        {
            // RequestPeriod is in milliseconds: 1000 gives the one-second polls that the comment
            // below counts on.
            _server.Edit(data => data["Configurations"]["1001"]["RequestPeriod"] = 1000);
            var updates = new BlockingCollection<ClientConfiguration>();
            using (var client = new RestClient(Account(1001, "Local-Http"), new UrlFactory()))
            {
                client.ConfigurationUpdated += updates.Add;
                client.Start();

                var first = Take(updates, Wait);
                Assert.Equal(new[] { "EURUSD", "GBPUSD" }, first.Symbols.Select(s => s.Name));
                Assert.Equal(1000, first.RequestPeriod);

                // The next polls come after the old period of 10 s, then every second; unchanged
                // data answers 304 and raises nothing.
                Thread.Sleep(TimeSpan.FromSeconds(12));
                Assert.Empty(updates);
                // Unchanged data leaves the stored object in place rather than replacing it with
                // an equal one.
                Assert.Same(first, client.ClientConfiguration);

                // Renames the second symbol; the next poll after the reload is expected to return
                // the new list.
                _server.Edit(data => data["Configurations"]["1001"]["Symbols"][1]["Name"] = "USDJPY");
                var second = Take(updates, Wait);
                Assert.Equal(new[] { "EURUSD", "USDJPY" }, second.Symbols.Select(s => s.Name));
            }
        }

        /// <summary>
        /// Login 1003's configuration is replaced by a plain string, and 1002 runs against the data
        /// file as it stands. For both logins the client must blacklist the server's URL and raise
        /// no configuration.
        /// </summary>
        [Theory]
        [InlineData(1002)]
        [InlineData(1003)]
        public void RestClientBlacklistsAServerWithoutGoodData(int login)
        {
            _server.Edit(data => data["Configurations"]["1003"] = "no configuration");
            var urlFactory = new RecordingUrlFactory();
            var updates = new List<ClientConfiguration>();
            using (var client = new RestClient(Account(login, "Local-Http"), urlFactory))
            {
                client.ConfigurationUpdated += updates.Add;
                client.Start();

                Assert.Equal(ConfigServerFixture.Url, Take(urlFactory.Blacklisted, Wait));
                Assert.Empty(updates);
                Assert.Null(client.ClientConfiguration);
            }
        }

        [Fact]
        public void SignalrClientGetsTheConfigurationAndItsChanges()
        {
            // Lists the fixture's own URL as the account's ServerUrls, so the client has a list to
            // store.
            _server.Edit(data => data["Configurations"]["1001"]["ServerUrls"] = new JArray(ConfigServerFixture.Url));
            // The client keeps ServerUrls in a file named after the server, beside the client
            // assembly; further down, the file must be gone once the list is empty.
            var storedFile = Path.Combine(Path.GetDirectoryName(typeof(UrlFactory).Assembly.Location), "Local-SignalR.txt");
            var updates = new BlockingCollection<ClientConfiguration>();
            using (var client = new SignalrClient(Account(1001, "Local-SignalR"), new UrlFactory()))
            {
                client.ConfigurationUpdated += updates.Add;
                client.Start();

                var first = Take(updates, Wait);
                Assert.Equal(2, first.Symbols.Length);
                Assert.Same(first, client.ClientConfiguration);
                Assert.Equal(new[] { ConfigServerFixture.Url }, File.ReadAllLines(storedFile));

                // Both changes arrive in one reload: the interval list becomes just 120, and the
                // empty ServerUrls removes the stored file.
                _server.Edit(data =>
                {
                    data["Configurations"]["1001"]["PayoutConfigurations"][0]["Intervals"] = new JArray(120);
                    data["Configurations"]["1001"]["ServerUrls"] = new JArray();
                });
                var second = Take(updates, Wait);
                Assert.Equal(new[] { 120 }, second.PayoutConfigurations[0].Intervals);
                Assert.False(File.Exists(storedFile));
            }
        }

        [Fact]
        public void UpdateServiceComparesTheServersVersion()
        {
            var urlFactory = new RecordingUrlFactory();
            // Holding GetUrl back keeps the service's first lookup waiting until VersionUpdated
            // has a subscriber; Take then waits for that first check to finish.
            urlFactory.Released.Reset();
            var service = new UpdateService(Account(1001, "Local-Http"), urlFactory);
            var versions = new BlockingCollection<Version>();
            service.VersionUpdated += versions.Add;
            urlFactory.Released.Set();
            Take(versions, Wait);

            // With the data as it stands, the server's version equals CurrentVersion, so no update
            // is offered.
            Assert.False(service.CheckForUpdate());
            Assert.Equal(service.CurrentVersion, service.UpdateVersion);

            _server.Edit(data =>
            {
                data["Update"]["Version"] = "9.1.0.0";
                data["Update"]["Description"] = "New features";
            });
            Assert.True(service.CheckForUpdate());
            Assert.True(service.UpdateAvailable);
            Assert.Equal(new Version(9, 1, 0, 0), service.UpdateVersion);
            Assert.Equal("New features", service.UpdateDescription);

            // An empty download URL makes the check throw rather than report an update.
            _server.Edit(data => data["Update"]["Url"] = "");
            Assert.Throws<UpdateNotAvailableException>(() => service.CheckForUpdate());

            // The test expects a request to port 1 on the loopback address to fail: the check
            // throws and that URL is blacklisted.
            urlFactory.Url = "http://127.0.0.1:1";
            Assert.Throws<UpdateNotAvailableException>(() => service.CheckForUpdate());
            Assert.Equal("http://127.0.0.1:1", urlFactory.Blacklisted.Last());
        }

        [Fact]
        public void ServerUrlsOfAConfigurationJoinTheServersUrls()
        {
            var port = ProxyFixture.FreePort();
            var otherUrl = "http://127.0.0.1:" + port;
            // A second server over the same data file on another port, so the factory has two live
            // URLs for Local-Http.
            using (var other = new ConfigServer.Server(_server.DataFile, otherUrl + "/"))
            {
                other.Start();
                var factory = new UrlFactory();

                // AddUrls writes the list to Local-Http.txt beside the client assembly; once the
                // fixture's URL is blacklisted, GetUrl turns to the added one.
                factory.AddUrls("Local-Http", new[] { otherUrl });
                var storedFile = Path.Combine(Path.GetDirectoryName(typeof(UrlFactory).Assembly.Location), "Local-Http.txt");
                factory.Blacklist("Local-Http", ConfigServerFixture.Url);

                Assert.Equal(new[] { otherUrl }, File.ReadAllLines(storedFile));
                Assert.Equal(otherUrl, factory.GetUrl("Local-Http"));
                // A new factory reads the stored file, so the added URL is there without another
                // AddUrls call.
                var restarted = new UrlFactory();
                restarted.Blacklist("Local-Http", ConfigServerFixture.Url);
                Assert.Equal(otherUrl, restarted.GetUrl("Local-Http"));

                // An empty list deletes the stored file.
                factory.AddUrls("Local-Http", new string[0]);
                Assert.False(File.Exists(storedFile));

                // Two AddUrls calls in a row for Local-Other: GetUrl is expected to give the URL
                // of the second.
                factory.AddUrls("Local-Other", new[] { ConfigServerFixture.Url });
                factory.AddUrls("Local-Other", new[] { otherUrl });
                Assert.Equal(otherUrl, factory.GetUrl("Local-Other"));
                // The empty list removes the file that the calls above stored.
                factory.AddUrls("Local-Other", new string[0]);
            }
        }
    }
}
