/*
 * Recognises a chart window by its class name and child windows and reads its symbol from the
 * first child's title. The constructor runs both checks; if either fails, IsChartWindowReady stays
 * false and Symbol stays null. Equals counts the same handle with a different symbol as a
 * different window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TradePlugin.Client.Hooking
{
    class ChartWindow
    {
        private const string WindowClass = "MDIClient";

        public readonly IntPtr Handle;
        public readonly bool IsChartWindowReady;
        public readonly string Symbol;

        public ChartWindow(IntPtr handle)
        {
            Handle = handle;

            var children = WinApiExt.GetChildWindows(handle);
            if (!GetIsChartWindowReady(handle, children)) return;

            var symbol = GetSymbol(children);
            if (string.IsNullOrWhiteSpace(symbol)) return;

            IsChartWindowReady = true;
            Symbol = symbol;
        }

        public static bool GetIsChartWindowReady(IntPtr handle, IList<IntPtr> children)
        {
            if (!WinApiExt.GetClassName(handle).Contains(WindowClass)) return false;
            if (children.Count == 0) return false;

            return true;
        }

        public static string GetSymbol(IList<IntPtr> children)
        {
            if (children.Count == 0) return null;
            // A title of "EURUSD,H1" yields "EURUSD"; a null title yields an empty string, which
            // the constructor rejects.
            return ((WinApiExt.GetWindowText(children[0]) ?? string.Empty).Split(',').FirstOrDefault() ?? string.Empty).Trim();
        }

        public bool Equals(ChartWindow other)
        {
            return other != null && other.Handle == Handle && other.Symbol == Symbol;
        }
    }
}
