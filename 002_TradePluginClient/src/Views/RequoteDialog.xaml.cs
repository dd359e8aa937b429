namespace TradePlugin.Client.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using MahApps.Metro.Controls.Dialogs;

    using Microsoft.Expression.Interactivity.Core;

    using TradePlugin.Client.Properties;
    using TradePlugin.Client.ViewModels;
    using TradePlugin.Proxy.Data;
    using TradePlugin.Shared.Public;

    /// <summary>
    ///     Interaction logic for RequoteDialog.xaml
    /// </summary>
    public partial class RequoteDialog
    {
        /// <summary>
        ///     The request.
        /// </summary>
        public BoRequest Request;

        /// <summary>
        ///     Initializes a new instance of the <see cref="RequoteDialog" /> class.
        /// </summary>
        public RequoteDialog()
        {
            // Both commands are created before InitializeComponent so that bindings made while the
            // XAML loads already find them set.
            this.Cancel = new ActionCommand(this.OnCancel);
            this.TradeAgain = new ActionCommand(this.OnTrade);

            // The message text is built on Loaded, not here, because Request is assigned after
            // construction and before the dialog is shown.
            this.Loaded += this.OnLoaded;
            this.InitializeComponent();
        }

        /// <summary>
        ///     Gets the cancel.
        /// </summary>
        public ICommand Cancel { get; private set; }

        /// <summary>
        ///     Gets the trade again.
        /// </summary>
        public ICommand TradeAgain { get; private set; }

        /// <summary>
        ///     The on trade.
        /// </summary>
        private void OnTrade()
        {
            (Application.Current.MainWindow.DataContext as MainWindowViewModel)?.NewOrderViewModel.Base.DoRequest(
                BoRequest.Create(
                this.Request.Action,
                this.Request.Amount,
                this.Request.Symbol,
                this.Request.Interval,
                this.Request.Payout,
                this.Request.Slippage,
                this.Request.IsAutomatic));

            // The dialog closes even when the main window's DataContext is not a
            // MainWindowViewModel and nothing was sent.
            this.OnCancel();
        }

        /// <summary>
        ///     The on loaded.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The translated refusal text and the request details are split onto two lines; with
            // no Request only the first line has content.
            this.TextBlock.Text = string.Format(
                "{0} {1}{2}",
                Translations.TradeDisabledRequote,
                Environment.NewLine,
                this.RequestStringFormat());
        }

        /// <summary>
        ///     The on cancel.
        /// </summary>
        private void OnCancel()
        {
            DialogManager.HideMetroDialogAsync((MainWindow)Application.Current.MainWindow, this);
        }

        /// <summary>
        ///     The request.
        /// </summary>
        /// <returns>
        ///     The <see cref="string" />.
        /// </returns>
        private string RequestStringFormat()
        {
            // A null Request gives an empty details line instead of throwing while the dialog
            // loads.
            if (this.Request == null)
            {
                return "";
            }

            var request = this.Request;

            // The interval is stored in seconds and shown as a time span, so 90 goes through
            // TimeSpan.FromSeconds(90), a minute and a half.
            return string.Format(
                "{0},Amount: {1},Symbol: {2},Interval: {3},Slippage: {4},Payout: {5}.",
                request.Action,
                request.Amount,
                request.Symbol,
                TimeSpan.FromSeconds(request.Interval).ToStringExt(),
                request.Slippage,
                request.Payout);
        }
    }
}
