using System;
using SAP.Connector; //Connector.dll

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Turns parameter metadata into the connector's RFC parameter description.
	/// </summary>
	internal sealed class SAPMetadataConversion
	{
		private SAPMetadataConversion() {}

		/// <summary>
		/// Table parameters become RFCTYPE_ITAB and structure parameters RFCTYPE_STRUCTURE, both
		/// carrying the structure name as the metadata gives it (a table's row structure, with or
		/// without the "Table" suffix).
		/// </summary>
		public static RfcParameterAttribute ConvertERPParameterAttributesToRFC(ERPFunctionParameterMetadata parameter)
		{
			RfcParameterAttribute rfcParameter = new RfcParameterAttribute();
			rfcParameter.AbapName = parameter.Name;
			rfcParameter.RfcType = ERPTypeToRfcType(parameter.Type);
			rfcParameter.Direction = ERPDirectionToRfcDirection(parameter.Direction);
			rfcParameter.Optional = parameter.Optional;
			rfcParameter.Length = parameter.Length;
			rfcParameter.Length2 = parameter.Length2;
			rfcParameter.Decimals = parameter.Decimals;
			rfcParameter.Structure = parameter.Structure;
			return rfcParameter;
		}

		/// <summary>
		/// Integer stands for the one-, two- and four-byte integers alike, and XString for both
		/// string types, so they map to RFCTYPE_INT and RFCTYPE_XSTRING.
		/// </summary>
		public static RFCTYPE ERPTypeToRfcType(ERPMetadataStructureType type)
		{
			switch (type)
			{
				case ERPMetadataStructureType.Integer:
					return RFCTYPE.RFCTYPE_INT;
				case ERPMetadataStructureType.Numeric:
					return RFCTYPE.RFCTYPE_NUM;
				case ERPMetadataStructureType.BCD:
					return RFCTYPE.RFCTYPE_BCD;
				case ERPMetadataStructureType.Date:
					return RFCTYPE.RFCTYPE_DATE;
				case ERPMetadataStructureType.Time:
					return RFCTYPE.RFCTYPE_TIME;
				case ERPMetadataStructureType.Float:
					return RFCTYPE.RFCTYPE_FLOAT;
				case ERPMetadataStructureType.ByteArray:
					return RFCTYPE.RFCTYPE_BYTE;
				case ERPMetadataStructureType.XString:
					return RFCTYPE.RFCTYPE_XSTRING;
				case ERPMetadataStructureType.Structure:
					return RFCTYPE.RFCTYPE_STRUCTURE;
				case ERPMetadataStructureType.Table:
					return RFCTYPE.RFCTYPE_ITAB;
				default:
					return RFCTYPE.RFCTYPE_CHAR;
			}
		}

		private static RFCINOUT ERPDirectionToRfcDirection(ERPMetadataDirection direction)
		{
			switch (direction)
			{
				case ERPMetadataDirection.Output:
					return RFCINOUT.OUT;
				case ERPMetadataDirection.InputOutput:
					return RFCINOUT.INOUT;
				default:
					return RFCINOUT.IN;
			}
		}
	}
}
