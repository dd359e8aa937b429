using System;
using System.ServiceModel;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Communication
{
    /// <summary>
    /// What the client calls in the proxy; the proxy answers through the IProxyClient callback
    /// channel that Register keeps.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IProxyClient), SessionMode = SessionMode.Required)]
    public interface IProxyService
    {
        [OperationContract]
        void Register();

        [OperationContract]
        bool Heartbeat();

        [OperationContract]
        void SendRequest(BoRequest request);

        [OperationContract]
        BoQuote[] GetPrices();

        [OperationContract]
        TimeSpan GetTimeOffset();

        [OperationContract]
        BoTrade[] GetOpenTrades();

        [OperationContract]
        int GetProcessId();

        [OperationContract]
        ClientInfo GetClientInfo();
    }
}
