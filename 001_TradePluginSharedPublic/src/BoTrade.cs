using System;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Stores information about binary option trade.
	/// </summary>
	public class BoTrade
	{
		/// <summary>
		/// Unique order ticket.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Instrument (symbol) name.
		/// </summary>
		public string Symbol { get; set; }

		/// <summary>
		/// Binary action type (Up vs Down, Big vs Small, Odd vs Even)
		/// </summary>
		public BinaryAction Action { get; set; }

		/// <summary>
		/// Open price.
		/// </summary>
		public decimal OpenPrice { get; set; }

		/// <summary>
		/// Close price.
		/// </summary>
		public decimal ClosePrice { get; set; }

		/// <summary>
		/// Invested amount.
		/// </summary>
		public decimal Amount { get; set; }

		/// <summary>
		/// Open time.
		/// </summary>
		public DateTimeOffset OpenTime { get; set; }

		/// <summary>
		/// Expiration time.
		/// </summary>
		public DateTimeOffset ExpirationTime { get; set; }

		/// <summary>
		/// Close time.
		/// </summary>
		public DateTimeOffset? CloseTime { get; set; }

		/// <summary>
		/// Payout when trade is expired (as percentage of amount).
		/// e.g. 0.8 == 80%
		/// </summary>
		public decimal Payout { get; set; }

		/// <summary>
		/// Gets profit/refund value if trade is expired.
		/// </summary>
		public decimal Profit { get; set; }

		/// <summary>
		/// Decimal digits in instrument quote prices.
		/// </summary>
		public int Digits { get; set; }

		/// <summary>
		/// Indicates if trade was created by robot (automatic order).
		/// </summary>
		public bool IsAutomatic { get; set; }
	}
}
