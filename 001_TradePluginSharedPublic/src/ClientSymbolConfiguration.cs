namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Static trader-side configuration for instrument.
	/// </summary>
	public class ClientSymbolConfiguration
	{
		/// <summary>
		/// Instrument (symbol) name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Instrument security.
		/// </summary>
		public string Security { get; set; }

		/// <summary>
		/// Minimal trade amount.
		/// </summary>
		public decimal AmountMin { get; set; }

		/// <summary>
		/// Maximal trade amount.
		/// </summary>
		public decimal AmountMax { get; set; }

		/// <summary>
		/// Step of amount.
		/// This is the granularity of amount value, while changing it by mouse or up/down arrows.
		/// </summary>
		public decimal AmountStep { get; set; }

		/// <summary>
		/// The number of digits after the decimal point.
		/// </summary>
		public int Digits { get; set; }

		/// <summary>
		/// Indicates list of trading action types.
		/// </summary>
		public BinaryActionType[] ActionTypes { get; set; }

		/// <summary>
		/// Constructs config with default prop values.
		/// </summary>
		public ClientSymbolConfiguration()
		{
			// Defaults allow any two-decimal amount from 0.01 up to 21474836.47.
			AmountMin = 0.01m;
			AmountMax = 21474836.47m;
			AmountStep = 0.01m;
		}

		/// <summary>
		/// Returns a user-friendly string that represents the config.
		/// </summary>
		public override string ToString()
		{
			// string.Join throws ArgumentNullException when ActionTypes has not been set.
			return string.Format("{0} ({1})", Name, string.Join(", ", ActionTypes));
		}
	}
}
