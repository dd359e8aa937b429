/*
 * Starts the client from the proxy address passed as the first command-line argument. It opens the
 * proxy service, keeps it alive with a heartbeat, and wires the proxy's shutdown callback to close
 * the application. It then reads the client info from the proxy and picks a REST or SignalR
 * configuration client by the account's server. Those instances, the singleton models and the
 * singleton view models all go into a Unity container, which resolves the main window's view
 * model. OnExit disposes that container and logs rather than throws if disposal fails.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Data;
using TradePlugin.Client.Hooking;
using TradePlugin.Client.Models;
using TradePlugin.Client.ViewModels;
using TradePlugin.Client.Views;
using TradePlugin.Proxy.Communication;
using Unity;

namespace TradePlugin.Client
{
    /// <summary>
    /// The client's start: connects to the proxy whose address is the first argument, starts the
    /// configuration client and shows the main window.
    /// </summary>
    public partial class App
    {
        private static readonly Logger Logger = LogManager.GetLogger("App");

        /// <summary>
        /// Set only at the end of startup; OnExit checks for null because the application can exit
        /// before the container is built.
        /// </summary>
        private IUnityContainer _container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // First() throws when no argument is given, so the client cannot start without a proxy
            // address.
            var address = e.Args.First();
            Logger.Info("Starting, proxy at '{0}'", address);

            var proxyClient = new ProxyClient();
            var service = new ProxyServiceFactory(proxyClient).CreateService(address);
            var heartbeat = new ServiceHeartbeat(service);
            heartbeat.Start();
            // Shutdown is marshalled through the dispatcher so it runs on the UI thread, whatever
            // thread raises the event.
            proxyClient.ShutdownTriggered += () => Dispatcher.BeginInvoke((Action)Shutdown);

            // A synchronous call to the proxy; the account it returns decides which configuration
            // client is used below.
            var clientInfo = service.GetClientInfo();
            var urlFactory = new UrlFactory();
            // The cast makes the whole expression IConfigurationClient, so the container registers
            // it under that interface whichever class is chosen.
            var configurationClient = ConfigReader.IsHttpConnection(clientInfo.AccountInfo.Server)
                ? (IConfigurationClient)new RestClient(clientInfo.AccountInfo, urlFactory)
                : new SignalrClient(clientInfo.AccountInfo, urlFactory);
            configurationClient.Start();

            // Instances made above are registered as they are, so everything resolved later shares
            // the same proxy service, heartbeat and configuration client. Each resolve of
            // IActionViewModel gets a new ActionViewModel.
            _container = new UnityContainer()
                .RegisterInstance(service)
                .RegisterInstance<IProxyClientExt>(proxyClient)
                .RegisterInstance(heartbeat)
                .RegisterInstance(clientInfo.AccountInfo)
                .RegisterInstance(clientInfo)
                .RegisterInstance(configurationClient)
                .RegisterInstance<IUrlFactory>(urlFactory)
                .RegisterInstance(DialogCoordinator.Instance)
                .RegisterSingleton<ISettingsModel, SettingsModel>()
                .RegisterSingleton<IUpdateService, UpdateService>()
                .RegisterSingleton<IConfigurationStorage, ConfigurationStorage>()
                .RegisterSingleton<ForegroundTracker>()
                .RegisterSingleton<ISymbolSpy, SymbolSpy>()
                .RegisterSingleton<OrdersModel>()
                .RegisterSingleton<NewOrderModel>()
                .RegisterSingleton<AutoTradeModel>()
                .RegisterSingleton<IProgressViewModel, ProgressViewModel>()
                .RegisterSingleton<ISettingsViewModel, SettingsViewModel>()
                .RegisterSingleton<MainWindowViewModel>()
                .RegisterType<IActionViewModel, ActionViewModel>();

            // Resolving the view model builds its singleton dependencies on demand, so the
            // container must be complete before this line.
            MainWindow = new MainWindow(_container.Resolve<MainWindowViewModel>());
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // A failure while disposing is only logged, so base.OnExit still runs.
            try
            {
                if (_container != null)
                {
                    _container.Dispose();
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to dispose", ex);
            }

            base.OnExit(e);
        }
    }
}
