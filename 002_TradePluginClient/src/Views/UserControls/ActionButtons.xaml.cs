namespace TradePlugin.Client.Views.UserControls
{
    /// <summary>
    /// The action buttons of an IActionViewModel.
    /// </summary>
    public partial class ActionButtons
    {
        public ActionButtons()
        {
            InitializeComponent();
        }
    }
}
