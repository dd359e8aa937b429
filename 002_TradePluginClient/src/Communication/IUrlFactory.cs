/*
 * Picks an address for a server name, adds new ones and blacklists failing ones.
 */
namespace TradePlugin.Client.Communication
{
    public interface IUrlFactory
    {
        string GetUrl(string serverName);
        void Blacklist(string serverName, string addr);
        void AddUrls(string serverName, string[] urls);
    }
}
