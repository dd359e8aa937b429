using System;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Provides access to system clock.
	/// </summary>
	public static class SystemDateTime
	{
		/// <summary>
		/// Default implementation.
		/// </summary>
		private static Func<DateTime> _getNow = () => DateTime.Now;

		/// <summary>
		/// Gets the current system date and time in local (server-side) time.
		/// </summary>
		public static DateTime Now
		{
			// The delegate is read on every access, so a replacement from
			// ChangeRealisationOfSystemDateTimeNow takes effect at once for all callers.
			get { return _getNow(); }
		}

		/// <summary>
		/// Changes behavior of <see cref="SystemDateTime.Now"/>.
		/// </summary>
		internal static void ChangeRealisationOfSystemDateTimeNow(Func<DateTime> func)
		{
			_getNow = func;
		}
	}
}
