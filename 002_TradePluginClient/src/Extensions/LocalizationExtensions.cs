/*
 * Extension methods that turn proxy requests, return codes and trade results into user-facing text
 * from the resource tables, and trade results into colours.
 */
using System.Windows.Media;
using TradePlugin.Client.Properties;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Extensions
{
    /// <summary>
    /// Texts and colours of requests, error codes and results as the user sees them.
    /// </summary>
    public static class LocalizationExtensions
    {
        public static string ToStringLocalized(this BoRequest request)
        {
            // Example: an amount of 10, an interval of 60 and a payout of 80 give "<symbol>
            // <action>, Amount: 10, Interval: 60, Payout: 80%", with the labels taken from
            // Translations. The action's own enum name is used when no resource has that key.
            return string.Format("{0} {1}, {2}: {3}, {4}: {5}, {6}: {7}%", request.Symbol,
                Translations.ResourceManager.GetString(request.Action.ToString()) ?? request.Action.ToString(),
                Translations.Amount, request.Amount, Translations.Interval, request.Interval, Translations.Payout, request.Payout);
        }

        public static string ToStringLocalized(this RetCodes code)
        {
            // Resource keys are enum names; a code without a translation shows as its enum text,
            // or as its number if the enum does not name it.
            return TranslationsRetCodes.ResourceManager.GetString(code.ToString()) ?? code.ToString();
        }

        public static string ToStringLocalized(this BinaryResult result)
        {
            return Translations.ResourceManager.GetString(result.ToString()) ?? result.ToString();
        }

        public static Brush ToBrush(this BinaryResult result)
        {
            // Win is green and Loss is red; every other result is gray.
            switch (result)
            {
                case BinaryResult.Win:
                    return Brushes.Green;
                case BinaryResult.Loss:
                    return Brushes.Red;
                default:
                    return Brushes.Gray;
            }
        }
    }
}
