using System;
using System.Collections.Generic;
using System.Linq;
using TradePlugin.Client.Communication;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.Data
{
    /// <summary>
    /// The symbols of the configuration client's current configuration joined with the amount info
    /// of the terminal's symbols.
    /// </summary>
    class ConfigurationStorage : IConfigurationStorage
    {
        private readonly IConfigurationClient _configurationClient;

        public event Action ConfigurationUpdated = delegate { };

        public ClientInfo ClientInfo { get; private set; }

        public ConfigurationStorage(IConfigurationClient configurationClient, ClientInfo clientInfo)
        {
            _configurationClient = configurationClient;
            ClientInfo = clientInfo;
            _configurationClient.ConfigurationUpdated += configuration => ConfigurationUpdated();
        }

        /// <summary>
        /// No symbols while no configuration has come.
        /// </summary>
        public IEnumerable<SymbolInfo> GetSymbols(bool autoTrade)
        {
            var configuration = _configurationClient.ClientConfiguration;
            return configuration == null
                ? Enumerable.Empty<SymbolInfo>()
                : DataExtensions.Merge(configuration, ClientInfo.Symbols, autoTrade);
        }
    }
}
