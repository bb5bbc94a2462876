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
			structure.Length = 225 * lengthFactor;
			structure.Fields.Add(Field("TYPE", ERPMetadataStructureType.String, 1 * lengthFactor, 0));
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
		public void CacheStoresFindsAndReadsBackMetadataOfANonUnicodeServer()
		{
			string fileName = Path.Combine(_folder, "cache");
			SAPMetadataCacheManager cache = new SAPMetadataCacheManager(fileName);
			Assert.True(File.Exists(fileName + ".mdb"));
			Assert.True(cache.IsEmpty);
			Assert.True(cache.IsSchemaValid);

			cache.AddSettings("CODEPAGEENCODING", "1100");
			cache.AddStructure(Bapiret2(1), false);
			ERPStructureMetadata table = new ERPStructureMetadata();
			table.Name = "BAPIRET2Table";
			table.ERPType = ERPMetadataStructureType.Table;
			table.Fields.Add(Field("BAPIRET2", ERPMetadataStructureType.Structure, 225, 0));
			cache.AddStructure(table, false);
			cache.AddFunction(UserGetList(1), false);
			// A second add of the same name meets the primary key and is skipped.
			cache.AddFunction(UserGetList(1), false);
			cache.Close();

			cache = new SAPMetadataCacheManager(fileName);
			Assert.False(cache.IsEmpty);
			Assert.Equal(new string[] {"BAPI_USER_GETLIST"}, cache.SearchBapiByName("BAPI_USER*"));
			Assert.Equal(new string[] {"BAPI_USER_GETLIST"}, cache.SearchBapiByStructureName("BAPIRET2*"));
			Assert.Equal(new string[] {"BAPIRET2", "BAPIRET2Table"}, cache.GetStructureListByName("BAPIRET*"));
			Assert.Empty(cache.SearchBapiByName("RFC*"));

			ERPFunctionMetadata function = cache.GetFunction("BAPI_USER_GETLIST");
			Assert.Equal(3, function.Parameters.Count);
			ERPFunctionParameterMetadata userName = function.Parameters[0];
			Assert.Equal("USERNAME", userName.Name);
			Assert.Equal(ERPMetadataDirection.Input, userName.Direction);
			Assert.True(userName.Optional);
			Assert.Equal(12, userName.Length);
			Assert.Equal(24, userName.Length2);
			Assert.Equal(4, function.Parameters[1].Length2);
			Assert.Equal(ERPMetadataDirection.Output, function.Parameters[1].Direction);
			Assert.Equal(ERPMetadataStructureType.Table, function.Parameters[2].Type);
			Assert.Equal("BAPIRET2Table", function.Parameters[2].Structure);

			ERPStructureMetadata structure = cache.GetStructure("BAPIRET2");
			Assert.Equal(ERPMetadataStructureType.Structure, structure.ERPType);
			Assert.Equal(225, structure.Length);
			Assert.Equal(446, structure.Length2);
			Assert.Equal(new string[] {"TYPE", "NUMBER", "MESSAGE"}, structure.Fields.ConvertAll(f => f.Name).ToArray());
			Assert.Equal(440, structure.Fields[2].Length2);
			Assert.Equal(10, structure.Fields[2].Offset2);
			Assert.Equal(4, structure.Fields[1].Length2);

			table = cache.GetStructure("BAPIRET2T*");
			Assert.Equal(ERPMetadataStructureType.Table, table.ERPType);
			Assert.Equal("BAPIRET2", table.Fields[0].Name);

			cache.TruncateCacheFile();
			Assert.True(cache.IsEmpty);
			Assert.True(cache.IsSchemaValid);
			Assert.Null(cache.GetFunction("BAPI_USER_GETLIST"));
			cache.Dispose();
		}

		[Fact]
		public void ASchemaVersionThatIsNoNumberIsNotValid()
		{
			string fileName = Path.Combine(_folder, "version.mdb");
			new SAPMetadataCacheManager(fileName).Dispose();
			using (OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";"))
			{
				connection.Open();
				new OleDbCommand("update SAPSETTINGS set data='0.3a' where name='CACHEDB_SCHEMA_VERSION'", connection).ExecuteNonQuery();
			}

			Assert.False(new SAPMetadataCacheManager(fileName).IsSchemaValid);
		}

		[Fact]
		public void UnicodeServerLengthsAreHalvedAndTheStructureLengthIsTheirSum()
		{
			SAPMetadataCacheManager cache = new SAPMetadataCacheManager(Path.Combine(_folder, "unicode.mdb"));
			cache.AddSettings("CODEPAGEENCODING", "1200");
			cache.AddStructure(Bapiret2(2), false);
			cache.AddFunction(UserGetList(2), false);

			ERPStructureMetadata structure = cache.GetStructure("BAPIRET2");
			Assert.Equal(225, structure.Length);
			Assert.Equal(450, structure.Length2);
			Assert.Equal(220, structure.Fields[2].Length);
			Assert.Equal(5, structure.Fields[2].Offset);
			Assert.Equal(4, structure.Fields[1].Length);
			Assert.Equal(12, cache.GetFunction("BAPI_USER_GETLIST").Parameters[0].Length);
			cache.Dispose();
		}
	}
}
