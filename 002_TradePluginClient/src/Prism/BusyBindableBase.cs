/*
 * Adds a bindable IsBusy flag, stored and announced through the base SetProperty.
 */
namespace TradePlugin.Client.Prism
{
    public class BusyBindableBase : BindableBase
    {
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }
    }
}
