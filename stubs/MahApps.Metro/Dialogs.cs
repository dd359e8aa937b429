// Stand-in for MahApps.Metro's dialogs (the package is not served here): the dialog classes,
// settings, results and controllers that the client uses. Each dialog is shown over the content
// of its MetroWindow, and its task completes when one of its buttons is pressed.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        /// <summary>
        /// AnimateShow and AnimateHide stay false, and nothing in this stub reads them, so no
        /// dialog animates. In MahApps.Metro both default to true.
        /// </summary>
        public MetroDialogSettings()
        {
            AffirmativeButtonText = "OK";
            NegativeButtonText = "Cancel";
        }

        public bool AnimateShow { get; set; }
        public bool AnimateHide { get; set; }
        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
    }

    public abstract class BaseMetroDialog : ContentControl
    {
        protected BaseMetroDialog()
        {
            Background = Brushes.White;
            Padding = new Thickness(20);
            VerticalAlignment = VerticalAlignment.Center;
        }

        public string Title { get; set; }
    }

    public class CustomDialog : BaseMetroDialog
    {
    }

    /// <summary>
    /// A message or progress dialog built from its title, its text and its buttons.
    /// </summary>
    internal sealed class SimpleDialog : BaseMetroDialog
    {
        public readonly StackPanel Buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        public readonly StackPanel Body = new StackPanel();

        public SimpleDialog(string title, string message)
        {
            Title = title;
            Body.Children.Add(new TextBlock { Text = title, FontSize = 20 });
            Body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 10) });
            Body.Children.Add(Buttons);
            Content = Body;
        }

        public void AddButton(string text, Action onClick)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0) };
            button.Click += (s, e) => onClick();
            Buttons.Children.Add(button);
        }
    }

    /// <summary>
    /// This controller only offers IsCanceled and CloseAsync. The MahApps.Metro one also has
    /// SetProgress, SetMessage and SetIndeterminate.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly MetroWindow _window;
        private readonly BaseMetroDialog _dialog;

        internal ProgressDialogController(MetroWindow window, BaseMetroDialog dialog)
        {
            _window = window;
            _dialog = dialog;
        }

        public bool IsCanceled { get; internal set; }

        public Task CloseAsync()
        {
            return _window.Dispatcher.InvokeAsync(() => _window.RemoveDialog(_dialog)).Task;
        }
    }

    public static class DialogManager
    {
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            window.AddDialog(dialog);
            return Task.FromResult(true);
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            window.RemoveDialog(dialog);
            return Task.FromResult(true);
        }

        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            var result = new TaskCompletionSource<MessageDialogResult>();
            var dialog = new SimpleDialog(title, message);
            Action<MessageDialogResult> close = r =>
            {
                window.RemoveDialog(dialog);
                result.TrySetResult(r);
            };
            dialog.AddButton(settings.AffirmativeButtonText, () => close(MessageDialogResult.Affirmative));
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                dialog.AddButton(settings.NegativeButtonText, () => close(MessageDialogResult.Negative));
            }

            window.AddDialog(dialog);
            return result.Task;
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            var dialog = new SimpleDialog(title, message);
            var controller = new ProgressDialogController(window, dialog);
            dialog.Body.Children.Insert(2, new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(0, 0, 0, 10) });
            if (isCancelable)
            {
                dialog.AddButton(settings.NegativeButtonText, () => controller.IsCanceled = true);
            }

            window.AddDialog(dialog);
            return Task.FromResult(controller);
        }
    }

    public interface IDialogCoordinator
    {
        Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null);

        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);

        Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null);
    }

    /// <summary>
    /// Shows a dialog in the window whose data context is the given context, else in the main
    /// window.
    /// </summary>
    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            return GetWindow(context).ShowMetroDialogAsync(dialog, settings);
        }

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            return GetWindow(context).ShowMessageAsync(title, message, style, settings);
        }

        public Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return GetWindow(context).ShowProgressAsync(title, message, isCancelable, settings);
        }

        /// <summary>
        /// When no window has the context as its DataContext, this stub falls back to the main
        /// window and then to the first MetroWindow. MahApps.Metro's DialogCoordinator instead
        /// throws for a context that was not registered through DialogParticipation.
        /// </summary>
        private static MetroWindow GetWindow(object context)
        {
            var windows = Application.Current.Windows.OfType<MetroWindow>().ToList();
            return windows.FirstOrDefault(w => ReferenceEquals(w.DataContext, context))
                   ?? (Application.Current.MainWindow as MetroWindow)
                   ?? windows.First();
        }
    }
}
