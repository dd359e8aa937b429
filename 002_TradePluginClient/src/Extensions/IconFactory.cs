using System.Drawing;
using TradePlugin.Client.Properties;

namespace TradePlugin.Client.Extensions
{
    /// <summary>
    /// The icon of a server by its short name; null for a server without one.
    /// </summary>
    public static class IconFactory
    {
        public static Icon GetIcon(string server)
        {
            return string.IsNullOrEmpty(server) ? null : Icons.ResourceManager.GetObject(server) as Icon;
        }
    }
}
