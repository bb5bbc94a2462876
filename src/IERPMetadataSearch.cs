namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Search of cached function names by name pattern or by the structure they use.
	/// </summary>
	public interface IERPMetadataSearch
	{
		string[] SearchFunctionsByName(string bapiName);
		string[] SearchFunctionsByStructureName(string structureName);
		int MaximumRowCount { get; }
	}
}
