using System;
using System.Globalization;
using System.Linq;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Parsed comment of a binary option order or position.
	/// </summary>
	public class BoTradeComment
	{
		/// <summary>
		/// Format used for the expiration timestamp in comments: "yy.MM.dd-HH:mm:ss"
		/// </summary>
		public const string DateTimeFormat = "yy.MM.dd-HH:mm:ss";

		/// <summary>
		/// Trade expiration timestamp.
		/// </summary>
		public DateTime Expiration { get; set; }

		/// <summary>
		/// Binary action type (Up/Down/Big/Small/Odd/Even)
		/// </summary>
		public BinaryAction Action { get; set; }

		/// <summary>
		/// Profit percentage (e.g. 80).
		/// </summary>
		public decimal Payout { get; set; }

		/// <summary>
		/// Indicates if trade was created by expert (bot). It has flag 'a'.
		/// </summary>
		public bool IsAutomatic { get; set; }

		/// <summary>
		/// Indicates which client (desktop, web, etc) created the order.
		/// </summary>
		public ClientType CreatedBy { get; set; }

		/// <summary>
		/// Converts the comment to string.
		/// </summary>
		public override string ToString()
		{
			// Trim removes the trailing space left when neither the automatic flag nor a creator
			// flag is written. "{1:0}" rounds the payout to a whole number, so 80.5 is written as
			// "80%" or "81%" and is lost on a round trip.
			return string.Format("{0} {1:0}% {2} {3}{4}", Action, Payout,
			                     Expiration.ToString(DateTimeFormat, CultureInfo.InvariantCulture), IsAutomatic ? BoCommentFlags.Automatic.ToString() : null,
			                     GetCreatorPostfix()).Trim();
		}

		private string GetCreatorPostfix()
		{
			switch (CreatedBy)
			{
				case ClientType.Webtrader: return BoCommentFlags.Webtrader.ToString();
				case ClientType.MobileWebtrader: return BoCommentFlags.MobileWebtrader.ToString();
				case ClientType.AndroidWebtrader: return BoCommentFlags.AndroidWebtrader.ToString();
				case ClientType.IosWebtrader: return BoCommentFlags.IosWebtrader.ToString();
				case ClientType.HApp: return BoCommentFlags.HApp.ToString();
				default: return null;
			}
		}

		/// <summary>
		/// Parses the comment.
		/// Throws ArgumentException if cannot parse.
		/// </summary>
		public static BoTradeComment Parse(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");

			// The split is on single spaces with no empty entries removed, so a doubled space
			// moves the expiration into the wrong field and parsing fails.
			var args = str.Split(' ');
			if (args.Length < 3)
				throw new ArgumentException("Invalid comment");

			var action = ParseEnum<BinaryAction>(args[0]);
			// The payout is parsed with the current culture and throws FormatException, not
			// ArgumentException, when the text is malformed.
			var profit = decimal.Parse(args[1].TrimEnd('%'));

			// Example: "24.03.05-14:30:00" parses to 5 March 2024 14:30:00; any other layout
			// throws FormatException.
			var dateTime = DateTime.ParseExact(args[2], DateTimeFormat, CultureInfo.InvariantCulture);
			// The Kind is forced to Unspecified so the time is not read as local or UTC.
			var result = new BoTradeComment { Action = action, Payout = profit, Expiration = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified) };

			if (args.Length > 3)
			{
				// The automatic flag and the creator letter share one word, e.g. "aw" means
				// automatic and Webtrader.
				var flags = args[3];
				result.IsAutomatic = flags.Contains(BoCommentFlags.Automatic);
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

		/// <summary>
		/// Serializes comment to string.
		/// </summary>
		public static implicit operator string(BoTradeComment comment)
		{
			// A null comment converts to a null string instead of throwing.
			return comment != null ? comment.ToString() : null;
		}

		private static TEnum ParseEnum<TEnum>(string str) where TEnum : struct
		{
			TEnum result;
			if (Enum.TryParse(str, out result))
				return result;
			throw new ArgumentException(string.Format("Invalid {0} ({1})", typeof(TEnum).Name, str));
		}
	}
}
