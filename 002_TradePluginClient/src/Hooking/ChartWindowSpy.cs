/*
 * Polls the terminal's main window on a background task every 100 ms and raises Created when the
 * first ready chart window among its children differs from the last one reported. Each pass hands
 * a container through a GCHandle to the static enumeration callback. The callback stops at the
 * first ready chart and fills in the container only when that chart's handle or symbol changed.
 * Created runs on the worker thread, and Dispose blocks until the loop ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace TradePlugin.Client.Hooking
{
    class ChartWindowSpy : IDisposable
    {
        public event Action<ChartWindow> Created = delegate { };

        private readonly IntPtr _windowHandle;
        private readonly Task _worker;
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Starts as a window built from a zero handle so the callback always has a previous value
        /// to compare against.
        /// </summary>
        private ChartWindow _lastChartWindow = new ChartWindow(IntPtr.Zero);

        public ChartWindowSpy(IntPtr windowHandle)
        {
            _windowHandle = windowHandle;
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
            WinApiExt.GetClassName(_windowHandle);

            var chartWindowContainer = new ChartWindowContainer(_lastChartWindow);
            // The handle lets the static callback reach this pass's container; it is freed in
            // finally, after the synchronous enumeration has returned.
            var gcHandle = GCHandle.Alloc(chartWindowContainer);
            try
            {
                WinApi.EnumChildWindows(_windowHandle, EnumWindowsProc, GCHandle.ToIntPtr(gcHandle));

                if (chartWindowContainer.ChartWindow != null)
                {
                    _lastChartWindow = chartWindowContainer.ChartWindow;
                    Created(chartWindowContainer.ChartWindow);
                }
            }
            finally
            {
                gcHandle.Free();
            }
        }

        private static bool EnumWindowsProc(IntPtr hWnd, IntPtr param)
        {
            var gcHandle = GCHandle.FromIntPtr(param);

            var target = gcHandle.Target as ChartWindowContainer;
            if (target == null) return false;

            var chartWindow = new ChartWindow(hWnd);
            // Returning true moves on to the next child; every other path returns false and ends
            // the enumeration.
            if (!chartWindow.IsChartWindowReady) return true;

            if (!chartWindow.Equals(target.PreviousChartWindow))
            {
                target.IsChanged = true;
                target.ChartWindow = chartWindow;
            }

            return false;
        }

        private class ChartWindowContainer
        {
            public bool IsChanged;
            public readonly ChartWindow PreviousChartWindow;
            public ChartWindow ChartWindow;

            public ChartWindowContainer(ChartWindow prevWindow)
            {
                IsChanged = false;
                PreviousChartWindow = prevWindow;
            }
        }

        public void Dispose()
        {
            _tokenSource.Cancel();
            _worker.Wait();
        }
    }
}
