/*
 * Polls the proxy service's Heartbeat once a second after Start and shuts down the WPF
 * application's dispatcher as soon as a heartbeat returns false or throws.
 */
using System;
using System.Timers;
using System.Windows;
using NLog;
using TradePlugin.Proxy.Communication;

namespace TradePlugin.Client.Communication
{
    internal class ServiceHeartbeat : IDisposable
    {
        private readonly IProxyService _service;
        /// <summary>
        /// System.Timers.Timer repeats by default, so Elapsed runs every 1000 ms on a pool thread
        /// until disposed.
        /// </summary>
        private readonly Timer _timer = new Timer(1000);
        private static readonly Logger Logger = LogManager.GetLogger("ServiceHeartbeat");

        public ServiceHeartbeat(IProxyService service)
        {
            _service = service;
            _timer.Elapsed += TimerOnElapsed;
        }

        public void Start()
        {
            _timer.Start();
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                if(!_service.Heartbeat())
                    throw new Exception("ProxyService disconnected");
            }
            catch(Exception ex)
            {
                Logger.Warn("ProxyService heartbeat failed", ex);
                Shutdown();
            }
        }

        private static void Shutdown()
        {
            try
            {
                Logger.Info("Shutting down...");
                // Any failure here, including having no running Application, is logged instead of
                // thrown back to the timer.
                Application.Current.Dispatcher.InvokeShutdown();
            }
            catch(Exception ex)
            {
                Logger.Error("Cannot shut down", ex);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
