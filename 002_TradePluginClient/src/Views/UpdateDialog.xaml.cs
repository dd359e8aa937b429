namespace TradePlugin.Client.Views
{
    using System.Windows;

    using MahApps.Metro.Controls.Dialogs;

    using TradePlugin.Client.ViewModels;

    /// <summary>
    ///     Interaction logic for UpdateDialog.xaml
    /// </summary>
    public partial class UpdateDialog
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="UpdateDialog" /> class.
        /// </summary>
        public UpdateDialog(UpdateViewModel viewModel)
        {
            // The view model asks for closing through RequestClose, so it needs no reference to
            // this dialog.
            viewModel.RequestClose += (s, e) => this.Close();

            this.InitializeComponent();

            // DataContext is set after InitializeComponent, so bindings are evaluated against the
            // view model once it is assigned.
            this.DataContext = viewModel;
        }

        /// <summary>
        ///     The close.
        /// </summary>
        private void Close()
        {
            DialogManager.HideMetroDialogAsync((MainWindow)Application.Current.MainWindow, this);
        }
    }
}
