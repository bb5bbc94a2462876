namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Which server releases the discovery supports.
	/// </summary>
	public interface IERPServerVersionQuery
	{
		bool IsVersionSupported(string SAPReleaseNumber);
		string[] SupportedVersions { get; }
	}
}
