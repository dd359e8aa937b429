/*
 * Maps server names to address pickers. Preset lists come from the config lines read by
 * ConfigReader. Lists saved through ServerUrlsStorage are merged into them at construction and
 * whenever AddUrls stores a changed list. A signalr.txt file beside the assembly overrides every
 * pick with its first line, if it was present at startup and still is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;

namespace TradePlugin.Client.Communication
{
    internal class UrlFactory : IUrlFactory
    {
        private static readonly string OverrideFile;
        private static readonly Logger Logger;
        private static readonly IDictionary<string, string[]> PresavedUrls;

        /// <summary>
        /// Keys here compare case-sensitively, unlike PresavedUrls, because ToDictionary is called
        /// without a comparer.
        /// </summary>
        private readonly IDictionary<string, ServerUrlFactory> _factories;
        static UrlFactory()
        {
            Logger = LogManager.GetLogger("UrlFactory");
            OverrideFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "",
                    "signalr.txt");
            PresavedUrls = GetUrls();
            // Checked once, so an override file created after startup is ignored.
            _overrideFileExist = File.Exists(OverrideFile);
        }

        private static IDictionary<string, string[]> GetUrls()
        {
            var lines = ConfigReader.GetLines();
            var configData = new Dictionary<string, List<string>>();
            string[] servers = null;
            foreach(var str in lines)
            {
                // A line starting with # names the servers that the following lines belong to.
                // Lines before the first such header are dropped, and a repeated name appends to
                // its list. A header naming X followed by u1 and u2 gives X the list [u1, u2].
                if(str.StartsWith("#"))
                {
                    servers = ConfigReader.GetServerNames(str);
                }
                else if(servers != null)
                {
                    foreach(var server in servers)
                    {
                        List<string> list;
                        if(!configData.TryGetValue(server, out list))
                            configData[server] = list = new List<string>();
                        list.Add(str);
                    }
                }
            }

            return configData.ToDictionary(kv => kv.Key, kv => kv.Value.ToArray(), StringComparer.OrdinalIgnoreCase);
        }

        public UrlFactory()
        {
            _factories = PresavedUrls.ToDictionary(kv => kv.Key, kv => new ServerUrlFactory(kv.Value.ToList(), kv.Key));
            foreach(var name in PresavedUrls.Keys)
            {
                var storedUrls = ServerUrlsStorage.Load(name);
                if(storedUrls != null)
                    CombineUrls(name, storedUrls.ToList());
            }
        }

        public string GetUrl(string serverName)
        {
            var overrideUrl = GetOverrideUrl();
            return overrideUrl ?? GetFactory(serverName).GetUrl();
        }

        private static bool _overrideFileExist;
        private static string GetOverrideUrl()
        {
            try
            {
                // An empty file or a blank first line throws inside the try, is logged, and yields
                // null, so the normal factory answers instead.
                if(_overrideFileExist && File.Exists(OverrideFile))
                {
                    Logger.Info("File '{0}' exists, trying to read url from it", OverrideFile);
                    var urls = File.ReadAllLines(OverrideFile);
                    var url = urls.First().Trim();
                    if(string.IsNullOrWhiteSpace(url))
                        throw new ArgumentException("file contains invalid url");

                    Logger.Info("Override file contains url '{0}'", url);
                    return url;
                }
            }
            catch(Exception ex)
            {
                Logger.Warn("Unable to read from override file " + OverrideFile, ex);
            }
            return null;
        }

        /// <summary>
        /// Unknown server names throw KeyNotFoundException here and in GetUrl.
        /// </summary>
        public void Blacklist(string serverName, string addr)
        {
            GetFactory(serverName).Blacklist(addr);
        }

        public void AddUrls(string serverName, string[] urls)
        {
            // Save returns false for an unchanged list, leaving the current factory in place.
            if(ServerUrlsStorage.Save(serverName, urls))
            {
                // Load returns the array just cached by Save. An empty array passes the null check
                // but CombineUrls ignores it, so the factory is kept; only null falls back to
                // presets alone.
                var storedUrls = ServerUrlsStorage.Load(serverName);
                if(storedUrls != null)
                    CombineUrls(serverName, storedUrls.ToList());
                else
                {
                    if(!_factories.ContainsKey(serverName) || !PresavedUrls.ContainsKey(serverName))
                        throw new KeyNotFoundException("Server '" + serverName + "' not supported");

                    _factories[serverName] = new ServerUrlFactory(PresavedUrls[serverName].ToList(), serverName);
                }
            }
        }

        private void CombineUrls(string serverName, List<string> storedUrls)
        {
            if(storedUrls == null || storedUrls.Count == 0)
                return;

            // A server with no preset list gets the stored URLs alone.
            if(_factories.ContainsKey(serverName) && PresavedUrls.ContainsKey(serverName))
            {
                // Preset URLs come first and duplicates are dropped: presets [a, b] with stored
                // [b, c] give [a, b, c].
                var combinedUrls = PresavedUrls[serverName].ToList().Union(storedUrls).ToList();
                _factories[serverName] = new ServerUrlFactory(combinedUrls, serverName);
            }
            else
                _factories[serverName] = new ServerUrlFactory(storedUrls, serverName);
        }

        private ServerUrlFactory GetFactory(string serverName)
        {
            ServerUrlFactory factory;
            if(!_factories.TryGetValue(serverName, out factory))
                throw new KeyNotFoundException("Server '" + serverName + "' not supported");
            return factory;
        }
    }
}
