// Stand-in for the trading terminal and its expert advisor, which do not run on this machine. It
// starts the proxy through its exports with the account and symbols of a small file, feeds prices,
// balance and time, takes the client's requests with GetNextRequest, opens each as a trade (or
// answers with an error for a symbol it does not have), reports the trades with their
// BoTradeComment, closes each at its expiration with the last price, and calls Stop on exit.
// Usage: TerminalStandIn.exe [terminal file] [seconds to run; without it, until Enter]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TradePlugin.Proxy.Data;
using TradePlugin.Proxy.Exports;
using TradePlugin.Shared.Public;

namespace TerminalStandIn
{
    public static class Program
    {
        private class Symbol
        {
            public string Name;
            public double Min, Max, Step, Price;
            public int Digits;
        }

        private class Trade
        {
            public MqlTrade Data;
            public BinaryAction Action;
            public decimal Payout;
            public DateTime Expiration;
        }

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1);
        private static readonly Random Random = new Random();
        private static readonly List<Trade> Trades = new List<Trade>();
        private static double _balance;
        private static int _nextTicket = 1;

        public static int Main(string[] args)
        {
            var file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "terminal.txt");
            var lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith(";")).Select(l => l.Split(' ')).ToList();
            var account = lines[0];
            _balance = Parse(account[3]);
            var symbols = lines.Skip(1).Select(l => new Symbol
            {
                Name = l[0], Min = Parse(l[1]), Max = Parse(l[2]), Step = Parse(l[3]), Price = Parse(l[4]), Digits = int.Parse(l[5])
            }).ToDictionary(s => s.Name);

            if (!ProxyExports.Start(int.Parse(account[0]), account[1], account[2], symbols.Keys.ToArray(),
                symbols.Values.Select(s => s.Min).ToArray(), symbols.Values.Select(s => s.Max).ToArray(),
                symbols.Values.Select(s => s.Step).ToArray(), symbols.Count))
            {
                Console.WriteLine("The proxy did not start");
                return 1;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            var end = args.Length > 1 ? DateTime.Now.AddSeconds(int.Parse(args[1])) : DateTime.MaxValue;
            if (args.Length <= 1)
                new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();

            ProxyExports.UpdateTimeOffset(0);
            while (!stop.Wait(500) && DateTime.Now < end)
                Tick(symbols);

            ProxyExports.Stop();
            Console.WriteLine("Stopped, running: {0}", ProxyExports.IsRunning());
            return 0;
        }

        private static double Parse(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static int Now()
        {
            return (int)(DateTime.Now - UnixEpoch).TotalSeconds;
        }

        private static void Tick(Dictionary<string, Symbol> symbols)
        {
            var now = Now();
            ProxyExports.UpdateTimeCurrent(now);
            foreach (var symbol in symbols.Values)
            {
                symbol.Price = Math.Round(symbol.Price * (1 + (Random.NextDouble() - 0.5) / 1000), symbol.Digits);
                ProxyExports.UpdatePrice(symbol.Name, symbol.Price, symbol.Price + Math.Pow(10, -symbol.Digits) * 2, now);
            }

            var request = new MqlRequest();
            while (ProxyExports.GetNextRequest(ref request))
                Open(request, symbols, now);

            foreach (var trade in Trades.Where(t => t.Data.CloseTime == 0 && UnixEpoch.AddSeconds(now) >= t.Expiration))
                Close(trade, symbols[trade.Data.Symbol], now);

            ProxyExports.UpdateTrades(Trades.Select(t => t.Data).ToArray(), Trades.Count);
            ProxyExports.UpdateBalance(_balance);
            ProxyExports.UpdateFreeMargin(_balance);
        }

        private static void Open(MqlRequest request, Dictionary<string, Symbol> symbols, int now)
        {
            Symbol symbol;
            if (!symbols.TryGetValue(request.Symbol, out symbol))
            {
                Console.WriteLine("Request {0}: unknown symbol {1}", request.Id, request.Symbol);
                ProxyExports.RequestCallbackError(request.Id, (int)RetCodes.INVALID, "Unknown symbol " + request.Symbol);
                return;
            }

            var comment = BoRequestComment.Parse(request.Comment);
            var actions = comment.ActionType.GetActions();
            var trade = new Trade
            {
                Action = request.Type == 0 ? actions.Item1 : actions.Item2,
                Payout = comment.Payout,
                Expiration = UnixEpoch.AddSeconds(now + comment.Interval)
            };
            trade.Data = new MqlTrade
            {
                Ticket = _nextTicket++, Symbol = symbol.Name, Amount = request.Amount, OpenPrice = symbol.Price, ClosePrice = symbol.Price,
                OpenTime = now, Digits = symbol.Digits,
                Comment = new BoTradeComment { Action = trade.Action, Payout = trade.Payout, Expiration = trade.Expiration, IsAutomatic = comment.IsAutomatic }
            };
            Trades.Add(trade);
            Console.WriteLine("Request {0}: opened #{1} {2} {3} {4}", request.Id, trade.Data.Ticket, symbol.Name, trade.Action, request.Amount);
            ProxyExports.RequestCallbackSuccess(request.Id, trade.Data.Ticket);
        }

        private static void Close(Trade trade, Symbol symbol, int now)
        {
            var result = trade.Action.GetResult(trade.Data.OpenPrice, symbol.Price, symbol.Digits);
            var profit = result == BinaryResult.Win ? trade.Data.Amount * (double)trade.Payout / 100 : result == BinaryResult.Loss ? -trade.Data.Amount : 0;
            trade.Data.ClosePrice = symbol.Price;
            trade.Data.CloseTime = now;
            trade.Data.Profit = profit;
            _balance += profit;
            Console.WriteLine("Closed #{0}: {1}, profit {2}", trade.Data.Ticket, result, profit);
        }
    }
}
