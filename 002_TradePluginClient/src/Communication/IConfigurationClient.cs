/*
 * Contract for a started client that holds the latest ClientConfiguration and announces each new
 * one.
 */
using System;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    public interface IConfigurationClient
    {
        void Start();
        event Action<ClientConfiguration> ConfigurationUpdated;
        ClientConfiguration ClientConfiguration { get; }
    }
}
