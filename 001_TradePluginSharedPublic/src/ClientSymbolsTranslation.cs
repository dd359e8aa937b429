/*
 * Pairs a language with a set of origin-to-translation pairs for symbols.
 */
namespace TradePlugin.Shared.Public
{
    public class ClientSymbolsTranslation
    {
        public string Language
        {
            get; set;
        }

        public TranslationPair[] Symbol
        {
            get; set;
        }
    }
}
