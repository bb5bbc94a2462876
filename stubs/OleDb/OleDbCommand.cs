// Stand-in for System.Data.OleDb.OleDbCommand of the Jet OLE DB provider: translates the Jet SQL
// (JetSql) and runs it on SQLite through Mono.Data.Sqlite.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// A Jet SQL statement on an open connection.
	/// </summary>
	public class OleDbCommand : IDisposable
	{
		/// <summary>
		/// The SQLite command holding the translated statement
		/// </summary>
		private SqliteCommand _command;

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			_command = new SqliteCommand(JetSql.Translate(cmdText), connection._connection);
		}

		public int ExecuteNonQuery()
		{
			try
			{
				return _command.ExecuteNonQuery();
			}
			catch (SqliteException e)
			{
				throw new OleDbException(e);
			}
		}

		public OleDbDataReader ExecuteReader()
		{
			try
			{
				return new OleDbDataReader(_command.ExecuteReader());
			}
			catch (SqliteException e)
			{
				throw new OleDbException(e);
			}
		}

		/// <summary>
		/// The first column of the first row, Jet-typed; null when there is no row.
		/// </summary>
		public object ExecuteScalar()
		{
			OleDbDataReader reader = ExecuteReader();

			try
			{
				return reader.Read() ? reader.GetValue(0) : null;
			}
			finally
			{
				reader.Close();
			}
		}

		public void Dispose()
		{
			_command.Dispose();
		}
	}
}
