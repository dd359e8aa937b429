/*
 * A one-way WPF converter that creates a bitmap source from the native handle of a
 * System.Drawing.Icon, so icons can be bound into WPF images.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace TradePlugin.Client.Converters
{
    /// <summary>
    /// Shows a System.Drawing.Icon as a WPF image; no icon gives no image.
    /// </summary>
    class IconToImageSourceConverter : IValueConverter
    {
        public static readonly IValueConverter Instance = new IconToImageSourceConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = value as Icon;
            // Any value that is not an Icon, null included, gives null. Int32Rect.Empty takes the
            // whole icon, and the empty size options keep its own size.
            return icon == null ? null : Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
