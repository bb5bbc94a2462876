/*
 * Declares lookups of a function or a structure by name in two forms: ERP metadata objects, or
 * configuration definitions (FunctionDef, StructureDef). Each form has a combined overload that
 * returns a success flag with the function and the structures it uses. Filter, ApplicationName and
 * ConnectionString are settable, and DefaultFilter is read-only.
 */
namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Function and structure metadata, as metadata and as configuration definitions.
	/// </summary>
	public interface IERPServerMetadataDiscovery
	{
		bool GetFunctionMetadataInfo(string bapiName, out ERPFunctionMetadata funcInfo, out ERPStructureMetadata[] fieldsInfo);
		ERPFunctionMetadata GetFunctionMetadataInfo(string functionName);
		ERPStructureMetadata GetStructureMetadataInfo(string structureName);
		bool GetFunctionDef(string functionName, out FunctionDef functionDef, out StructureDefs structuresList);
		FunctionDef GetFunctionDef(string functionName);
		StructureDef GetStructureDef(string structureName);
		StructureDefs GetStructureDefs(string functionName);
		string Filter { get; set; }
		string DefaultFilter { get; }
		string ApplicationName { get; set; }
		string ConnectionString { get; set; }
	}
}
