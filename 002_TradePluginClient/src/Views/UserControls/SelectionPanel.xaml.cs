namespace TradePlugin.Client.Views.UserControls
{
    /// <summary>
    /// Symbol, action type, interval, amount and deviation of a request, over an IActionViewModel.
    /// </summary>
    public partial class SelectionPanel
    {
        public SelectionPanel()
        {
            InitializeComponent();
        }
    }
}
