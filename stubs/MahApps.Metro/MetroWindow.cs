// Stand-in for MahApps.Metro's MetroWindow (the package is not served here): a window that shows
// metro dialogs over its content, the content dimmed behind them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.Controls.Dialogs;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        private readonly Grid _root = new Grid();
        private readonly Grid _overlay = new Grid
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
            Visibility = Visibility.Collapsed
        };

        internal void AddDialog(BaseMetroDialog dialog)
        {
            // Unlike MahApps, which shows dialogs in its template, this stub moves the window's
            // Content into its own Grid under the overlay.
            if (!ReferenceEquals(Content, _root))
            {
                var content = Content as UIElement;
                Content = null;
                if (content != null)
                {
                    _root.Children.Add(content);
                }

                _root.Children.Add(_overlay);
                Content = _root;
            }

            _overlay.Children.Add(dialog);
            _overlay.Visibility = Visibility.Visible;
        }

        internal void RemoveDialog(BaseMetroDialog dialog)
        {
            _overlay.Children.Remove(dialog);
            if (_overlay.Children.Count == 0)
            {
                _overlay.Visibility = Visibility.Collapsed;
            }
        }
    }
}
