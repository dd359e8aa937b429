/*
 * Managed wrappers over WinApi that collect child window handles and read class names and window
 * texts into strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TradePlugin.Client.Hooking
{
    /// <summary>
    /// WinApi calls wrapped to return managed values.
    /// </summary>
    static class WinApiExt
    {
        public static IList<IntPtr> GetChildWindows(IntPtr handle)
        {
            var children = new List<IntPtr>();
            // EnumChildWindows also visits nested descendants, not only direct children; the list
            // keeps them in enumeration order.
            WinApi.EnumChildWindows(handle, (hWnd, param) =>
            {
                children.Add(hWnd);
                return true;
            }, IntPtr.Zero);
            return children;
        }

        public static string GetClassName(IntPtr handle)
        {
            // 256 characters is the length limit of a window class name, so the buffer holds any
            // name.
            var sb = new StringBuilder(256);
            WinApi.GetClassName(handle, sb, sb.Capacity);
            return sb.ToString();
        }

        public static string GetWindowText(IntPtr handle)
        {
            // One extra character for the terminating null; for empty text the buffer size is 1
            // and the result is empty.
            var sb = new StringBuilder(WinApi.GetWindowTextLength(handle) + 1);
            WinApi.GetWindowText(handle, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// The text of a control of another window, which GetWindowText does not read.
        /// </summary>
        public static string GetTextBoxText(IntPtr handle)
        {
            // WM_GETTEXTLENGTH gives the length without the terminating null, while WM_GETTEXT
            // takes a buffer size that includes it, so length + 1 lets the whole text fit.
            var length = WinApi.SendMessage(handle, WinApi.WM_GETTEXTLENGTH, IntPtr.Zero, null).ToInt32();
            var sb = new StringBuilder(length + 1);
            WinApi.SendMessage(handle, WinApi.WM_GETTEXT, (IntPtr)sb.Capacity, sb);
            return sb.ToString();
        }
    }
}
