/*
 * A one-way WPF converter that turns a BinaryActionType into one of its pair of actions, chosen by
 * the converter parameter; ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.Converters
{
    /// <summary>
    /// Gives the first (parameter "0") or the second action of an action type.
    /// </summary>
    class ActionTypeToActionConverter : IValueConverter
    {
        public static readonly IValueConverter Instance = new ActionTypeToActionConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var actions = ((BinaryActionType)value).GetActions();
            // Only the string "0" selects Item1; any other parameter, including null or the
            // integer 0, selects Item2.
            return "0".Equals(parameter) ? actions.Item1 : actions.Item2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
