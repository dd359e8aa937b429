/*
 * Runs the confirm, progress and result dialogs for trade requests. Confirm asks the user unless
 * one-click trading is on. ShowProgress opens a progress dialog, again only when one-click is off.
 * Callback closes that dialog and shows the result or the error. Two fields, keyed by request
 * Guid, are shared across threads: _dialogOpening holds a task that completes once the controller
 * is stored, and _dialogController holds the open controller. A long-running background loop
 * watches for the user cancelling. Both it and Callback clear _dialogController with
 * CompareExchange, so only one of them closes the dialog. Dispose stops the loop.
 */
using NLog;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Unity;
using Microsoft.Practices.Unity.Utility;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Models;
using TradePlugin.Client.Properties;
using TradePlugin.Client.Views;
using TradePlugin.Proxy.Data;
using Application = System.Windows.Application;

namespace TradePlugin.Client.ViewModels
{
    internal class ProgressViewModel : IProgressViewModel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("ProgressViewModel");
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Used both for the confirmation prompt and for the result messages, with animations
        /// turned off.
        /// </summary>
        private static readonly MetroDialogSettings ConfirmDialogSettings = new MetroDialogSettings
        {
            AnimateHide = false,
            AnimateShow = false,
            AffirmativeButtonText = Translations.Ok,
            NegativeButtonText = Translations.Cancel
        };

        private static readonly MetroDialogSettings ProgressDialogSettings = new MetroDialogSettings
        {
            AnimateHide = false,
            AnimateShow = false,
            NegativeButtonText = Translations.Ok
        };

        private readonly ISettingsModel _settingsModel;
        private readonly IConfigurationClient _configurationClient;
        private readonly IDialogCoordinator _dialogCoordinator;
        private readonly IUnityContainer _container;
        private readonly Task _isCancelledChecker;
        /// <summary>
        /// Pairs a request Guid with its open progress controller. It is null while no progress
        /// dialog is stored.
        /// </summary>
        private Pair<Guid, ProgressDialogController> _dialogController;
        /// <summary>
        /// Pairs a request Guid with a task that completes after _dialogController has been set for
        /// that request.
        /// </summary>
        private Pair<Guid, Task> _dialogOpening;
        private MetroWindow _mainWindow;

        private MetroWindow MainWindow
        {
            // Casts and caches the application's main window on first use. The cast throws if that
            // window is not a MetroWindow.
            get { return _mainWindow ?? (_mainWindow = (MetroWindow) Application.Current.MainWindow); }
        }

        public ProgressViewModel(ISettingsModel settingsModel, IConfigurationClient configurationClient, IDialogCoordinator dialogCoordinator, IUnityContainer container)
        {
            _settingsModel = settingsModel;
            _configurationClient = configurationClient;
            _dialogCoordinator = dialogCoordinator;
            _container = container;

            // Started here and kept running until Dispose cancels it.
            _isCancelledChecker = Task.Factory.StartNew(CheckCancelled, TaskCreationOptions.LongRunning);
        }

        public void Callback(BoRequest request, BoRequestCallback callback)
        {
            // A callback that comes while its progress dialog is still opening is handled once
            // the dialog is stored.
            var opening = _dialogOpening;
            if (opening != null && opening.First == callback.Guid && !opening.Second.IsCompleted)
            {
                // The continuation calls Callback again after the task completes, so the second
                // pass goes past this check.
                opening.Second.ContinueWith(t => Callback(request, callback));
                return;
            }

            // If request is null, requestString is null and the message text begins with just "
            // (#ticket)".
            var requestString = request == null ? null : request.ToStringLocalized();
            var pair = _dialogController;
            // Cleared before closing, in one step, so the cancel watcher cannot close the same
            // controller again.
            if (pair != null && pair.First == callback.Guid && Interlocked.CompareExchange(ref _dialogController, null, pair) == pair)
            {
                // Blocks until the progress dialog has closed, so the result message does not open
                // over it.
                pair.Second.CloseAsync().Wait();
                // A success message appears only when a progress dialog for this Guid was stored.
                // In one-click mode none is stored, so success passes silently.
                if (!callback.IsError)
                {
                    GuiExtensions.ShowMessageAsync(Translations.TradeOpened, requestString + " (#" + callback.Ticket + ")", ConfirmDialogSettings);
                }
            }
            // Errors are reported whether or not a progress dialog matched.
            if (callback.IsError)
            {
                var sb = new StringBuilder();
                sb.AppendLine(requestString);
                sb.AppendLine(callback.Error.ToStringLocalized());
                // TRADE_DISABLED gets a fixed description line. PRICE gets no extra line. Every
                // other code adds the ErrorDescription from the callback.
                if (callback.Error == RetCodes.TRADE_DISABLED)
                {
                    sb.AppendLine(TranslationsRetCodes.TradeNotAllowedDescription);
                }
                else if(callback.Error != RetCodes.PRICE)
                {
                    sb.AppendLine(callback.ErrorDescription);
                }

                // A requote opens the requote dialog for the same request, and the text built
                // above is not shown.
                if (callback.Error == RetCodes.REQUOTE)
                {
                    GenerateRequoteDialog(request);
                }
                else 
                {
                    GuiExtensions.ShowMessageAsync(Translations.UnableOpen, sb.ToString(), ConfirmDialogSettings);
                }

                // INVALID starts the configuration client in addition to showing the error
                // message.
                if (callback.Error == RetCodes.INVALID)
                {
                    _configurationClient.Start();
                }
            }
        }

