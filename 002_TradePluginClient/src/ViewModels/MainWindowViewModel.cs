/*
 * Backs the main window: it supplies the title, icon and version text, and keeps IsTopmost in step
 * with the chosen TopmostType. The title and icon come from the first part of the account's server
 * name, and the version text comes from the update service. IsTopmost is recomputed through
 * GetTopmostValue in three cases: when TopmostType changes, when the settings model raises
 * Updated, and when the foreground tracker reports a change. Commands open the settings dialog or
 * run an update check. Closing the window is intercepted while an update is requested, so the
 * update progress is shown instead. Child view models and dialogs are filled in by Unity as
 * property dependencies.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Expression.Interactivity.Core;
using Unity;
using TradePlugin.Client.Communication;
using TradePlugin.Client.Data;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Hooking;
using TradePlugin.Client.Models;
using TradePlugin.Client.Prism;
using TradePlugin.Client.Properties;
using TradePlugin.Client.Views;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.ViewModels
{
    class MainWindowViewModel : BusyBindableBase, IMainWindowViewModel
    {
        /// <summary>
        /// Holds the part of the account's server name before the first '-'. For example,
        /// "Demo-Server2" gives "Demo". A null Server gives an empty string.
        /// </summary>
        private readonly string _serverName;

        private TopmostType _topmostType;
        private bool _isTopmost;

        private readonly ForegroundTracker _foregroundTracker;
        private readonly IUpdateService _updateService;
        private readonly IDialogCoordinator _dialogCoordinator;

        [Dependency]
        public UpdateDialog UpdateDialog { get; set; }

        [Dependency]
        public SettingsControl SettingsControl { get; set; }

        [Dependency]
        public NewOrderViewModel NewOrderViewModel { get; set; }

        [Dependency]
        public AutoTradeViewModel AutoTradeViewModel { get; set; }

        [Dependency]
        public OrdersViewModel OrdersViewModel { get; set; }

        private static readonly string VersionStatic = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        
        public string Version
        {
            // While an update is available, the update prompt text is shown in place of the
            // version number. VersionUpdated raises the change notification so bindings read this
            // again.
            get { return _updateService.UpdateAvailable ? Translations.UpdateNow : VersionStatic; }
        }

        public string UpdateNow
        {
            get { return Translations.UpdateNow; }
        }

        public string Title
        {
            get
            {
                // Looks up a display name for the server prefix in the resources. When there is no
                // entry, the raw prefix itself is shown.
                return ServerNames.ResourceManager.GetString(_serverName) ?? _serverName;
            }
        }

        public Icon Icon
        {
            get
            {
                return IconFactory.GetIcon(_serverName);
            }
        }

        public TopmostType TopmostType
        {
            get { return _topmostType; }
            set
            {
                // SetProperty returns true only on an actual change, so IsTopmost is recomputed
                // only when the mode really differs.
                if (SetProperty(ref _topmostType, value))
                {
                    IsTopmost = GetTopmostValue();
                }
            }
        }

        public bool IsTopmost
        {
            get { return _isTopmost; }
            set { SetProperty(ref _isTopmost, value); }
        }

        public MainWindowViewModel(ForegroundTracker tracker, ISettingsModel settingsModel, AccountInfo accountInfo, IUpdateService updateService, IDialogCoordinator dialogCoordinator)
        {
            _foregroundTracker = tracker;
            _updateService = updateService;
            _updateService.VersionUpdated += UpdateServiceOnVersionUpdated;

            _foregroundTracker.IsForegroundChanged += ForegroundTrackerOnIsForegroundChanged;
            settingsModel.Updated += SettingsModelOnUpdated;
            // Goes through the property setter so that IsTopmost gets its first value here. This
            // relies on _foregroundTracker already being assigned, because Terminal mode reads it.
            TopmostType = settingsModel.Settings.TopmostType;
            SettingsClick = new ActionCommand(OnSettingsClick);
            UpdateClick = new ActionCommand(OnUpdateClick);
            WindowLoading = new ActionCommand(OnWindowLoading);

            OnPropertyChanged("Version");
            _dialogCoordinator = dialogCoordinator;
            // Title and Icon read this field, so until this line runs they see null.
            _serverName = (accountInfo.Server ?? "").Split('-').First();
        }

        private void OnWindowLoading()
        {
            if (_updateService.UpdateAvailable)
            {
                // The dialog task is not awaited. Loading continues while the update dialog shows.
                _dialogCoordinator.ShowMetroDialogAsync(this, UpdateDialog);
            }
        }

        private void UpdateServiceOnVersionUpdated(Version version)
        {
            OnPropertyChanged("Version");
        }

        private void SettingsModelOnUpdated(Settings settings)
        {
            TopmostType = settings.TopmostType;
        }

        private void ForegroundTrackerOnIsForegroundChanged(bool b)
        {
            IsTopmost = GetTopmostValue();
        }

        /// <summary>
        /// Maps the mode to a flag. Never gives false and Always gives true. Terminal follows the
        /// tracker's current foreground state. Any other value falls back to false.
        /// </summary>
        private bool GetTopmostValue()
        {
            switch (TopmostType)
            {
                case TopmostType.Never:
                    return false;
                case TopmostType.Terminal:
                    return _foregroundTracker.IsForeground;
                case TopmostType.Always:
                    return true;
                default:
                    return false;
            }
        }

        public ICommand SettingsClick { get; private set; }

        private void OnSettingsClick()
        {
            _dialogCoordinator.ShowMetroDialogAsync(this, SettingsControl);
        }

        public ICommand UpdateClick { get; private set; }

        private void OnUpdateClick()
        {
            try
            {
                // A true result opens the update dialog, and false shows a "no updates" message.
                // An UpdateNotAvailableException has its message shown in the same kind of dialog.
                if (_updateService.CheckForUpdate())
                {
                    _dialogCoordinator.ShowMetroDialogAsync(this, UpdateDialog);
                }
                else
                {
                    _dialogCoordinator.ShowDefaultMessageAsync(this, Translations.Update, Translations.NoUpdatesRequired);
                }
            }
            catch (UpdateNotAvailableException exception)
            {
                _dialogCoordinator.ShowDefaultMessageAsync(this, Translations.Update, exception.Message);
            }
        }

        public ICommand WindowLoading { get; private set; }

        /// <summary>
        /// Runs when the window is closing. If the user picked "update later", UpdateRequested is
        /// set, so the close is cancelled and the update progress runs instead, with no post-update
        /// action.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (_updateService.UpdateRequested)
            {
                e.Cancel = true;
                GuiExtensions.ShowUpdateProgress(this, _dialogCoordinator, _updateService, null);
            }
        }
    }
}
