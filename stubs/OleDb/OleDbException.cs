// Stand-in for System.Data.OleDb.OleDbException of the Jet OLE DB provider: carries the error of a
// statement that SQLite (Mono.Data.Sqlite) refused, with Jet's text for a duplicate key.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// The error of a Jet statement.
	/// </summary>
	public class OleDbException : Exception
	{
		/// <summary>
		/// Jet's message for a row that breaks a primary key or unique index.
		/// </summary>
		private const string DUPLICATE_MESSAGE = "The changes you requested to the table were not successful because they would create duplicate values in the index, primary key, or relationship. Change the data in the field or fields that contain duplicate data, remove the index, or redefine the index to permit duplicate entries and try again.";

		internal OleDbException(SqliteException e) : base(MessageOf(e), e)
		{
		}

		/// <summary>
		/// SQLite reports a primary-key or unique-index violation as "UNIQUE constraint failed"; every
		/// other failure keeps SQLite's message.
		/// </summary>
		private static string MessageOf(SqliteException e)
		{
			if (e.ErrorCode == SQLiteErrorCode.Constraint && e.Message.IndexOf("UNIQUE constraint failed") >= 0)
				return DUPLICATE_MESSAGE;

			return e.Message;
		}
	}
}
