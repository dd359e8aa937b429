/*
 * Wraps one SignalR hub connection to a given URL. It passes the account login as a query
 * parameter and relays the hub's UpdateConfiguration calls through its own ConfigurationUpdated
 * event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.AspNet.SignalR.Client;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Communication
{
    internal class SignalrConnection : IDisposable
    {
        public readonly string Url;
        public readonly HubConnection HubConnection;
        public readonly IHubProxy HubProxy;
        public event Action<ClientConfiguration> ConfigurationUpdated = b => { };

        public SignalrConnection(AccountInfo info, string url)
        {
            Url = url;
            HubConnection = new HubConnection(url, GetQueryParameters(info));
            // The proxy and its handler are set up here, before the owner starts the connection,
            // since SignalR does not allow creating hub proxies after Start.
            HubProxy = HubConnection.CreateHubProxy("ConfigurationHub");
            HubProxy.On<ClientConfiguration>("UpdateConfiguration", OnConfigurationUpdated);
        }

        private void OnConfigurationUpdated(ClientConfiguration clientConfiguration)
        {
            ConfigurationUpdated(clientConfiguration);
        }

        private static IDictionary<string, string> GetQueryParameters(AccountInfo account)
        {
            // The login is formatted with the invariant culture so the query value does not depend
            // on the user's locale.
            return new Dictionary<string, string>
                   {
                       {"login", account.Login.ToString(CultureInfo.InvariantCulture)}
                   };
        }

        public void Dispose()
        {
            HubConnection.Dispose();
        }
    }
}