        private void GenerateRequoteDialog(BoRequest request)
        {
            // Runs on the UI thread at ContextIdle priority. Invoke blocks the caller until the
            // dialog has been resolved and requested. MainWindowViewModel from the container
            // serves as the dialog context.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                var dialog = _container.Resolve<RequoteDialog>();
                dialog.Request = request;
                _dialogCoordinator.ShowMetroDialogAsync(_container.Resolve<MainWindowViewModel>(), dialog, null);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        public Task<bool> Confirm(BoRequest request)
        {
            // With one-click on, no prompt appears and an already-true task is returned.
            bool isConfirmRequired = !_settingsModel.Settings.OneClickEnabled;
            if (isConfirmRequired)
            {
                // Only Affirmative counts as confirmed. Any other dialog result gives false.
                return MainWindow.ShowMessageAsync(Translations.ConfirmTrade, request.ToStringLocalized(), MessageDialogStyle.AffirmativeAndNegative, ConfirmDialogSettings).ContinueWith(t => t.Result == MessageDialogResult.Affirmative);
            }

            return Task.Factory.StartNew(() => { return true; });
        }

        public void ShowProgress(BoRequest request)
        {
            if (_settingsModel.Settings.OneClickEnabled)
            {
                return;
            }

            // _dialogOpening is set synchronously, before the dialog is dispatched. That way a
            // Callback that arrives while the dialog is still appearing waits for it instead of
            // missing the controller.
            var opened = new TaskCompletionSource<bool>();
            _dialogOpening = Pair.Make(request.Guid, (Task) opened.Task);
            MainWindow.Dispatcher.BeginInvoke((Action) (() =>
            {
                // The chained continuations store the controller first and only then complete
                // opened, so a waiting Callback always finds _dialogController set.
                MainWindow
                    .ShowProgressAsync(Translations.InProgress, request.ToStringLocalized(), true, ProgressDialogSettings)
                    .ContinueWith(t => _dialogController = Pair.Make(request.Guid, t.Result))
                    .ContinueWith(t => opened.SetResult(true));
            }));
        }

        private void CheckCancelled()
        {
            var cancellationToken = _cancellationTokenSource.Token;
            try
            {
                while (true)
                {
                    // Polls about once a millisecond. The cancellation check runs on every pass.
                    Thread.Sleep(1);
                    cancellationToken.ThrowIfCancellationRequested();

                    var pair = _dialogController;
                    if (pair == null)
                    {
                        continue;
                    }

                    var controller = pair.Second;
                    // Cleared first, in one step, so a callback for this request does not close
                    // the dialog twice.
                    if (controller.IsCanceled && Interlocked.CompareExchange(ref _dialogController, null, pair) == pair)
                    {
                        // CloseAsync is sent to the UI thread because this loop runs on a
                        // background thread.
                        Action a = () => controller.CloseAsync();
                        MainWindow.Dispatcher.BeginInvoke(a);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Any other exception is logged and ends the loop, so cancel clicks are no longer
                // watched after that.
                Logger.Warn("Exception occured", e);
            }
        }

        public void Dispose()
        {
            try
            {
                // Cancels the loop and waits for it to exit, which takes about one poll interval.
                _cancellationTokenSource.Cancel();
                _isCancelledChecker.Wait();
            }
            catch (Exception e)
            {
                Logger.Warn("Exception occured", e);
            }
        }
    }
}
