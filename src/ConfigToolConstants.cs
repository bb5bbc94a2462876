namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Event signatures shared by the discovery agent and its adapters.
	/// </summary>
	public class ConfigToolConstants
	{
		/// <summary>
		/// Raised when caching starts; count is the number of functions to download (0 while unknown).
		/// </summary>
		public delegate void CacheBeginEventHandler(object sender, int count);

		/// <summary>
		/// Raised after each function; a handler sets cancelled to stop the download.
		/// </summary>
		public delegate void CacheProgressEventHandler(object sender, float percentage, ref bool cancelled);

		private ConfigToolConstants() {}
	}
}
