/*
 * Colours a tab by its position. The first two tabs of the owning items control get fixed brushes,
 * and every other tab, or any value that is not a TabItem, gets black.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TradePlugin.Client.Converters
{
    class TabIndexToColorConverter : IValueConverter
    {
        public static readonly IValueConverter Instance = new TabIndexToColorConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tabItem = value as TabItem;

            // An index of -1 stands for a value that is not a TabItem and falls through to the
            // default black.
            var index = tabItem != null
                ? ItemsControl.ItemsControlFromItemContainer(tabItem).ItemContainerGenerator.IndexFromContainer(tabItem)
                : -1;

            // GetColor returns object because ConvertFromString does, so the result is cast back
            // to Color.
            return new SolidColorBrush((Color)GetColor(index));
        }

        private static object GetColor(int index)
        {
            switch (index)
            {
                case 0:
                    return ColorConverter.ConvertFromString("#41B1E1");
                case 1:
                    return ColorConverter.ConvertFromString("#F3B53B");
                default:
                    return Colors.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
