/*
 * Hands out one of a server's URLs at random and skips blacklisted ones. A blacklisted URL comes
 * back into use when every address is broken, or five minutes after the latest blacklisting.
 * GetUrl, Blacklist and the timer callback share the broken set under one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using Timer = System.Threading.Timer;

namespace TradePlugin.Client.Communication
{
    internal class RandomServerUrlFactory
    {
        private static readonly Logger Logger = LogManager.GetLogger("ServerUrlFactory");
        private readonly IList<string> _urls;
        private readonly string _serverName;
        private readonly ISet<string> _brokenUrls;
        private readonly object _syncRoot = new object();
        private readonly Timer _timer;

        public RandomServerUrlFactory(IList<string> urls, string serverName)
        {
            _urls = urls;
            _serverName = serverName;
            
            // Created without a due time, so it never fires until Blacklist schedules it.
            _timer = new Timer(OnUnbreaking);
            _brokenUrls = new HashSet<string>();
        }

        public string GetUrl()
        {
            lock(_syncRoot)
            {
                do
                {
                    // Masking clears the sign bit of TickCount so the index is never negative:
                    // with 1003 and three working URLs, entry 2 is returned. If all are broken,
                    // the set is cleared and the loop picks again.
                    var workingUrls = _urls.Where(str => !_brokenUrls.Contains(str)).ToList();
                    if(workingUrls.Count == 0)
                        ResetBroken();
                    else
                        return workingUrls[(Environment.TickCount & int.MaxValue)%workingUrls.Count];
                } while(true);
            }
        }

        private void ResetBroken()
        {
            Logger.Warn("All server addresses of server '{0}' are broken. Resetting...", _serverName);
            _brokenUrls.Clear();
        }

        private void OnUnbreaking(object state)
        {
            lock(_syncRoot)
            {
                _brokenUrls.Clear();
            }
            Logger.Info("Unbreaking URLs for server '{0}'", _serverName);
        }

        public void Blacklist(string item)
        {
            Logger.Info("Blacklisting URL '{0}' of server '{1}'", item, _serverName);
            lock(_syncRoot)
            {
                // Each call restarts the one-shot timer, so all broken URLs are restored together
                // five minutes after the last blacklisting.
                _brokenUrls.Add(item);

                // stopping old wake up events
                _timer.Change(Timeout.Infinite, Timeout.Infinite);

                // sleep broken urls in 5 minutes
                _timer.Change(300000, Timeout.Infinite);
            }
        }

        public void AddUrl(string s)
        {
            _urls.Add(s);
        }
    }
}
