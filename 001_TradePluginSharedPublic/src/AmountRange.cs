using System.Web.Script.Serialization;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Contains instrument's minimal and maximal amounts.
	/// </summary>
	public struct AmountRange
	{
		/// <summary>
		/// Minimal amount.
		/// </summary>
		public decimal Min { get; set; }

		/// <summary>
		/// Maximal amount.
		/// </summary>
		public decimal Max { get; set; }

		/// <summary>
		/// Indicates if amount range is defined.
		/// </summary>
		[ScriptIgnore]
		public bool IsDefined { get { return Min > 0 || Max > 0; } }

		/// <summary>
		/// A range counts as defined when either bound is positive, so a zero minimum with a
		/// positive maximum still prints both bounds.
		/// </summary>
		public override string ToString()
		{
			if (!IsDefined)
				return "AmountRange(none)";
			return string.Format("AmountRange({0} - {1})", Min, Max);
		}
	}
}
