/*
 * Tests the import table that SAPMAUtils builds for an import run. Each test gets a fresh
 * temporary folder, a database created from a path next to import.txt, and an ImportedUsers table.
 * The tests then insert anchor, attribute and value rows and check counting, lookup by anchor,
 * ordered selection, duplicate handling and dropping the table. The constructor and Dispose run
 * around every fact, so rows never carry over from one test to the next.
 */
using System;
using System.Data.OleDb;
using System.IO;
using Microsoft.MetadirectoryServices.ERP;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The import table (ImportDBManager, as SAPMAUtils creates it for an import run) over the Jet OLE DB
	/// and ADOX stand-ins (stubs/OleDb, stubs/ADOX).
	/// </summary>
	public class ImportDBManagerTests : IDisposable
	{
		/// <summary>
		/// A random name for each test instance, so repeated or parallel runs never share a
		/// database file.
		/// </summary>
		private string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		private ImportDBManager _importTable;

		public ImportDBManagerTests()
		{
			Directory.CreateDirectory(_folder);
			string databasePath;
			// The database path that comes back is discarded, because the tests reach the database
			// only through _importTable.
			_importTable = SAPMAUtils.CreateImportDBManager(Path.Combine(_folder, "import.txt"), out databasePath);
			SAPMAUtils.CreateImportTable(_importTable, "ImportedUsers");
		}

		public void Dispose()
		{
			_importTable.Dispose();
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void RowsAreCountedAndSelectedByAnchorAndDuplicatesIgnored()
		{
			// The first and fourth BOB rows differ only by a trailing space. With this flag set
			// they count as one row, and that row reads back as "Builder" with no space.
			_importTable.IgnoreDuplicateRecordException = true;
			_importTable.InsertValues("ImportedUsers", new string[] {"BOB", "LASTNAME", "Builder "});
			_importTable.InsertValues("ImportedUsers", new string[] {"ALICE", "PERSNO", "00815"});
			_importTable.InsertValues("ImportedUsers", new string[] {"ALICE", "LASTNAME", "Smith"});
			_importTable.InsertValues("ImportedUsers", new string[] {"BOB", "LASTNAME", "Builder"});

			// A null filter counts every row: four inserts minus the one ignored duplicate gives
			// 3.
			Assert.Equal(3, _importTable.SelectCount("ImportedUsers", null));
			Assert.True(_importTable.CheckAttributeExists("ALICE", "PERSNO"));
			Assert.False(_importTable.CheckAttributeExists("BOB", "PERSNO"));

			// Rows are ordered by Anchor and then by Attribute, so ALICE's LASTNAME comes before
			// PERSNO and BOB comes last. The empty string filter selects all rows.
			OleDbDataReader reader = _importTable.Select("ImportedUsers", new string[] {"Anchor", "Attribute", "AttributeValue"}, string.Empty, new string[] {"Anchor", "Attribute"}, false);
			string rows = string.Empty;
			while (reader.Read())
				rows += string.Format("{0} {1} {2};", reader["Anchor"], reader["Attribute"], reader["AttributeValue"]);
			reader.Close();
			Assert.Equal("ALICE LASTNAME Smith;ALICE PERSNO 00815;BOB LASTNAME Builder;", rows);

			_importTable.DropTable("ImportedUsers");
			// Once the table is dropped, counting it throws instead of returning 0.
			Assert.Throws<OleDbException>(() => _importTable.SelectCount("ImportedUsers", null));
			_importTable.Close();
		}

		[Fact]
		public void DuplicateRowFailsUnlessIgnored()
		{
			_importTable.InsertValues("ImportedUsers", new string[] {"BOB", "LASTNAME", "Builder"});

			// This test leaves IgnoreDuplicateRecordException unset, so repeating the row raises
			// an OleDbException.
			Assert.Throws<OleDbException>(() => _importTable.InsertValues("ImportedUsers", new string[] {"BOB", "LASTNAME", "Builder"}));
		}
	}
}
