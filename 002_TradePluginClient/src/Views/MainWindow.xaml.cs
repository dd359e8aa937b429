namespace TradePlugin.Client.Views
{
    using TradePlugin.Client.ViewModels;

    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow(IMainWindowViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;

            this.Loaded += (sender, e) => viewModel.WindowLoading.Execute(null);
            this.Closing += viewModel.OnWindowClosing;
        }
    }
}
