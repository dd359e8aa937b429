/*
 * Watches for order windows opened by the terminal. A long-running task checks, every 100 ms, the
 * top-level windows owned by the given handle, and raises Created for the first one that
 * OrderWindow reports ready. Created is raised on that worker thread, not on the UI thread.
 * Dispose stops the loop and waits for the task to end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TradePlugin.Client.Hooking
{
    /// <summary>
    /// Polls the windows owned by the terminal's window every 100 ms and raises Created when a
    /// ready order window differs from the last one reported.
    /// </summary>
    class OrderWindowSpy : IDisposable
    {
        public event Action<OrderWindow> Created = delegate { };

        private readonly IntPtr _windowHandle;
        private readonly Task _worker;
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        private OrderWindow _lastOrderWindow;

        public OrderWindowSpy(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
            // LongRunning gives the polling loop its own thread, since it blocks in Thread.Sleep
            // between checks.
            _worker = Task.Factory.StartNew(Worker, TaskCreationOptions.LongRunning);
        }

        private void Worker()
        {
            var token = _tokenSource.Token;

            while (!token.IsCancellationRequested)
            {
                Check();
                Thread.Sleep(TimeSpan.FromMilliseconds(100));
            }
        }

        private void Check()
        {
            OrderWindow found = null;
            WinApi.EnumChildWindows(IntPtr.Zero, (hWnd, param) =>
            {
                // Windows owned by anything other than the terminal's window are skipped;
                // returning true keeps the enumeration going.
                if (WinApi.GetWindow(hWnd, WinApi.GW_OWNER) != _windowHandle) return true;

                var orderWindow = new OrderWindow(hWnd);
                if (!orderWindow.IsOrderWindowReady) return true;

                found = orderWindow;
                // Returning false stops the enumeration at the first ready window found.
                return false;
            }, IntPtr.Zero);

            // Because the comparison uses OrderWindow.Equals, a window found again on each pass is
            // reported only once, until a different one appears.
            if (found != null && !found.Equals(_lastOrderWindow))
            {
                _lastOrderWindow = found;
                Created(found);
            }
        }

        public void Dispose()
        {
            _tokenSource.Cancel();
            // The wait can last up to one sleep plus one check, until the loop sees the
            // cancellation.
            _worker.Wait();
        }
    }
}
