/*
 * Starts a client executable found beside this assembly, passing the address given at construction
 * as its first argument; a failure to start is logged as a warning rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using NLog;

namespace TradePlugin.Proxy.GUI
{
    /// <summary>
    /// Starts the client executable that lies beside the proxy, with the service address as its
    /// first argument.
    /// </summary>
    internal sealed class GuiLauncher : IGuiLauncher
    {
        private static readonly Logger Logger = LogManager.GetLogger("GuiLauncher");

        private readonly string _address;

        public GuiLauncher(string address)
        {
            _address = address;
        }

        public void Start(string exeName)
        {
            // If the assembly location has no directory name, the empty string leaves the path as
            // the bare exe name.
            var path = Path.Combine(Path.GetDirectoryName(typeof(GuiLauncher).Assembly.Location) ?? "", exeName);
            Logger.Info("Starting '{0}' for '{1}'", path, _address);
            try
            {
                // The quotes keep an address that contains spaces as one argument.
                Process.Start(new ProcessStartInfo(path, "\"" + _address + "\"") { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to start " + path, ex);
            }
        }
    }
}
