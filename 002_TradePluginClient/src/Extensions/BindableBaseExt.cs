using NLog;
using TradePlugin.Client.Prism;

namespace TradePlugin.Client.Extensions
{
    /// <summary>
    /// A bindable view-model with a logger named after its class.
    /// </summary>
    public abstract class BindableBaseExt : BindableBase
    {
        protected readonly Logger Logger;

        protected BindableBaseExt()
        {
            Logger = LogManager.GetLogger(GetType().Name);
        }
    }
}
