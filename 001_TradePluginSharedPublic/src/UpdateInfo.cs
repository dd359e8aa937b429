using System;

namespace TradePlugin.Shared.Public
{
	/// <summary>
	/// Provides information of plugin update.
	/// Filled by update server and returned to client.
	/// </summary>
	public class UpdateInfo
	{
		/// <summary>
		/// Product version (e.g. 1.0.6573.21026).
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// Description of new features and bugfixes.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Name of the MSU for product.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Permanent URL of the MSU (it also contains product version).
		/// </summary>
		public string Url { get; set; }

		/// <summary>
		/// Date and time of product build.
		/// </summary>
		public DateTime? Date { get; set; }
	}
}
