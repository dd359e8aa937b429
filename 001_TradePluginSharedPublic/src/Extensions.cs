using System;
using System.Collections.Generic;
using System.Linq;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Contains shared extension methods.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Converts action value to action type.
		/// </summary>
		public static BinaryActionType ToActionType(this BinaryAction action)
		{
			switch (action)
			{
				case BinaryAction.Up:
				case BinaryAction.Down:
					return BinaryActionType.UpDown;
				case BinaryAction.Odd:
				case BinaryAction.Even:
					return BinaryActionType.OddEven;
				case BinaryAction.Big:
				case BinaryAction.Small:
					return BinaryActionType.BigSmall;
				default:
					throw new ArgumentOutOfRangeException("action");
			}
		}

		/// <summary>
		/// Gets two action values that are allowed for the type.
		/// </summary>
		public static Tuple<BinaryAction, BinaryAction> GetActions(this BinaryActionType type)
		{
			switch (type)
			{
				case BinaryActionType.UpDown:
					return Tuple.Create(BinaryAction.Up, BinaryAction.Down);
				case BinaryActionType.OddEven:
					return Tuple.Create(BinaryAction.Odd, BinaryAction.Even);
				case BinaryActionType.BigSmall:
					return Tuple.Create(BinaryAction.Big, BinaryAction.Small);
				default:
					throw new ArgumentOutOfRangeException("type");
			}
		}

		/// <summary>
		/// Gets result type (Win, Draw or Loss) for trade
		/// by comparing open and close prices.
		/// </summary>
		public static BinaryResult GetResultUpDown(this BinaryAction action, double open, double close)
		{
			// draw, no wins, no losses
			if (Math.Abs(open - close) < 0.0000001)
				return BinaryResult.Draw;

			switch (action)
			{
				case BinaryAction.Up:
					return (close > open) ? BinaryResult.Win : BinaryResult.Loss;
				case BinaryAction.Down:
					return (close < open) ? BinaryResult.Win : BinaryResult.Loss;
				default:
					throw new ArgumentOutOfRangeException("action");
			}
		}

		/// <summary>
		/// Gets result type (Win or Loss) for trade
		/// by checking if the last visible decimal digit in close price is odd or even.
		/// </summary>
		public static BinaryResult GetResultOddEven(this BinaryAction action, double close, int digits)
		{
			// Example: close 1.23457 with digits 5 gives 123457, which is odd; with digits 4 it
			// rounds to 1.2346, giving 12346, which is even.
			var rounded = Math.Round((decimal)close, digits);
			var wholeNumber = (decimal)Math.Pow(10, digits);

			// get last visible digit and check if it is even
			bool isEven = decimal.ToInt64(Math.Round(rounded * wholeNumber)) % 2 == 0;

			switch (action)
			{
				case BinaryAction.Odd:
					return isEven ? BinaryResult.Loss : BinaryResult.Win;
				case BinaryAction.Even:
					return isEven ? BinaryResult.Win : BinaryResult.Loss;
				default:
					throw new ArgumentOutOfRangeException("action");
			}
		}

		/// <summary>
		/// Gets result type (Win or Loss) for trade
		/// by checking if the last visible decimal digit in close price is less than 5 or not.
		/// </summary>
		public static BinaryResult GetResultBigSmall(this BinaryAction action, double close, int digits)
		{
			var rounded = Math.Round((decimal)close, digits);
			var wholeNumber = (decimal)Math.Pow(10, digits);

			// get the last visible digit and check if it is less than 5
			bool isSmall = decimal.ToInt64(Math.Round(rounded * wholeNumber)) % 10 < 5;

			switch (action)
			{
				case BinaryAction.Big:
					return isSmall ? BinaryResult.Loss : BinaryResult.Win;
				case BinaryAction.Small:
					return isSmall ? BinaryResult.Win : BinaryResult.Loss;
				default:
					throw new ArgumentOutOfRangeException("action");
			}
		}

		/// <summary>
		/// Gets result type (Win, Draw or Loss) for trade expiration.
		/// The approaches for UpDown and OddEven are quite different.
		/// So you need to specify the number of digits used to parse the close price.
		/// </summary>
		public static BinaryResult GetResult(this BinaryAction action, double open, double close, int digits)
		{
			// Odd/Even and Big/Small outcomes ignore the open price and can never be a draw.
			switch (action)
			{
				case BinaryAction.Up:
				case BinaryAction.Down:
					return GetResultUpDown(action, open, close);
				case BinaryAction.Odd:
				case BinaryAction.Even:
					return GetResultOddEven(action, close, digits);
				case BinaryAction.Big:
				case BinaryAction.Small:
					return GetResultBigSmall(action, close, digits);
				default:
					throw new ArgumentOutOfRangeException("action");
			}
		}

		/// <summary>
		/// Indicates whether trade is draw or not.
		/// </summary>
		public static bool IsDraw(double open, double close)
		{
			return Math.Abs(open - close) < 0.000001;
		}

		/// <summary>
		/// Extends the ToString method of TimeSpan.
		/// Removes leading zeroes. Also formats only non-zero parts.
		/// </summary>
		public static string ToStringExt(this TimeSpan timespan)
		{
			var result = new List<string>();
			if (timespan.Days > 0)
				result.Add(timespan.Days + "d");
			if (timespan.Hours > 0)
				result.Add(timespan.Hours + "h");
			if (timespan.Minutes > 0)
				result.Add(timespan.Minutes + "m");
			// A zero or sub-second span still yields "0s", so the result is never empty. Negative
			// spans also give "0s", because every part is negative.
			if (!result.Any() || timespan.Seconds > 0)
				result.Add(timespan.Seconds + "s");
			return string.Join(" ", result);
		}
	}
}
