namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Gets current payout percentage depending on outcome of the trade.
	/// </summary>
	public struct PayoutInfo
	{
		/// <summary>
		/// Current payout percentage in case of profit.
		/// e.g. 0.8 == 80%
		/// </summary>
		public decimal WinPayout { get; set; }

		/// <summary>
		/// Current payout percentage in case of draw.
		/// </summary>
		public decimal DrawRefund { get; set; }

		/// <summary>
		/// Current payout percentage in case of loss.
		/// </summary>
		public decimal LossRefund { get; set; }

		/// <summary>
		/// The values print unscaled, so a fraction such as 0.8 is shown as "0.8%", not "80%".
		/// </summary>
		public override string ToString()
		{
			return string.Format("Payout(Win {0}%, DrawRefund {1}%, LossRefund {2}%)", WinPayout, DrawRefund, LossRefund);
		}
	}
}
