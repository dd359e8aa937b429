namespace TradePlugin.Client.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    ///     Interaction logic for NewOrderControl.xaml
    /// </summary>
    public partial class NewOrderControl
    {
        #region Static Fields

        /// <summary>
        ///     The show action panel property.
        /// </summary>
        public static readonly DependencyProperty ShowActionPanelProperty =
            DependencyProperty.Register(
                "ShowActionPanel",
                typeof(bool),
                typeof(NewOrderControl),
                new PropertyMetadata(default(bool)));

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NewOrderControl" /> class.
        /// </summary>
        public NewOrderControl()
        {
            // The nested amount control only exists after InitializeComponent, so the focus
            // handlers below must be hooked up after it.
            this.InitializeComponent();
            // The action panel is visible by default; the registered default of false would
            // otherwise hide it before the amount field is touched.
            this.ShowActionPanel = true;

            // While the amount field has keyboard focus the action buttons are hidden, so an order
            // cannot be sent with an amount still being typed.
            this.SelectionPanel.AmountControl.Panel.AmountUpDown.GotKeyboardFocus += this.AmountUpDownOnGotKeyboardFocus;
            this.SelectionPanel.AmountControl.Panel.AmountUpDown.LostKeyboardFocus +=
                this.AmountUpDownOnLostKeyboardFocus;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets a value indicating whether the action panel is shown.
        /// </summary>
        public bool ShowActionPanel
        {
            get
            {
                return (bool)this.GetValue(ShowActionPanelProperty);
            }

            set
            {
                this.SetValue(ShowActionPanelProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     The amount up down on lost keyboard focus.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="keyboardFocusChangedEventArgs">
        ///     The keyboard focus changed event args.
        /// </param>
        private void AmountUpDownOnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            // Leaving the amount field shows the action buttons again.
            this.ShowActionPanel = true;
        }

        /// <summary>
        ///     The amount up down on got keyboard focus.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="keyboardFocusChangedEventArgs">
        ///     The keyboard focus changed event args.
        /// </param>
        private void AmountUpDownOnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs keyboardFocusChangedEventArgs)
        {
            this.ShowActionPanel = false;
        }

        #endregion
    }
}
