/*
 * Helpers that show MahApps dialogs from code that may run off the UI thread; each dialog helper
 * moves its work onto the application dispatcher with Invoke. The update helper pairs a progress
 * dialog with a BackgroundWorker that runs the update service's download-and-install work, and
 * polls the dialog to pass a cancel on to the service.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Properties;

namespace TradePlugin.Client.Extensions
{
    /// <summary>
    /// Dialog helpers; each one may be called from any thread.
    /// </summary>
    public static class GuiExtensions
    {
        private static readonly Logger Logger = LogManager.GetLogger("GuiExtensions");

        /// <summary>
        /// Downloads and installs the update in the background while a progress dialog shows;
        /// cancelling the dialog cancels the download. The post-update action runs when it ends.
        /// </summary>
        public static void ShowUpdateProgress(object context, IDialogCoordinator dialogCoordinator, IUpdateService updateService, Action postUpdateAction)
        {
            // This method does not wait for the update: the async lambda's task is not awaited, so
            // Invoke returns once the lambda reaches its first await, and the rest continues on
            // the UI thread.
            Application.Current.Dispatcher.Invoke(async () =>
            {
                var controller = await dialogCoordinator.ShowProgressAsync(context, Translations.Update, Translations.PleaseWait, true);
                var worker = new BackgroundWorker();
                worker.DoWork += updateService.DownloadAndInstallUpdateBackgroundWork;
                worker.RunWorkerCompleted += async (s, e) =>
                {
                    // The dialog is closed first; then the post-update action runs, if one was
                    // given.
                    await controller.CloseAsync();
                    postUpdateAction?.Invoke();
                };
                worker.RunWorkerAsync();

                // Every 100 ms the loop checks whether the user cancelled. A cancel asks the
                // update service to stop downloading and leaves the loop, and the completion
                // handler closes the dialog when the worker ends.
                while (worker.IsBusy)
                {
                    if (controller.IsCanceled)
                    {
                        updateService.CancelDownloading();
                        break;
                    }

                    await Task.Delay(100);
                }
            });
        }

        /// <summary>
        /// Shows an affirmative-only message on the main window, which must be a MetroWindow for
        /// the cast to succeed. The task is returned without awaiting, so callers await the user's
        /// answer themselves.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(string title, string message, MetroDialogSettings settings)
        {
            return Application.Current.Dispatcher.Invoke(() =>
                ((MetroWindow)Application.Current.MainWindow).ShowMessageAsync(title, message, MessageDialogStyle.Affirmative, settings));
        }

        public static Task<MessageDialogResult> ShowDefaultMessageAsync(this IDialogCoordinator dialogCoordinator, object context, string title, string message)
        {
            // Each message is logged before it is shown, so the log also keeps what the user was
            // told.
            Logger.Info("{0}: {1}", title, message);
            return Application.Current.Dispatcher.Invoke(() => dialogCoordinator.ShowMessageAsync(context, title, message));
        }

        public static void AddValueChangedHandler(DependencyProperty property, object component, EventHandler handler)
        {
            // The descriptor is looked up by the component's runtime type, so component must not
            // be null.
            DependencyPropertyDescriptor.FromProperty(property, component.GetType()).AddValueChanged(component, handler);
        }
    }
}
