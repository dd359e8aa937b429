/*
 * Shows a trade's progress through its interval as a Value from 0 to 100. Once loaded, Value is
 * animated up to 100 over the model's remaining time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;
using TradePlugin.Client.ViewModels;

namespace TradePlugin.Client.Views.UserControls
{
	public partial class ProgressBlock
	{
		private static readonly Logger Logger = LogManager.GetLogger("GUI." + typeof(ProgressBlock).Name);
		public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(TradeViewModel), typeof(ProgressBlock), new PropertyMetadata(null));

		public TradeViewModel Model
		{
			get { return (TradeViewModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ProgressBlock), new PropertyMetadata(0.0));

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public ProgressBlock()
		{
			// OnLoaded reads Model, so it must already be bound when Loaded fires.
			Loaded += OnLoaded;

			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// For example, 15 s elapsed of a 60 s interval gives 25, and the animation then runs
			// from 25 to 100 over the remaining 45 s.
			Value = Model.Elapsed.TotalSeconds / Model.Interval.TotalSeconds * 100;

			// If the time is already past, no animation runs and Value stays as computed, possibly
			// above 100, for example 70 of 60 s gives about 116.7.
			if (Model.Remaining.Ticks < 0)
			{
				return;
			}

			var animation = new DoubleAnimation
			{
				From = Value,
				To = 100,
				Duration = Model.Remaining
			};

			BeginAnimation(ValueProperty, animation);
		}
	}
}
