using System;
using System.Timers;
using NLog;
using TradePlugin.Proxy.Communication;

namespace TradePlugin.Client.Hooking
{
    /// <summary>
    /// Polls every 10 ms whether the terminal process owns the foreground window, raising an event
    /// only when that changes.
    /// </summary>
    class ForegroundTracker : IDisposable
    {
        private readonly int _processId;
        private readonly Timer _timer = new Timer(10);

        private int _currentForegroundId;

        public event Action<bool> IsForegroundChanged = delegate { };
        public int CurrentForegroundId 
        {
            get { return _currentForegroundId; }
            private set
            {
                // The event fires only when the terminal gains or loses the foreground.
                var wasForeground = IsForeground;
                _currentForegroundId = value;

                if (IsForeground != wasForeground) IsForegroundChanged(IsForeground);
            }
        }

        public bool IsForeground
        {
            get { return _processId == _currentForegroundId; }
        }

        public ForegroundTracker(IProxyService service)
        {
            _processId = service.GetProcessId();

            _timer.Elapsed += TimerOnElapsed;
            _timer.Start();
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            CurrentForegroundId = (int)WinApi.GetForegroundWindowProcessId();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
