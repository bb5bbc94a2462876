/*
 * Declares queries for supported SAP release numbers, as one-field structs or plain strings.
 */
namespace Microsoft.MetadirectoryServices.ERP
{
	public struct SAPVersionInfo
	{
		public string ReleaseNumber;
	}

	public interface ISAPMAVersionQuery
	{
		SAPVersionInfo[] GetSupportedVersions();
		bool IsVersionSupported(string SAPReleaseNumber);
		string[] SupportedVersions{ get; }
	}
}
