using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Encapsulates comment for BO trading requests (Open/Close).
	/// </summary>
	public class BoRequestComment
	{
		/// <summary>
		/// Type of requested action (UpDown/OddEven/BigSmall)
		/// </summary>
		public BinaryActionType ActionType { get; set; }

		/// <summary>
		/// Interval in minutes.
		/// </summary>
		public int Interval { get; set; }

		/// <summary>
		/// Current payout percentage (profit).
		/// </summary>
		public decimal Payout { get; set; }

		/// <summary>
		/// Indicates whether comment has 'a' flag meaning trade was created by robot (automatic BO trading).
		/// </summary>
		public bool IsAutomatic { get; set; }

		/// <summary>
		/// Indicates which client (desktop, web, etc) created the order.
		/// </summary>
		public ClientType CreatedBy { get; set; }

		/// <summary>
		/// Converts the comment to user-friendly string representation.
		/// </summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}{3}", ActionType, Interval, Payout, GetFlagsStr());
		}

		private string GetFlagsStr()
		{
			// Starts with the separating space, so the result is " " even with no flags, and
			// ToString always ends with that space.
			var sb = new StringBuilder(" ", 3);	// reserve capacity for the leading space and up to two flags
			if (IsAutomatic)
				sb.Append(BoCommentFlags.Automatic);
			// ExpertAdvisor writes no creator flag, which is how Parse reads a flag word with no
			// known creator letter.
			switch (CreatedBy)
			{
				case ClientType.Webtrader:
					sb.Append(BoCommentFlags.Webtrader);
					break;
				case ClientType.MobileWebtrader:
					sb.Append(BoCommentFlags.MobileWebtrader);
					break;
				case ClientType.AndroidWebtrader:
					sb.Append(BoCommentFlags.AndroidWebtrader);
					break;
				case ClientType.IosWebtrader:
					sb.Append(BoCommentFlags.IosWebtrader);
					break;
				case ClientType.HApp:
					sb.Append(BoCommentFlags.HApp);
					break;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Parses the comment.
		/// Throws ArgumentException if cannot parse.
		/// </summary>
		public static BoRequestComment Parse(string comment)
		{
			comment = comment ?? "";
			// Repeated or trailing spaces give empty words, which are dropped before the word
			// count is checked.
			var words = comment.Split(' ').Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

			if (words.Length < 3)
				throw new ArgumentException("Invalid comment");

			BinaryActionType actionType;
			// Enum.TryParse also accepts numeric text, so "1" parses as the action type with value
			// 1.
			if (!Enum.TryParse(words[0], out actionType))
				throw new ArgumentException("Cannot parse BinaryAction from comment");

			int interval;
			if (!int.TryParse(words[1], out interval))
				throw new ArgumentException("Cannot parse interval");

			decimal payout;
			// Invariant culture keeps the decimal point as '.', matching the invariant ToString.
			if (!decimal.TryParse(words[2], NumberStyles.Any, CultureInfo.InvariantCulture, out payout))
				throw new ArgumentException("Cannot parse payout value");

			var result = new BoRequestComment { ActionType = actionType, Interval = interval, Payout = payout };
			// The flag word is optional; without it IsAutomatic stays false and CreatedBy defaults
			// to ExpertAdvisor.
			if (words.Length > 3)
			{
				var flags = words[3];
				result.IsAutomatic = flags.Contains(BoCommentFlags.Automatic);
				// Only the first matching creator letter counts, in this order, so "wm" reads as
				// Webtrader.
				if (flags.Contains(BoCommentFlags.Webtrader))
					result.CreatedBy = ClientType.Webtrader;
				else if (flags.Contains(BoCommentFlags.MobileWebtrader))
					result.CreatedBy = ClientType.MobileWebtrader;
				else if (flags.Contains(BoCommentFlags.AndroidWebtrader))
					result.CreatedBy = ClientType.AndroidWebtrader;
				else if (flags.Contains(BoCommentFlags.IosWebtrader))
					result.CreatedBy = ClientType.IosWebtrader;
				else if (flags.Contains(BoCommentFlags.HApp))
					result.CreatedBy = ClientType.HApp;
				else result.CreatedBy = ClientType.ExpertAdvisor;
			}
			return result;
		}
	}
}
