/*
 * Converts what the terminal reports into the service's data and passes queued trade requests out
 * to the terminal. Trades arrive as raw terminal records; each one is rebuilt from its comment
 * into a BoTrade, and the whole batch goes to the service at once. For requests, GetNextRequest
 * takes one BoRequest from the queue and fills the marshalled struct, with the request's Guid as
 * its id. The terminal later reports the outcome through one of the callbacks, which carry the
 * same id back to the queue. Free margin and current time are only stored in fields here.
 */
using System;
using System.Collections.Generic;
using NLog;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Proxy.Queues;
using TradePlugin.Shared.Public;

namespace TradePlugin.Proxy.Exports
{
    /// <summary>
    /// Does what the expert advisor asks through the exports: hands the terminal's data to the
    /// service and the queued requests to the terminal.
    /// </summary>
    internal sealed class Worker : IWorker
    {
        private static readonly Logger Logger = LogManager.GetLogger("Worker");
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);

        private readonly ProxyService _service;
        private readonly IRequestQueue _queue;
        /// <summary>
        /// Volatile so that IsRunning, called through the exports, sees the value written by Stop.
        /// </summary>
        private volatile bool _isRunning = true;
        private double _freeMargin;
        private DateTime _timeCurrent;

        public Worker(ProxyService service, IRequestQueue queue)
        {
            _service = service;
            _queue = queue;
        }

        public void UpdateTrades(IEnumerable<MqlTrade> trades)
        {
            var boTrades = new List<BoTrade>();
            // Each trade is converted on its own, so one bad comment drops only that trade. The
            // service still gets the array when it ends up empty.
            foreach (var trade in trades)
            {
                try
                {
                    boTrades.Add(ToBoTrade(trade));
                }
                catch (Exception ex)
                {
                    // A trade without a binary option comment is no trade of this plug-in.
                    Logger.Warn("Trade #{0} skipped, comment '{1}': {2}", trade.Ticket, trade.Comment, ex.Message);
                }
            }

            _service.UpdateTrades(boTrades.ToArray());
        }

        private static BoTrade ToBoTrade(MqlTrade trade)
        {
            // Action, expiration, payout and the automatic flag exist only in the comment; an
            // exception while parsing it is caught in UpdateTrades.
            var comment = BoTradeComment.Parse(trade.Comment);
            return new BoTrade
            {
                Id = trade.Ticket,
                Symbol = trade.Symbol,
                Action = comment.Action,
                Amount = (decimal)trade.Amount,
                OpenPrice = (decimal)trade.OpenPrice,
                ClosePrice = (decimal)trade.ClosePrice,
                OpenTime = ToDateTimeOffset(trade.OpenTime),
                ExpirationTime = new DateTimeOffset(comment.Expiration, TimeSpan.Zero),
                CloseTime = trade.CloseTime > 0 ? ToDateTimeOffset(trade.CloseTime) : (DateTimeOffset?)null,
                Payout = comment.Payout,
                Profit = (decimal)trade.Profit,
                Digits = trade.Digits,
                IsAutomatic = comment.IsAutomatic
            };
        }

        private static DateTimeOffset ToDateTimeOffset(int time)
        {
            // Unix seconds read as UTC; for example, 3600 gives 1970-01-01 01:00 +00:00.
            return new DateTimeOffset(UnixEpoch.AddSeconds(time), TimeSpan.Zero);
        }

        public void UpdateTimeOffset(int offset)
        {
            // The offset comes in seconds; for example, 7200 becomes a TimeSpan of 2 hours.
            _service.UpdateTimeOffset(TimeSpan.FromSeconds(offset));
        }

        public void UpdateBalance(double balance)
        {
            _service.UpdateBalance(balance);
        }

        public void UpdateFreeMargin(double freeMargin)
        {
            _freeMargin = freeMargin;
        }

        public bool GetNextRequest(ref MqlRequest mqlRequest)
        {
            BoRequest request;
            // With an empty queue the struct is left as it was and the terminal gets false.
            if (!_queue.TryDequeue(out request))
            {
                return false;
            }

            var actionType = request.Action.ToActionType();
            mqlRequest.Symbol = request.Symbol;
            // Type is 0 when the request's action is the first of its action type's pair, and 1
            // otherwise.
            mqlRequest.Type = request.Action == actionType.GetActions().Item1 ? 0 : 1;
            mqlRequest.Amount = (double)request.Amount;
            mqlRequest.Slippage = request.Slippage;
            // This string is what the terminal hands back as id to RequestCallbackSuccess or
            // RequestCallbackError.
            mqlRequest.Id = request.Guid.ToString();
            // The comment carries the values the order itself has no field for: action type,
            // interval, payout and the automatic flag.
            mqlRequest.Comment = new BoRequestComment
            {
                ActionType = actionType,
                Interval = request.Interval,
                Payout = request.Payout,
                IsAutomatic = request.IsAutomatic
            }.ToString();
            return true;
        }

        public void RequestCallbackSuccess(string id, int ticket)
        {
            // Guid.Parse throws FormatException on an id that is not a Guid, and the exception
            // reaches the export's caller.
            _queue.Callback(new BoRequestCallback { Guid = Guid.Parse(id), Ticket = ticket });
        }

        public void RequestCallbackError(string id, int error, string errorDescription)
        {
            // The cast keeps any number, so an error code that is not a RetCodes member still
            // arrives with its numeric value.
            _queue.Callback(BoRequestCallback.CreateError(Guid.Parse(id), (RetCodes)error, errorDescription));
        }

        public void UpdatePrice(BoQuote quote)
        {
            _service.UpdatePrice(quote);
        }

        public bool IsRunning()
        {
            return _isRunning;
        }

        public void UpdateTimeCurrent(int time)
        {
            _timeCurrent = UnixEpoch.AddSeconds(time);
        }

        /// <summary>
        /// Tells the client to shut down; IsRunning is false from then on.
        /// </summary>
        public void Stop()
        {
            // The flag is cleared before Shutdown, so IsRunning is false even if Shutdown throws.
            _isRunning = false;
            _service.Shutdown();
        }
    }
}
