/*
 * Recognises an order dialog and reads its symbol from the combo box text, keeping only the part
 * before the first comma. A window counts as ready only if its class matches exactly, its first
 * two children are a Static and a ComboBox in that order, and the combo box list is not dropped
 * down. Close asks the window to close through a system-command message and prints the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TradePlugin.Client.Hooking
{
    class OrderWindow
    {
        private const string WindowClass = "#32770";
        private const uint CB_GETDROPPEDSTATE = 0x0157;
        private const uint WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;
        private static readonly string[] ChildClasses = new[]
        {
            "Static",
            "ComboBox"
        };

        public readonly IntPtr Handle;
        public readonly bool IsOrderWindowReady;
        public readonly string Symbol;

        public OrderWindow(IntPtr handle)
        {
            Handle = handle;

            var children = WinApiExt.GetChildWindows(handle);
            if (!GetIsOrderWindowReady(handle, children)) return;

            var symbol = GetSymbol(children);
            if (string.IsNullOrWhiteSpace(symbol)) return;

            IsOrderWindowReady = true;
            Symbol = symbol;
        }

        private static bool GetIsOrderWindowReady(IntPtr handle, IList<IntPtr> children)
        {
            if (WinApiExt.GetClassName(handle) != WindowClass) return false;
            // Fewer than two children would make the indexed loop and the combo box lookup go out
            // of range.
            if (children.Count < ChildClasses.Length) return false;

            for (var i = 0; i < ChildClasses.Length; i++)
            {
                if (WinApiExt.GetClassName(children[i]) != ChildClasses[i]) return false;
            }

            // CB_GETDROPPEDSTATE returns non-zero while the list is open, so a dialog whose symbol
            // list is open is not yet ready.
            var isDroppedDown = WinApi.SendMessage(children[1], CB_GETDROPPEDSTATE, IntPtr.Zero, null) != IntPtr.Zero;
            return !isDroppedDown;
        }

        private static string GetSymbol(IList<IntPtr> children)
        {
            if (children.Count < 2) return null;
            return ((WinApiExt.GetTextBoxText(children[1]) ?? string.Empty).Split(',').FirstOrDefault() ?? string.Empty).Trim();
        }

        public void Close()
        {
            var result = WinApi.SendMessage(Handle, WM_SYSCOMMAND,
                (IntPtr) SC_CLOSE, null);

            Console.WriteLine(@"CLOSE: " + result);
        }

        public bool Equals(OrderWindow other)
        {
            return other != null && other.Handle == Handle && other.Symbol == Symbol;
        }
    }
}
