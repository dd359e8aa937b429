namespace TradePlugin.Client.Views.UserControls
{
    /// <summary>
    /// The amount, limited to the range that the symbol and the selected interval allow.
    /// </summary>
    public partial class AmountPanel
    {
        public AmountPanel()
        {
            InitializeComponent();
        }
    }
}
