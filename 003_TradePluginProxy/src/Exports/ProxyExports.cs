/*
 * Exported entry points for the terminal's expert advisor, which share one worker and one service
 * host through static fields. Start turns the parallel symbol arrays into a ClientInfo, builds the
 * request queue and the service, and opens that service on a named pipe whose address comes from
 * the terminal's process id. It then creates the worker over the same service and queue and
 * launches the client with the address. All exports but Start, Stop and IsRunning dereference
 * _worker, so they must only be called between a successful Start and Stop.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using NLog;
using RGiesecke.DllExport;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;
using TradePlugin.Proxy.GUI;
using TradePlugin.Proxy.Queues;

namespace TradePlugin.Proxy.Exports
{
    /// <summary>
    /// The functions the terminal's expert advisor calls. Start opens the service for the client
    /// and starts it; Stop shuts both down; the others hand on to the worker.
    /// </summary>
    public static class ProxyExports
    {
        private const string ClientExeName = "TradePlugin.Client.exe";
        private static readonly Logger Logger = LogManager.GetLogger("ProxyExports");

        private static Worker _worker;
        private static ServiceHost _host;

        [DllExport("Start", CallingConvention = CallingConvention.StdCall)]
        public static bool Start(int login, string server, string currency, string[] symbols, double[] amountMin, double[] amountMax,
            double[] amountStep, int count)
        {
            try
            {
                // The arrays are parallel: entry i of each describes one symbol, and each array
                // needs at least count entries. A count of 0 gives an empty Symbols array. A value
                // that does not fit a decimal, such as NaN, throws on the cast and makes Start
                // return false.
                var clientInfo = new ClientInfo
                {
                    AccountInfo = new AccountInfo { Login = login, Server = server, Currency = currency },
                    Symbols = Enumerable.Range(0, count).Select(i => new AmountInfo
                    {
                        Symbol = symbols[i],
                        Min = (decimal)amountMin[i],
                        Max = (decimal)amountMax[i],
                        Step = (decimal)amountStep[i]
                    }).ToArray()
                };

                var queue = new RequestQueue();
                var service = new ProxyService(clientInfo, queue);
                var address = ProxyService.GetAddress(Process.GetCurrentProcess().Id);

                // Passing an existing object makes this host send every call to this one service
                // instance, the same one the worker feeds.
                _host = new ServiceHost(service);
                _host.AddServiceEndpoint(typeof(IProxyService), new NetNamedPipeBinding(), address);
                // The host is opened before the client is launched, so the pipe exists by the time
                // the client connects to it.
                _host.Open();
                Logger.Info("Service opened at '{0}'", address);

                _worker = new Worker(service, queue);
                new GuiLauncher(address).Start(ClientExeName);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, whether building the data, opening the pipe or launching the
                // client, is logged, and the terminal sees only false.
                Logger.Error("Unable to start", ex);
                return false;
            }
        }

        [DllExport("Stop", CallingConvention = CallingConvention.StdCall)]
        public static void Stop()
        {
            try
            {
                // The worker is stopped first: its Stop asks the service to shut the client down,
                // which needs the host still open.
                if (_worker != null)
                {
                    _worker.Stop();
                }

                if (_host != null)
                {
                    _host.Close();
                }

                Logger.Info("Stopped");
            }
            catch (Exception ex)
            {
                // A failure here, for example from closing a faulted host, is only logged.
                Logger.Warn("Unable to stop", ex);
            }
            finally
            {
                // The fields are cleared even after a failure, so IsRunning reports false and a
                // later Start begins from scratch.
                _worker = null;
                _host = null;
            }
        }

        [DllExport("UpdateTrades", CallingConvention = CallingConvention.StdCall)]
        public static void UpdateTrades([In] MqlTrade[] trades, int count)
        {
            // The terminal's array can be longer than its valid entries; only the first count are
            // used.
            _worker.UpdateTrades(trades.Take(count));
        }

        [DllExport("UpdateTimeOffset", CallingConvention = CallingConvention.StdCall)]
        public static void UpdateTimeOffset(int offset)
        {
            _worker.UpdateTimeOffset(offset);
        }

        [DllExport("UpdateBalance", CallingConvention = CallingConvention.StdCall)]
        public static void UpdateBalance(double balance)
        {
            _worker.UpdateBalance(balance);
        }

        [DllExport("UpdateFreeMargin", CallingConvention = CallingConvention.StdCall)]
        public static void UpdateFreeMargin(double freeMargin)
        {
            _worker.UpdateFreeMargin(freeMargin);
        }

        [DllExport("GetNextRequest", CallingConvention = CallingConvention.StdCall)]
        public static bool GetNextRequest(ref MqlRequest request)
        {
            return _worker.GetNextRequest(ref request);
        }

        [DllExport("RequestCallbackSuccess", CallingConvention = CallingConvention.StdCall)]
        public static void RequestCallbackSuccess(string id, int ticket)
        {
            _worker.RequestCallbackSuccess(id, ticket);
        }

        [DllExport("RequestCallbackError", CallingConvention = CallingConvention.StdCall)]
        public static void RequestCallbackError(string id, int error, string errorDescription)
        {
            _worker.RequestCallbackError(id, error, errorDescription);
        }

        [DllExport("UpdatePrice", CallingConvention = CallingConvention.StdCall)]
        public static void UpdatePrice(string symbol, double bid, double ask, int time)
        {
            // The time is in Unix seconds; for example, 86400 gives 1970-01-02 00:00. The prices
            // become decimal, as everywhere in the service data.
            _worker.UpdatePrice(new BoQuote
            {
                Symbol = symbol,
                Bid = (decimal)bid,
                Ask = (decimal)ask,
                Time = new DateTime(1970, 1, 1).AddSeconds(time)
            });
        }

        [DllExport("IsRunning", CallingConvention = CallingConvention.StdCall)]
        public static bool IsRunning()
        {
            // False before Start, after Stop, or once the worker's own Stop has run.
            return _worker != null && _worker.IsRunning();
        }

        [DllExport("UpdateTimeCurrent", CallingConvention = CallingConvention.StdCall)]
        public static void UpdateTimeCurrent(int time)
        {
            _worker.UpdateTimeCurrent(time);
        }
    }
}
