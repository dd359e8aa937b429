/*
 * Opens a WCF duplex channel over named pipes to the given address, with the held client as the
 * callback object, and registers with the service before handing the proxy back.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using NLog;
using TradePlugin.Proxy.Communication;

namespace TradePlugin.Client.Communication
{
    class ProxyServiceFactory
    {
        private static readonly Logger Logger = LogManager.GetLogger("ProxyServiceFactory");

        private readonly IProxyClient _client;

        public ProxyServiceFactory(IProxyClient client)
        {
            _client = client;
        }

        public IProxyService CreateService(string url)
        {
            var factory = new DuplexChannelFactory<IProxyService>(new InstanceContext(_client), new NetNamedPipeBinding(), url);
            Logger.Debug("Creating ProxyService at '{0}'", url);
            var proxy = factory.CreateChannel();

            Logger.Debug("Registering at ProxyService");
            // Register is the first call on the new channel; if it throws, no proxy is returned.
            proxy.Register();
            Logger.Info("Registered at ProxyService");

            return proxy;
        }
    }
}
