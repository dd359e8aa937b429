/*
 * Watches the terminal's main window for order and chart windows and raises SymbolSelected when
 * one shows a symbol the client is configured for. An order window for such a symbol is closed
 * before the event is raised, while a chart window is only reported. If the terminal process
 * cannot be found or a spy fails to start, a warning is logged and any spy not created stays null,
 * which Dispose allows for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using TradePlugin.Proxy.Communication;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.Hooking
{
    class SymbolSpy : IDisposable, ISymbolSpy
    {
        private static readonly Logger Logger = LogManager.GetLogger("SymbolSpy");

        private readonly OrderWindowSpy _orderSpy;
        private readonly ChartWindowSpy _chartSpy;
        private readonly HashSet<string> _symbols;
        
        public event Action<string> SymbolSelected = delegate { };

        public SymbolSpy(ClientInfo clientInfo, IProxyService proxyService)
        {
            try
            {
                var process = Process.GetProcessById(proxyService.GetProcessId());
                _orderSpy = new OrderWindowSpy(process.MainWindowHandle);
                _chartSpy = new ChartWindowSpy(process.MainWindowHandle);
                _orderSpy.Created += OrderSpyOnCreated;
                _chartSpy.Created += ChartSpyOnCreated;
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to start symbol spy", ex);
            }

            // Only symbols listed in the client info trigger SymbolSelected; all others are
            // ignored.
            _symbols = new HashSet<string>(clientInfo.Symbols.Select(s => s.Symbol));
        }

        private void OrderSpyOnCreated(OrderWindow window)
        {
            if (_symbols.Contains(window.Symbol))
            {
                window.Close();
                SymbolSelected(window.Symbol);
            }
        }

        private void ChartSpyOnCreated(ChartWindow window)
        {
            if (_symbols.Contains(window.Symbol))
            {
                SymbolSelected(window.Symbol);
            }
        }

        public void Dispose()
        {
            if (_orderSpy != null) _orderSpy.Dispose();
            if (_chartSpy != null) _chartSpy.Dispose();
        }
    }
}
