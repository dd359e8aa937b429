/*
 * Names the client that created a trade; comment flag letters map to these values.
 */
namespace TradePlugin.Shared.Public
{
	public enum ClientType
	{
		/// <summary>
		/// Zero default, so comments without a client flag yield ExpertAdvisor.
		/// </summary>
		ExpertAdvisor = 0,
		Webtrader = 1,
		MobileWebtrader = 2,
		AndroidWebtrader = 3,
		IosWebtrader = 4,
		HApp = 5,
	}
}
