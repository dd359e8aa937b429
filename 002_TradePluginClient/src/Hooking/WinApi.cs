/*
 * P/Invoke declarations of the user32 functions used to find windows by owner and to read their
 * class names and texts, plus a helper that finds the process of the foreground window.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TradePlugin.Client.Hooking
{
    /// <summary>
    /// The user32 functions that the window spies call.
    /// </summary>
    static class WinApi
    {
        /// <summary>
        /// Callback for EnumChildWindows: returning true continues the enumeration, and returning
        /// false stops it.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr param);

        /// <summary>
        /// Message numbers for SendMessage: the first copies a window's text into a buffer, and the
        /// second returns its length in characters.
        /// </summary>
        public const uint WM_GETTEXT = 0x000D;
        public const uint WM_GETTEXTLENGTH = 0x000E;
        /// <summary>
        /// GetWindow command that returns a window's owner rather than its parent.
        /// </summary>
        public const uint GW_OWNER = 4;

        /// <summary>
        /// With a zero parent it enumerates the top-level windows.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// With CharSet.Auto, the StringBuilder buffer is filled with UTF-16 text on Unicode
        /// Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        /// <summary>
        /// Returns only the process id of the window now in the foreground; the thread id that
        /// GetWindowThreadProcessId returns is discarded.
        /// </summary>
        public static uint GetForegroundWindowProcessId()
        {
            uint processId;
            GetWindowThreadProcessId(GetForegroundWindow(), out processId);
            return processId;
        }
    }
}
