namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Enumeration of flags that can be written in optional comment fields.
	/// Used by BoRequestComment and BoTradeComment.
	/// </summary>
	internal static class BoCommentFlags
	{
		/// <summary>
		/// If trade was created by robot.
		/// </summary>
		public const char Automatic = 'a';

		/// <summary>
		/// If trade was created by webtrader.
		/// </summary>
		public const char Webtrader = 'w';

		/// <summary>
		/// If trade was created by mobile webtrader.
		/// </summary>
		public const char MobileWebtrader = 'm';

		/// <summary>
		/// If trade was created by iOS webtrader application.
		/// </summary>
		public const char IosWebtrader = 'i';

		/// <summary>
		/// If trade was created by Android webtrader application.
		/// </summary>
		public const char AndroidWebtrader = 'n';

		/// <summary>
		/// If trade was created by HApp webtrader application.
		/// </summary>
		public const char HApp = 'h';
	}
}
