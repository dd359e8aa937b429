/*
 * Reads the server list in the Urls resource text, where lines starting with ';' are skipped and
 * lines starting with '#' name servers separated by commas. Each name may carry a '/Http' or
 * '/SignalR' tag. GetServerNames turns such a line into bare names, and IsHttpConnection uses it
 * to find which line holds a server and whether that server's own entry carries '/Http'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TradePlugin.Client.Properties;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.Communication
{
    static class ConfigReader
    {
        /// <summary>
        /// The tags are matched ignoring case and only the first one is cut. '/Http' is checked
        /// before '/SignalR', so a name that has both keeps its '/SignalR' part.
        /// </summary>
        static private string removeStringHttp = "/Http";
        static private string removeStringSignalR = "/SignalR";

        static internal IEnumerable<string> GetLines()
        {
            return Resources.Urls
                .Split(new[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim())
                .Where(line => String.IsNullOrWhiteSpace(line) == false && line.StartsWith(";") == false);
        }

        static internal string[] GetServerNames(string serverLine)
        {
            // Example: '#Alpha/Http, Be ta' gives 'Alpha/Http' and 'Beta' here, then 'Alpha' and
            // 'Beta' after the loop; inner spaces are removed, not just trimmed.
            string[] serverNames = serverLine.Trim('#').Split(',')
                .Select(k => k.Trim())
                .Select(s => s.Replace(" ", string.Empty))
                .Where(k => String.IsNullOrWhiteSpace(k) == false)
                .ToArray();

            string[] result = new string[serverNames.Length];
            for (int i = 0; i < serverNames.Length; i++)
            {
                int httpMarkerIndex = serverNames[i].IndexOf(removeStringHttp, StringComparison.OrdinalIgnoreCase);
                int signalrMarkerIndex = serverNames[i].IndexOf(removeStringSignalR, StringComparison.OrdinalIgnoreCase);
                if(httpMarkerIndex >= 0)
                {
                    result[i] = serverNames[i].Remove(httpMarkerIndex, removeStringHttp.Length);
                }
                else if (signalrMarkerIndex >= 0)
                {
                    result[i] = serverNames[i].Remove(signalrMarkerIndex, removeStringSignalR.Length);
                }
                else
                {
                    result[i] = serverNames[i];
                }
            }
            return result;
        }

        static internal bool IsHttpConnection(string serverName)
        {
            var lines = Resources.Urls;
            if (lines.Contains(serverName) == false)
            {
                return false;
            }
            // The raw lines are not trimmed here, so a line is found only when '#' is its very
            // first character. A partial match that passed the substring check above fails this
            // exact name lookup.
            var line = lines
                .Split(new[] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(s => s.StartsWith("#") && GetServerNames(s).Contains(serverName));
            if (line != null && line.Trim('#').Split(',')
                .First(s => GetServerNames(s).Contains(serverName)).IndexOf(removeStringHttp, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true; 
            }
            return false;
        }
    }
}
