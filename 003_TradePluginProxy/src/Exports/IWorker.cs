/*
 * Declares how a worker is fed trades, prices, account state and time, and hands out requests.
 */
using System.Collections.Generic;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Proxy.Exports
{
    internal interface IWorker
    {
        void UpdateTrades(IEnumerable<MqlTrade> trades);
        void UpdateTimeOffset(int offset);
        void UpdateBalance(double balance);
        void UpdateFreeMargin(double freeMargin);
        bool GetNextRequest(ref MqlRequest mqlRequest);
        /// <summary>
        /// Outcomes refer to a request by id, carrying a ticket on success or an error code and
        /// text.
        /// </summary>
        void RequestCallbackSuccess(string id, int ticket);
        void RequestCallbackError(string id, int error, string errorDescription);
        void UpdatePrice(BoQuote quote);
        bool IsRunning();
        void UpdateTimeCurrent(int time);
    }
}
