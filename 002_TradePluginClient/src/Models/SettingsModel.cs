/*
 * Loads settings from a settings.json file beside the executing assembly when constructed and
 * writes them back whenever Settings is assigned. Read and write failures are only logged. A
 * failed read yields default settings, and a failed write still raises Updated with the new values
 * held in memory.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using NLog;
using TradePlugin.Client.Data;

namespace TradePlugin.Client.Models
{
    class SettingsModel : ISettingsModel
    {
        /// <summary>
        /// If the assembly directory cannot be determined, the path falls back to a bare file name,
        /// resolved against the current directory.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", "settings.json");
        private static readonly Logger Logger = LogManager.GetLogger("SettingsModel");

        private Settings _settings;

        public event Action<Settings> Updated = delegate { };
        
        public SettingsModel()
        {
            _settings = Load();
        }

        private static Settings Load()
        {
            try
            {
                var content = File.ReadAllText(SettingsPath);
                // A missing, unreadable, empty or "null" file falls back to default settings.
                return JsonConvert.DeserializeObject<Settings>(content) ?? new Settings();
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to read settings", ex);
                return new Settings();
            }
        }

        private static void Save(Settings settings)
        {
            try
            {
                var content = JsonConvert.SerializeObject(settings, Formatting.Indented);
                File.WriteAllText(SettingsPath, content);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to write settings", ex);
            }
        }

        public Settings Settings 
        {
            get { return _settings; }
            set
            {
                // Assigning null stores and saves fresh defaults instead.
                _settings = value ?? new Settings();
                Save(_settings);

                Updated(_settings);
            }
        }
    }
}
