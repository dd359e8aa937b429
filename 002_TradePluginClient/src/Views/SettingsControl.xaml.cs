namespace TradePlugin.Client.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using MahApps.Metro.Controls.Dialogs;

    using Microsoft.Expression.Interactivity.Core;

    using TradePlugin.Client.Data;
    using TradePlugin.Client.ViewModels;

    /// <summary>
    ///     Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl
    {
        #region Static Fields

        /// <summary>
        ///     The one click enabled property.
        /// </summary>
        public static readonly DependencyProperty OneClickEnabledProperty = DependencyProperty.Register(
            "OneClickEnabled",
            typeof(bool),
            typeof(SettingsControl),
            new PropertyMetadata(default(bool)));

        /// <summary>
        ///     The topmost type property.
        /// </summary>
        public static readonly DependencyProperty TopmostTypeProperty = DependencyProperty.Register(
            "TopmostType",
            typeof(TopmostType),
            typeof(SettingsControl),
            new PropertyMetadata(TopmostType.Never));

        #endregion

        #region Fields

        /// <summary>
        ///     The _view model.
        /// </summary>
        private readonly ISettingsViewModel _viewModel;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsControl" /> class.
        /// </summary>
        /// <param name="vm">
        ///     The vm.
        /// </param>
        public SettingsControl(ISettingsViewModel vm)
        {
            // The view model is kept so that Loaded can read the stored settings and Save can
            // replace them.
            this._viewModel = vm;
            // Commands are set before InitializeComponent so the XAML bindings see them when they
            // are first evaluated.
            this.Save = new ActionCommand(this.OnSave);
            this.Cancel = new ActionCommand(this.OnCancel);

            // The fields are filled on Loaded, so each time the dialog is shown it starts from the
            // stored settings and drops earlier unsaved edits.
            this.Loaded += this.OnLoaded;
            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the cancel.
        /// </summary>
        public ICommand Cancel { get; private set; }

        /// <summary>
        ///     Gets or sets the one click enabled.
        /// </summary>
        public bool OneClickEnabled
        {
            get
            {
                return (bool)this.GetValue(OneClickEnabledProperty);
            }

            set
            {
                this.SetValue(OneClickEnabledProperty, value);
            }
        }

        /// <summary>
        ///     Gets the save.
        /// </summary>
        public ICommand Save { get; private set; }

        /// <summary>
        ///     Gets the topmost types.
        /// </summary>
        public TopmostType[] TopmostTypes
        {
            get
            {
                // Every member of TopmostType is offered as a choice, so a value added to the enum
                // shows up here with no change in this class.
                return Enum.GetValues(typeof(TopmostType)).Cast<TopmostType>().ToArray();
            }
        }

        /// <summary>
        ///     Gets or sets the topmost type.
        /// </summary>
        public TopmostType TopmostType
        {
            get
            {
                return (TopmostType)this.GetValue(TopmostTypeProperty);
            }

            set
            {
                this.SetValue(TopmostTypeProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     The on cancel.
        /// </summary>
        private void OnCancel()
        {
            DialogManager.HideMetroDialogAsync((MainWindow)Application.Current.MainWindow, this);
        }

        /// <summary>
        ///     The on loaded.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="routedEventArgs">
        ///     The routed event args.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Values are copied into dependency properties so edits stay local until Save; Cancel
            // then only hides the dialog and leaves Settings untouched.
            var settings = this._viewModel.Settings;
            this.OneClickEnabled = settings.OneClickEnabled;
            this.TopmostType = settings.TopmostType;
        }

        /// <summary>
        ///     The on save.
        /// </summary>
        private void OnSave()
        {
            // A new Settings object is assigned instead of changing the current one, so the setter
            // on the view model runs and can react to the change.
            var settings = new Settings { OneClickEnabled = this.OneClickEnabled, TopmostType = this.TopmostType };

            this._viewModel.Settings = settings;

            // The dialog is hidden only after Settings has been assigned.
            DialogManager.HideMetroDialogAsync((MainWindow)Application.Current.MainWindow, this);
        }

        #endregion
    }
}
