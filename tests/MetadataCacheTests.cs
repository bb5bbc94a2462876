/*
 * Tests the metadata cache database kept by SAPMetadataCacheManager. Helpers build the field,
 * parameter, structure and function metadata for BAPIRET2 and BAPI_USER_GETLIST, with byte lengths
 * scaled by a factor. The cache stores this metadata and the values read back are checked. One
 * test overwrites the stored schema version directly through OleDb and expects the reopened cache
 * to reject it. The other sets the code page setting before adding metadata and checks the lengths
 * that GetStructure and GetFunction report.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Microsoft.MetadirectoryServices.ERP;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The metadata cache file (SAPMetadataCacheManager) over the Jet OLE DB and ADOX stand-ins (stubs/OleDb,
	/// stubs/ADOX).
	/// </summary>
	public class MetadataCacheTests : IDisposable
	{
		private string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public MetadataCacheTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Offset and length are both given in bytes, scaled by the caller's factor where it
		/// applies.
		/// </summary>
		private static ERPFieldMetadata Field(string name, ERPMetadataStructureType type, int length, int offset)
		{
			ERPFieldMetadata field = new ERPFieldMetadata();
			field.Name = name;
			field.ERPType = type;
			field.Length = length;
			field.Offset = offset;
			return field;
		}

		private static ERPFunctionParameterMetadata Parameter(string name, ERPMetadataStructureType type, ERPMetadataDirection direction, int length, string structure)
		{
			ERPFunctionParameterMetadata parameter = new ERPFunctionParameterMetadata();
			parameter.Name = name;
			parameter.Type = type;
			parameter.Direction = direction;
			parameter.Length = length;
			parameter.Structure = structure;
			// Every parameter built here is optional; no test checks this value.
			parameter.Optional = true;
			return parameter;
		}

		/// <summary>
		/// BAPIRET2 (TYPE CHAR1, NUMBER INT4, MESSAGE CHAR220) with byte lengths as a server reports them.
		/// </summary>
		private static ERPStructureMetadata Bapiret2(int lengthFactor)
		{
			ERPStructureMetadata structure = new ERPStructureMetadata();
			structure.Name = "BAPIRET2";
			structure.ERPType = ERPMetadataStructureType.Structure;
			// At factor 1 this is 1 + 4 + 220 = 225, the sum of the field lengths. At factor 2 it
			// is stored as 450.
			structure.Length = 225 * lengthFactor;
			structure.Fields.Add(Field("TYPE", ERPMetadataStructureType.String, 1 * lengthFactor, 0));
			// NUMBER keeps length 4 at every factor, and it reads back as 4 after the halving, so
			// Integer lengths are not halved. Only its offset is scaled.
			structure.Fields.Add(Field("NUMBER", ERPMetadataStructureType.Integer, 4, 1 * lengthFactor));
			structure.Fields.Add(Field("MESSAGE", ERPMetadataStructureType.String, 220 * lengthFactor, 5 * lengthFactor));
			return structure;
		}

		private static ERPFunctionMetadata UserGetList(int lengthFactor)
		{
			ERPFunctionMetadata function = new ERPFunctionMetadata();
			function.Name = "BAPI_USER_GETLIST";
			function.Parameters.Add(Parameter("USERNAME", ERPMetadataStructureType.String, ERPMetadataDirection.Input, 12 * lengthFactor, string.Empty));
			function.Parameters.Add(Parameter("ROWS", ERPMetadataStructureType.Integer, ERPMetadataDirection.Output, 4, string.Empty));
			function.Parameters.Add(Parameter("RETURN", ERPMetadataStructureType.Table, ERPMetadataDirection.Input, 225 * lengthFactor, "BAPIRET2"));
			return function;
		}

		[Fact]
		public void ASchemaVersionThatIsNoNumberIsNotValid()
		{
			string fileName = Path.Combine(_folder, "version.mdb");
			// Creating and disposing the manager writes a new cache file, including the
			// SAPSETTINGS table that the update below edits.
			new SAPMetadataCacheManager(fileName).Dispose();
			using (OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";"))
			{
				connection.Open();
				// The value '0.3a' cannot be parsed as a number, so the reopened cache must report
				// IsSchemaValid as false.
				new OleDbCommand("update SAPSETTINGS set data='0.3a' where name='CACHEDB_SCHEMA_VERSION'", connection).ExecuteNonQuery();
			}

			Assert.False(new SAPMetadataCacheManager(fileName).IsSchemaValid);
		}

		[Fact]
		public void UnicodeServerLengthsAreHalvedAndTheStructureLengthIsTheirSum()
		{
			SAPMetadataCacheManager cache = new SAPMetadataCacheManager(Path.Combine(_folder, "unicode.mdb"));
			// This setting is added before the structure and function. With it, the String lengths
			// and the offsets read back come out halved.
			cache.AddSettings("CODEPAGEENCODING", "1200");
			cache.AddStructure(Bapiret2(2), false);
			cache.AddFunction(UserGetList(2), false);

			ERPStructureMetadata structure = cache.GetStructure("BAPIRET2");
			// Length is the sum of the read-back field lengths, 1 + 4 + 220 = 225, while Length2
			// keeps the stored 450 bytes.
			Assert.Equal(225, structure.Length);
			Assert.Equal(450, structure.Length2);
			Assert.Equal(220, structure.Fields[2].Length);
			// MESSAGE was stored at offset 10 (5 × 2) and reads back as 5.
			Assert.Equal(5, structure.Fields[2].Offset);
			Assert.Equal(4, structure.Fields[1].Length);
			// The String parameter USERNAME is halved too, from 24 to 12.
			Assert.Equal(12, cache.GetFunction("BAPI_USER_GETLIST").Parameters[0].Length);
			cache.Dispose();
		}
	}
}
