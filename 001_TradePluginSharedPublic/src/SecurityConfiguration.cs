/*
 * Holds a security's name and description as settable text.
 */
namespace TradePlugin.Shared.Public
{
	public class SecurityConfiguration
	{
		public string Name
		{
			get; set;
		}

		public string Description
		{
			get; set;
		}
	}
}
