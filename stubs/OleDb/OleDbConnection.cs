// Stand-in for System.Data.OleDb.OleDbConnection of the Jet OLE DB provider: opens the database
// file named by the Jet connection string's Data Source as a SQLite database (Mono.Data.Sqlite).
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// A connection to a Jet database file.
	/// </summary>
	public class OleDbConnection : IDisposable
	{
		/// <summary>
		/// The SQLite connection that does the work
		/// </summary>
		internal SqliteConnection _connection;

		/// <summary>
		/// connectionString is Jet's, e.g. "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=file.mdb;".
		/// Like Jet, the file must exist when the connection opens.
		/// </summary>
		public OleDbConnection(string connectionString)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = DataSourceOf(connectionString);
			builder.FailIfMissing = true;
			_connection = new SqliteConnection(builder.ToString());
		}

		public void Open()
		{
			try
			{
				_connection.Open();
			}
			catch (SqliteException e)
			{
				throw new OleDbException(e);
			}
		}

		public void Close()
		{
			_connection.Close();
		}

		public void Dispose()
		{
			_connection.Dispose();
		}

		/// <summary>
		/// The value of the "Data Source" entry of a Jet connection string
		/// </summary>
		private static string DataSourceOf(string connectionString)
		{
			foreach (string entry in connectionString.Split(';'))
			{
				int equals = entry.IndexOf('=');
				if (equals > 0 && string.Compare(entry.Substring(0, equals).Trim(), "Data Source", true) == 0)
					return entry.Substring(equals + 1).Trim();
			}

			throw new ArgumentException("No Data Source in the connection string");
		}
	}
}
