namespace TradePlugin.Client.Views.UserControls
{
    /// <summary>
    /// The amount row of the selection panel.
    /// </summary>
    public partial class AmountControl
    {
        public AmountControl()
        {
            InitializeComponent();
        }
    }
}
