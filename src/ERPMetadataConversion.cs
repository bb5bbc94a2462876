namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Converts metadata to the words kept in the cache file, and to the configuration's function
	/// and structure definitions.
	/// </summary>
	internal sealed class ERPMetadataConversion
	{
		private ERPMetadataConversion() {}

		/// <summary>
		/// Integer, ByteArray and BCD give "int", "byte" and "decimal", the words the cache's
		/// length updates leave alone; every type has its own word, so StringToERPType reads it
		/// back.
		/// </summary>
		public static string ERPTypeToString(ERPMetadataStructureType type)
		{
			switch (type)
			{
				case ERPMetadataStructureType.Integer:
					return SAPConfigurationConstants.INT;
				case ERPMetadataStructureType.ByteArray:
					return "byte";
				case ERPMetadataStructureType.BCD:
					return SAPConfigurationConstants.DECIMAL;
				case ERPMetadataStructureType.Numeric:
					return "numeric";
				case ERPMetadataStructureType.Date:
					return "date";
				case ERPMetadataStructureType.Time:
					return "time";
				case ERPMetadataStructureType.Float:
					return SAPConfigurationConstants.DOUBLE;
				case ERPMetadataStructureType.XString:
					return "xstring";
				case ERPMetadataStructureType.Structure:
					return "structure";
				case ERPMetadataStructureType.Table:
					return SAPConfigurationConstants.L_CASE_TABLE;
				default:
					return SAPConfigurationConstants.STRING;
			}
		}

		/// <summary>
		/// The inverse of ERPTypeToString; an unknown word is String.
		/// </summary>
		public static ERPMetadataStructureType StringToERPType(string type)
		{
			switch (type)
			{
				case SAPConfigurationConstants.INT:
					return ERPMetadataStructureType.Integer;
				case "byte":
					return ERPMetadataStructureType.ByteArray;
				case SAPConfigurationConstants.DECIMAL:
					return ERPMetadataStructureType.BCD;
				case "numeric":
					return ERPMetadataStructureType.Numeric;
				case "date":
					return ERPMetadataStructureType.Date;
				case "time":
					return ERPMetadataStructureType.Time;
				case SAPConfigurationConstants.DOUBLE:
					return ERPMetadataStructureType.Float;
				case "xstring":
					return ERPMetadataStructureType.XString;
				case "structure":
					return ERPMetadataStructureType.Structure;
				case SAPConfigurationConstants.L_CASE_TABLE:
					return ERPMetadataStructureType.Table;
				default:
					return ERPMetadataStructureType.String;
			}
		}

		/// <summary>
		/// "in", "out" or "inout", short enough for the cache's DIRECTION column.
		/// </summary>
		public static string ERPDirectionToString(ERPMetadataDirection direction)
		{
			switch (direction)
			{
				case ERPMetadataDirection.Output:
					return SAPConfigurationConstants.OUT;
				case ERPMetadataDirection.InputOutput:
					return SAPConfigurationConstants.INOUT;
				default:
					return SAPConfigurationConstants.IN;
			}
		}

		/// <summary>
		/// The inverse of ERPDirectionToString; an unknown word is Input.
		/// </summary>
		public static ERPMetadataDirection StringToERPDirectionType(string direction)
		{
			switch (direction)
			{
				case SAPConfigurationConstants.OUT:
					return ERPMetadataDirection.Output;
				case SAPConfigurationConstants.INOUT:
					return ERPMetadataDirection.InputOutput;
				default:
					return ERPMetadataDirection.Input;
			}
		}

		/// <summary>
		/// Structure and table parameters name their structure type, tables as "&lt;row&gt;Table"
		/// (the cache already stores them so); any other parameter gets no structure name.
		/// </summary>
		public static FunctionDef FunctionMetadataToFunctionDef(ERPFunctionMetadata functionInfo)
		{
			FunctionDef functionDef = new FunctionDef(functionInfo.Name);
			foreach (ERPFunctionParameterMetadata parameter in functionInfo.Parameters)
			{
				string structureName = string.Empty;
				if (parameter.Type == ERPMetadataStructureType.Structure)
				{
					structureName = parameter.Structure;
				}
				else if (parameter.Type == ERPMetadataStructureType.Table)
				{
					structureName = parameter.Structure;
					if (!structureName.EndsWith(SAPConfigurationConstants.TABLE))
					{
						structureName += SAPConfigurationConstants.TABLE;
					}
				}
				functionDef.Parameters.Add(new FunctionParamDef(parameter.Name, structureName));
			}
			return functionDef;
		}

		/// <summary>
		/// A table type gets the one field "item" whose ListOf is its row structure, as the
		/// configuration writes table types.
		/// </summary>
		public static StructureDef StructureMetaDataToStructureDef(ERPStructureMetadata structureInfo)
		{
			StructureDef structureDef = new StructureDef(structureInfo.Name);
			foreach (ERPFieldMetadata field in structureInfo.Fields)
			{
				if (structureInfo.ERPType == ERPMetadataStructureType.Table)
				{
					structureDef.Fields.Add(new FieldDef(SAPConfigurationConstants.TABLE_COLLECTION_NAME, field.Name));
				}
				else
				{
					structureDef.Fields.Add(new FieldDef(field.Name, string.Empty));
				}
			}
			return structureDef;
		}
	}
}
