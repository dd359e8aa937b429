/*
 * Declares a single operation that starts a GUI from a named executable.
 */
namespace TradePlugin.Proxy.GUI
{
    internal interface IGuiLauncher
    {
        void Start(string exeName);
    }
}
