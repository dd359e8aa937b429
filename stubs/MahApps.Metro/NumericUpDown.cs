// Stand-in for MahApps.Metro's NumericUpDown (the package is not served here): a text box for a
// number that the up and down keys and the mouse wheel change by Interval within Minimum and
// Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A TextBox in this stub, with no up and down buttons; MahApps' NumericUpDown is a templated
    /// Control with its own buttons and text box.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericUpDown)d).ShowValue()));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double), typeof(NumericUpDown), new PropertyMetadata(1.0));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Interval
        {
            get { return (double)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Change(e.Key == Key.Up ? Interval : -Interval);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                ReadText();
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Change(e.Delta > 0 ? Interval : -Interval);
            e.Handled = true;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            ReadText();
            base.OnLostKeyboardFocus(e);
        }

        private void ReadText()
        {
            double value;
            if (double.TryParse(Text, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
            {
                Value = Math.Max(Minimum, Math.Min(Maximum, value));
            }

            ShowValue();
        }

        private void Change(double delta)
        {
            Value = Math.Max(Minimum, Math.Min(Maximum, (Value ?? Minimum) + delta));
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }
    }
}
