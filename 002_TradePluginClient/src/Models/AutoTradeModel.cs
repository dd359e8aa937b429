/*
 * Runs automatic trading by repeating one request. After Start sends it, each successful reply
 * records the trade's ticket, and when the trades list no longer holds that ticket as open, the
 * same request is sent again. A balance update stops the run once the balance crosses the
 * stop-loss or take-profit level, and an error reply stops it too. IsRunning depends only on
 * Request, while _waitingFor marks the awaited reply and blocks resending until it arrives.
 */
using System;
using System.Linq;
using NLog;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Data;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Properties;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Models
{
    public class AutoTradeModel
    {
        private static readonly Logger Logger = LogManager.GetLogger("AutoTradeModel");

        private readonly IProxyService _proxyService;
        public readonly IProxyClientExt ProxyClient;

        /// <summary>
        /// This is the request whose reply is awaited; it is null between a reply and the next
        /// send.
        /// </summary>
        private BoRequest _waitingFor;
        /// <summary>
        /// Zero means no trade is being tracked, which also keeps OrdersModelOnTradesUpdated from
        /// resending.
        /// </summary>
        private int _ticket;
        private double _stoploss;
        private double _takeprofit;
        private BoRequest _request;

        public int Ticket
        {
            get { return _ticket; }
            set 
            {
                _ticket = value;
                StatusChanged();
            }
        }

        public BoRequest Request
        {
            get { return _request; }
            private set
            {
                _request = value;
                StatusChanged();
            }
        }

        public bool IsRunning
        {
            get { return Request != null; }
        }

        public event Action<BoRequest, BoRequestCallback> Callback = delegate { };
        public event EventHandler<MessageEventArgs> MessageRequest = delegate { };
        public event Action StatusChanged = delegate { };

        public AutoTradeModel(IProxyService proxyService, IProxyClientExt proxyClient, OrdersModel ordersModel)
        {
            _proxyService = proxyService;
            ProxyClient = proxyClient;

            ProxyClient.BalanceUpdated += OnBalanceUpdated;
            proxyClient.RequestCallbackReceived += OnCallback;
            ordersModel.TradesUpdated += OrdersModelOnTradesUpdated;
        }

        private void OnBalanceUpdated(double balance)
        {
            if (!IsRunning) return;

            // A level of zero disables its check; for example, a stop-loss of 900 and a balance of
            // 899.5 show the message and stop the run.
            if (_stoploss > 0 && balance < _stoploss)
            {
                ShowMessage(Translations.StopLoss, balance, _stoploss);
                Stop();
            }

            if (_takeprofit > 0 && balance > _takeprofit)
            {
                ShowMessage(Translations.TakeProfit, balance, _takeprofit);
                Stop();
            }
        }

        private void ShowMessage(string name, double balance, double value)
        {
            // The body reads as the balance, a line break, then the level name and its value.
            OnMessageRequest(name + " " + Translations.LevelReached, string.Format("{0}: {1}{2}{3}: {4}", Translations.Balance,
                balance, Environment.NewLine, name, value));
        }

        private void OnCallback(BoRequestCallback callback)
        {
            if (_waitingFor == null) return;
            if (callback.Guid != _waitingFor.Guid) return;

            // A reply arriving 5 seconds or more after the request was created is logged as late
            // and still adopted, so its ticket is kept and repeating goes on.
            if (DateTime.Now - _waitingFor.Created >= TimeSpan.FromSeconds(5))
            {
                Logger.Warn("Late reply #{0}, Ticket: (#{1})", callback.Guid, callback.Ticket);
            }

            RequestAnswered(_waitingFor, callback);
        }

        private void OrdersModelOnTradesUpdated(BoTrade[] boTrades)
        {
            if (!IsRunning) return;
            if (_waitingFor != null) return;
            if (Ticket == 0) return;

            // A ticket that is missing or has a close time means the trade ended, so tracking
            // resets and the same request, with the same Guid, goes out again with a fresh Created
            // time.
            var foundTrade = boTrades.FirstOrDefault(t => t.CloseTime == null && t.Id == Ticket);
            if (foundTrade == null)
            {
                Ticket = 0;
                SendRequest(_request);
            }
        }

        private void SendRequest(BoRequest request)
        {
            try
            {
                request.Created = DateTime.Now;
                // Setting Request here also raises StatusChanged; a failed send clears both so the
                // run ends.
                _waitingFor = Request = request;
                Logger.Info("Sending request: " + request);
                _proxyService.SendRequest(request);
            }
            catch (Exception ex)
            {
                _waitingFor = Request = null;
                OnMessageRequest(Translations.UnableOpen, request.ToStringLocalized() + Environment.NewLine + ex.Message);
            }
        }

        private void RequestAnswered(BoRequest request, BoRequestCallback callback)
        {
            _waitingFor = null;
            // An error reply ends the run; in either case Callback is raised after the state is
            // updated.
            if (!callback.IsError) Ticket = callback.Ticket;
            else Stop();

            Callback(request, callback);
        }

        public void Start(BoRequest request, double stoploss, double takeprofit)
        {
            try
            {
                Logger.Info("Attempting to start auto-trading: {0}, sl: {1}, tp: {2}", request, stoploss, takeprofit);
                // This exception lands in the catch below, so a second Start is only logged and
                // never reaches the caller.
                if (IsRunning) throw new Exception("Already running");

                _stoploss = stoploss;
                _takeprofit = takeprofit;
                // This marks the caller's own request object as automatic, since the same instance
                // is stored and resent.
                request.IsAutomatic = true;
                Request = request;
                SendRequest(request);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to start auto-trading for request #" + request.Guid, ex);
            }
        }

        public void Stop()
        {
            // Writing the fields directly makes StatusChanged fire once rather than once per
            // property.
            _request = null;
            _ticket = 0;
            _waitingFor = null;
            StatusChanged();
        }

        protected virtual void OnMessageRequest(string title, string message)
        {
            MessageRequest(this, new MessageEventArgs(title, message));
        }
    }
}
