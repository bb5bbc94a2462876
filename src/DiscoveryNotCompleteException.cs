using System;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Thrown when a metadata download finished, but too many functions could not be read.
	/// </summary>
	[Serializable]
	public class DiscoveryNotCompleteException : Exception
	{
		public DiscoveryNotCompleteException(string message) : base(message) {}
	}
}
