namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Writes a proxy assembly for functions and structures.
	/// </summary>
	internal interface IERPMetadataWriter
	{
		bool UnicodeDatasource { get; set; }
		void AddFunctions(ERPFunctionMetadata[] functionInfoList);
		void AddFunction(ERPFunctionMetadata function);
		void AddStructures(ERPStructureMetadata[] structureInfoList);
		void AddStructure(ERPStructureMetadata structure);
		void Save(string Filename);
	}
}
