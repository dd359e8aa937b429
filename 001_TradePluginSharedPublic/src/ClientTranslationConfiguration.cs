/*
 * Collects the per-language symbol translation sets into one configuration object.
 */
namespace TradePlugin.Shared.Public
{
    public class ClientTranslationConfiguration
    {
        public ClientSymbolsTranslation[] SymbolTranslations
        {
            get; set;
        }
    }
}
