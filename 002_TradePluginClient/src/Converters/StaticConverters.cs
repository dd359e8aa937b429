/*
 * Holds one shared WPF BooleanToVisibilityConverter for bindings to reference statically.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace TradePlugin.Client.Converters
{
    static class StaticConverters
    {
        public static readonly IValueConverter BooleanToVisibilityConverter = new System.Windows.Controls.BooleanToVisibilityConverter();
    }
}
