/*
 * Picks the quickest of one server's candidate URLs and keeps that choice until it is blacklisted.
 * GetUrl returns the cached choice, or probes in parallel every URL not yet blacklisted and takes
 * the fastest one that answers 200. When all URLs have been blacklisted, the full list is restored
 * first. The probes hit '/status' or '/signalr/hubs', depending on the server's '/Http' tag in the
 * configuration text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NLog;

namespace TradePlugin.Client.Communication
{
    internal class ServerUrlFactory
    {
        private static readonly Logger Logger = LogManager.GetLogger("ServerUrlFactory");

        private readonly bool _isHttp; 
        private readonly ReadOnlyCollection<string> _urls;
        private readonly List<string> _remaining;
        private string _primeUrl;

        public ServerUrlFactory(List<string> urls, string serverName)
        {
            if (urls == null)
            {
                throw new ArgumentNullException("urls");
            }

            if (urls.Any() == false)
            {
                throw new ArgumentException("urls must contain at least one value");
            }

            // ReadOnlyCollection wraps the caller's list without copying it, while _remaining is a
            // separate copy that Blacklist shrinks.
            _urls = new ReadOnlyCollection<string>(urls);
            _remaining = new List<string>(urls);
            _isHttp = ConfigReader.IsHttpConnection(serverName);
        }

        public string GetUrl()
        {
            if (_remaining.Any() == false)
            {
                Logger.Info("No URLs remaining, defaulting to all");
                _remaining.AddRange(_urls);
            }

            return GetPrimeUrl();
        }

        public void Blacklist(string url)
        {
            Logger.Info("Blacklisting " + url);
            _remaining.Remove(url);
            // Clearing the cached choice makes the next GetUrl probe again.
            if (_primeUrl == url)
            {
                _primeUrl = null;
            }
        }

        private string GetPrimeUrl()
        {
            // A null result is not cached, so every call probes again until some URL answers.
            return _primeUrl ?? (_primeUrl = FindFastestServer());
        }

        private string FindFastestServer()
        {
            var responseTimes = new ConcurrentDictionary<string, TimeSpan>();

            Parallel.ForEach(_remaining, (currentUrl, state) =>
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create(currentUrl + (_isHttp ? "/status" : "/signalr/hubs"));

                    var start = DateTime.UtcNow;

                    var res = (HttpWebResponse)webRequest.GetResponse();

                    var elapsed = DateTime.UtcNow - start;

                    // Only a 200 answer counts. Other statuses and any exception leave the URL out
                    // of the race.
                    if (res.StatusCode == HttpStatusCode.OK)
                    {
                        responseTimes.TryAdd(currentUrl, elapsed);
                    }

                    // An open response holds one of the few connections allowed to the host.
                    res.Close();
                }
                catch (WebException e)
                {
                    // An error answer holds its connection as well.
                    e.Response?.Close();
                }
                catch (Exception) { }
            });

            if (responseTimes.Count == 0)
            {
                return null;
            }

            // Example: timings of 120 ms and 80 ms pick the 80 ms URL. On an exact tie the pick
            // depends on the dictionary's order.
            return responseTimes.Aggregate((l, r) => l.Value < r.Value ? l : r).Key;
        }
    }
}
