namespace TradePlugin.Client.Views
{
    /// <summary>
    /// Auto trading: the request, its limits and balance, start and stop.
    /// </summary>
    public partial class AutoTradeControl
    {
        public AutoTradeControl()
        {
            InitializeComponent();
        }
    }
}
