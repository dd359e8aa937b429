/*
 * Mirrors the OrdersModel trade list as TradeViewModels and pushes live quotes into the open
 * trades. Each TradesUpdated builds new view models and replaces the whole list, so SetProperty
 * raises a change. A quote update instead changes the existing instances in place.
 */
using System.Collections.Generic;
using System.Linq;
using TradePlugin.Client.Models;
using TradePlugin.Client.Prism;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.ViewModels
{
    public sealed class OrdersViewModel : BindableBase
    {
        private readonly OrdersModel _model;
        private List<TradeViewModel> _trades = new List<TradeViewModel>();

        public List<TradeViewModel> Trades
        {
            get { return _trades; }
            set { SetProperty(ref _trades, value); }
        }

        public OrdersViewModel(OrdersModel model)
        {
            _model = model;
            _model.TradesUpdated += TradesUpdated;
            _model.QuotesUpdated += QuotesUpdated;
            // Fills the list at once from the model's current trades, because the events only
            // report later changes.
            TradesUpdated(_model.Trades);
        }

        private void QuotesUpdated(BoQuote boQuote)
        {
            // Only open trades, meaning those with no CloseTime, whose symbol matches the quote
            // get the new price. The Bid is used as the current price.
            foreach (var trade in Trades.Where(t => !t.Trade.CloseTime.HasValue && t.Trade.Symbol == boQuote.Symbol))
            {
                trade.SetCurrentPrice(boQuote.Bid);
            }
        }

        private void TradesUpdated(BoTrade[] boTrades)
        {
            Trades = boTrades.Select(CreateTradeViewModel).ToList();
        }

        private TradeViewModel CreateTradeViewModel(BoTrade trade)
        {
            TradeViewModel result = new TradeViewModel(trade, _model.TimeOffset);
            if (!trade.CloseTime.HasValue)
            {
                // Seeds open trades with the model's current price, so they show a price before
                // the next quote arrives.
                result.SetCurrentPrice(_model.GetCurrentPrice(trade.Symbol));
            }

            return result;
        }
    }
}
