/*
 * Contract exposing ClientInfo, symbols queried with an autoTrade flag, and an event raised when
 * configuration changes.
 */
using System;
using System.Collections.Generic;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.Data
{
    public interface IConfigurationStorage
    {
        event Action ConfigurationUpdated;

        ClientInfo ClientInfo { get; }

        IEnumerable<SymbolInfo> GetSymbols(bool autoTrade);
    }
}
