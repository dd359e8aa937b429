/*
 * Keeps per-server URL lists in text files beside the executing assembly, one URL per line, each
 * file named after its server. The static constructor loads every such file into an in-memory
 * cache. Load serves from that cache and reads a file only for a name it has not seen. Save writes
 * or deletes a file only when the list differs from the cached one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;

namespace TradePlugin.Client.Communication
{
    internal static class ServerUrlsStorage
    {
        private static readonly string Directory;
        private const string cFileNameExtension = ".txt";
        private static readonly Logger Logger;
        private static readonly IDictionary<string, string[]> StoredUrls;

        static ServerUrlsStorage()
        {
            Directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            Logger = LogManager.GetLogger("ServerUrlsStorage");
            StoredUrls = new Dictionary<string, string[]>();
            var dInfo = new DirectoryInfo(Directory);
            var searchPattern = $"*{cFileNameExtension}";
            foreach(var file in dInfo.GetFiles(searchPattern))
            {
                var serverName = Path.GetFileNameWithoutExtension(file.Name);
                StoredUrls.Add(serverName, LoadFromFile(serverName));
            }
        }

        public static string[] Load(string serverName)
        {
            string[] urls;
            if(StoredUrls.TryGetValue(serverName, out urls))
                return urls;
            // A null result from a missing or unreadable file is cached too, so later calls for
            // this name return null without touching the disk.
            urls = LoadFromFile(serverName);
            StoredUrls.Add(serverName, urls);
            return urls;
        }

        public static bool Save(string serverName, string[] urls)
        {
            string[] storedUrls = null;
            if(StoredUrls.TryGetValue(serverName, out storedUrls))
            {
                // Order counts here: [a, b] against [b, a] differs and is written, while an equal
                // list returns false with no disk access.
                if(ArraysEqual(storedUrls, urls))
                    return false;
                StoredUrls[serverName] = urls;
            }
            else
            {
                StoredUrls.Add(serverName, urls);
            }

            // The cache keeps the new array even when it is null or empty; only the file is
            // removed then.
            if(urls == null || urls.Length == 0)
                DeleteFile(serverName);
            else
                SaveToFile(serverName, urls);
            return true;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read. An empty file is logged as a
        /// warning but still yields the empty array read from it, since the assignment happens
        /// before the throw.
        /// </summary>
        private static string[] LoadFromFile(string serverName)
        {
            var fileName = GetFileName(serverName);
            var filePath = Path.Combine(Directory, fileName);
            string[] urls = null;
            try
            {
                if(File.Exists(filePath))
                {
                    Logger.Info("File '{0}' exists, trying to read url list from it", filePath);
                    urls = File.ReadAllLines(filePath);
                    if(!urls.Any())
                        throw new ArgumentException("file is empty");

                    Logger.Info("File contains the following: '{0}'", string.Join(", ", urls));
                }
            }
            catch(Exception ex)
            {
                Logger.Warn("Unable to read from file " + fileName, ex);
            }
            return urls;
        }

        private static void SaveToFile(string serverName, string[] urls)
        {
            var fileName = GetFileName(serverName);
            // StreamWriter overwrites an existing file rather than appending.
            using(var writer = new StreamWriter(Path.Combine(Directory, fileName)))
            {
                foreach(var url in urls)
                    writer.WriteLine(url);
            }
            Logger.Info("Server URLs are saved. Server: '{0}', URLs: '{1}', Path: '{2}'",
                                 serverName, string.Join(", ", urls), fileName);
        }

        private static void DeleteFile(string serverName)
        {
            var fileName = GetFileName(serverName);
            var filePath = Path.Combine(Directory, fileName);
            if(File.Exists(filePath))
                File.Delete(filePath);
        }

        private static string GetFileName(string str)
        {
            return str + cFileNameExtension;
        }

        private static bool ArraysEqual<T>(T[] a1, T[] a2)
        {
            // Covers both arrays being null, which counts as equal.
            if(ReferenceEquals(a1, a2))
                return true;
            if(a1 == null || a2 == null)
                return false;
            if(a1.Length != a2.Length)
                return false;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for(int i = 0; i < a1.Length; i++)
            {
                if(!comparer.Equals(a1[i], a2[i])) return false;
            }
            return true;
        }
    }
}
