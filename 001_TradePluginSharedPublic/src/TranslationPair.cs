/*
 * Holds an original string and its translation as a settable pair.
 */
namespace TradePlugin.Shared.Public
{
    public class TranslationPair
    {
        public string Origin
        {
            get; set;
        }

        public string Translation
        {
            get; set;
        }
    }
}
