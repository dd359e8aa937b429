/*
 * Backs the update dialog: it shows the current version, the new version and the description from
 * the update service, and refreshes all three on VersionUpdated. Cancel just asks for the dialog
 * to close. Later sets UpdateRequested, so the main window runs the update when it is closed. Now
 * shows the update progress and passes the close request on as the action to run after the update.
 * The actual closing is left to whatever handles RequestClose.
 */
using System;
using Microsoft.Expression.Interactivity.Core;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Prism;

namespace TradePlugin.Client.ViewModels
{
    public class UpdateViewModel : BusyBindableBase
    {
        private readonly IUpdateService _updateService;
        private readonly IDialogCoordinator _dialogCoordinator;

        public ICommand UpdateNowCommand { get; private set; }
        public ICommand UpdateLaterCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public event EventHandler RequestClose;

        public string UpdateVersion { get { return _updateService.UpdateVersion.ToString(); } }
        public string CurrentVersion { get { return _updateService.CurrentVersion.ToString(); }}
        public string UpdateDescription { get { return _updateService.UpdateDescription; }}

        public UpdateViewModel(IUpdateService updateService, IDialogCoordinator dialogCoordinator)
        {
            _updateService = updateService;
            _dialogCoordinator = dialogCoordinator;
            UpdateNowCommand = new ActionCommand(OnUpdateNowClick);
            UpdateLaterCommand = new ActionCommand(OnUpdateLaterClick);
            CancelCommand = new ActionCommand(OnCancelClick);
            _updateService.VersionUpdated += UpdateServiceOnVersionUpdated;
        }

        private void UpdateServiceOnVersionUpdated(Version version)
        {
            OnPropertyChanged("UpdateVersion");
            OnPropertyChanged("CurrentVersion");
            OnPropertyChanged("UpdateDescription");
        }

        private void OnCancelClick()
        {
            OnRequestClose();
        }

        private void OnUpdateLaterClick()
        {
            // MainWindowViewModel reads this flag when the window is closing, and cancels the
            // close to run the update.
            _updateService.UpdateRequested = true;
            OnRequestClose();
        }

        private void OnUpdateNowClick()
        {
            // OnRequestClose is handed over as the post-update action, so when the dialog closes
            // depends on ShowUpdateProgress.
            OnRequestUpdate(OnRequestClose);
        }

        protected void OnRequestClose()
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            var handler = RequestClose;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected void OnRequestUpdate(Action postUpdateAction)
        {
            GuiExtensions.ShowUpdateProgress(this, _dialogCoordinator, _updateService, postUpdateAction);
        }
    }
}
