// Stand-in for System.Data.OleDb.OleDbDataReader of the Jet OLE DB provider: reads SQLite rows
// (Mono.Data.Sqlite) with the values in Jet's types: Integer and COUNT(*) as Int32, YesNo as bool,
// NULL as DBNull.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>
	/// The rows a Jet query returns, read forward only.
	/// </summary>
	public class OleDbDataReader
	{
		/// <summary>
		/// The SQLite reader that does the work
		/// </summary>
		private SqliteDataReader _reader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			_reader = reader;
		}

		public bool Read()
		{
			return _reader.Read();
		}

		public void Close()
		{
			_reader.Close();
		}

		public object this[string name]
		{
			get
			{
				return GetValue(_reader.GetOrdinal(name));
			}
		}

		/// <summary>
		/// SQLite gives integers as Int64; Jet's Integer is Int32. Mono.Data.Sqlite already gives a
		/// YesNo column as bool and NULL as DBNull.
		/// </summary>
		public object GetValue(int ordinal)
		{
			object value = _reader.GetValue(ordinal);

			if (value is long)
				return (int)(long)value;

			return value;
		}

		public string GetString(int ordinal)
		{
			return (string)GetValue(ordinal);
		}

		public int GetInt32(int ordinal)
		{
			return (int)GetValue(ordinal);
		}

		public bool GetBoolean(int ordinal)
		{
			return (bool)GetValue(ordinal);
		}
	}
}
