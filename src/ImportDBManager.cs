using System;
using System.Data.OleDb;
using System.Text;

using ADOX;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Utility methods for work with a manager object for the the ERP MA. The manager object expects an ADO connection.
	/// Jet OLEDB:Engine Type 5 is associated with a Jet 4.0 database. This is take from the following site
	/// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/ado270/htm/mdcreatedatabase_method.asp
	/// </summary>
	internal class ImportDBManager:IDisposable
	{
		/// <summary>
		/// This error message occurs when inserting a duplicate record that violates a
		/// unique index constraint.
		/// </summary>
		private const string DUPLICATE_RECORD_MESSAGE = "create duplicate values";

		/// <summary>
		/// The connection to the database that was opened with connection string in the constructor
		/// </summary>
		private OleDbConnection _oleConnection = null;

		/// <summary>
		/// Indicates the insert should not throw a duplicate record excepion 
		/// </summary>
		private bool _ignoreDuplicateRecordsOnInsert = false;

		/// <summary>
		/// The table name to associate with the open database connection
		/// </summary>
		private string _tableName = string.Empty;

		/// <summary>
		/// main constructor to get a connection manager object
		/// </summary>
		public ImportDBManager(string connectionString)
		{
			OpenDatabase(connectionString);
		}

		/// <summary>
		/// Create a jet database to be accessed with OLE DB.
		/// </summary>
		public void OpenDatabase(string connectionString)
		{
			CatalogClass catalog = new ADOX.CatalogClass();
			_Catalog _catalog = catalog;

			// The connectionString argument is used as the Jet Data Source, meaning a database
			// file path.
			string connInfo = System.String.Format("Provider={0};Data Source={1};","Microsoft.Jet.OLEDB.4.0",connectionString);
			string oleInfo = System.String.Format("{0} Jet OLEDB:Engine Type=5", connInfo);

			// ADOX Catalog.Create makes a new database file and throws if the file already exists,
			// so every manager needs a path with no existing file.
			_catalog.Create(oleInfo);
			// The catalog's own connection remains open until the COM object is released; clearing
			// the reference does not close it.
			_catalog = null;

			_oleConnection = new OleDbConnection(connInfo);
			// Only the plain connection string is used to open the connection; the Engine Type
			// setting is needed just for the create.
			_oleConnection.Open();
		}

		/// <summary>
		/// Properly clean up and dispose of any objects we may contain
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}

		/// <summary>
		/// A protected implementation of IDispose pattern
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( _oleConnection != null )
					_oleConnection.Dispose();
			}
		}

		/// <summary>
		/// Ignore errors on insert due to duplicate records
		/// </summary>
		public bool IgnoreDuplicateRecordException
		{
			get 
			{ 
				return _ignoreDuplicateRecordsOnInsert; 
			}

			set 
			{ 
				_ignoreDuplicateRecordsOnInsert = value; 
			}
		}

		/// <summary>
		/// Accessor to return the unqualified table from the OLEDB connections
		/// </summary>
		public string TableName
		{		
			get
			{
				return _tableName;
			}
		}

		/// <summary>
		/// url for this:http://msdn.microsoft.com/library/default.asp?url=/library/en-us/ado270/htm/mdcreatetable_method.asp
		/// </summary>
		/// <param name="tableName">name of table to create</param>
		/// <param name="fieldsAVP">string array of fields and types to create in the database</param>
		public bool CreateTable(string tableName, string[] fieldsAVP)
		{

			try
			{
				// build the string fields and separate
				// them with commas
				StringBuilder fieldList = new StringBuilder();
				int count = 1;
				foreach (string s in fieldsAVP)
				{
					// Entries alternate name, type, name, type; even positions get a trailing
					// comma. For example, {"A","TEXT","B","INT"} becomes "A TEXT, B INT".
					if ((count % 2) == 0)
					{
						fieldList.Append(s + ", ");
					}
					else
					{
						fieldList.Append(s + " ");
					}

					count++;
				}

				// remove the trailing blank space which was added for some readabliity
				fieldList.Remove(fieldList.Length - 1, 1);

				// remove trailing comma if it exists
				if (fieldList[fieldList.Length - 1] == ',')
					fieldList.Remove(fieldList.Length - 1, 1);


				// create the entire string to execute in the database (i.e "create table (blah(xx))"
				string fields = fieldList.ToString();
				// The table name and field definitions are inserted into the SQL unescaped, so
				// callers must pass only known identifiers and types.
				string commandText = string.Format("create table {0}({1})", tableName, fields);
				OleDbCommand cmd = new OleDbCommand(commandText, _oleConnection);

				try
				{
					cmd.ExecuteNonQuery();
				}

				finally
				{
					if (cmd != null)
						cmd.Dispose();
				}

				// assign the latest table name to the current object
				_tableName = tableName;

				return true;
			}
			catch (ArgumentException e)
			{
				// Rethrowing as a new exception keeps only the message and drops the original
				// stack trace and type.
				throw new ArgumentException(e.Message);
			}
		}


		/// <summary>
		/// Method to create an index
		/// </summary>
		/// <param name="tableName">table name including the extension of the datbase</param>
		/// <param name="name">index name to create</param>
		/// <param name="columnNames">one or more column names to add to the index, separated by commas</param>
		/// <returns>bool, true if no error occurs</returns>
		public bool CreateIndex(string tableName, string name, string[] columnNames)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in columnNames)
			{
				sb.Append(s);
				sb.Append(",");
			}

			// An empty column list yields "()", which Jet rejects when the command runs.
			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			string columns = sb.ToString();
			string cmdLine = string.Format("create index {0} on {1}({2})", name, tableName, columns);
			OleDbCommand cmd = new OleDbCommand(cmdLine, _oleConnection);

			try
			{
				cmd.ExecuteNonQuery();
			}

			finally
			{
				if (cmd != null)
					cmd.Dispose();
			}

			return true;
		}

		/// <summary>
		/// Method to create an index with an optional unique constraint
		/// </summary>
		/// <param name="tableName">table name including the extension of the datbase</param>
		/// <param name="name">index name to create</param>
		/// <param name="columnNames">one or more column names to add to the index, separated by commas</param>
		/// <param name="unique">indicates whether the index should have a unique constraint</param>
		/// <returns>bool, true if no error occurs</returns>
		public bool CreateIndex(string tableName, string name, string[] columnNames, bool unique)
		{

			StringBuilder sb = new StringBuilder();
			foreach (string s in columnNames)
			{
				sb.Append(s);
				sb.Append(",");
			}

			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);

			string columns = sb.ToString();
			string cmdLine;

			if (unique)
			{
				cmdLine = string.Format("create unique index {0} on {1}({2})", name, tableName, columns);
			}
			else
			{
				cmdLine = string.Format("create index {0} on {1}({2})", name, tableName, columns);
			}

			OleDbCommand cmd = new OleDbCommand(cmdLine, _oleConnection);

			try
			{
				cmd.ExecuteNonQuery();
			}

			finally
			{
				if (cmd != null)
					cmd.Dispose();
			}

			return true;
		}

		/// <summary>
		/// insert values into one or more columns. rowValues must contain the values in the order that 
		/// the fields were created on the database
		/// </summary>
		/// <param name="tableName">name of table in the database</param>
		/// <param name="rowValues">data to associate with the fileds</param>
		public void InsertValues(string tableName, string[] rowValues)
		{

			// An empty row is silently skipped instead of producing an invalid INSERT.
			if (rowValues.Length < 1)
				return;

			string values = ConvertRowArrayToString(rowValues);

			string commandText = string.Format("insert into {0} values({1})", tableName, values);
			using (OleDbCommand attrCmd = new OleDbCommand(commandText, _oleConnection))
			{
				// attempt to insert the record
				try
				{
					attrCmd.ExecuteNonQuery();
				}

				// process any errors that occur during the insert
				catch (OleDbException e)
				{

					// check to see if this was a violation of the index on 
					// anchor and attribute to filter duplicate attributes
					string strMessage = e.Message.ToLower();
					// The duplicate error is swallowed only when the flag is set and the marker
					// text appears after the first character of the lowercased message; any other
					// failure is rethrown.
					if (strMessage.IndexOf(DUPLICATE_RECORD_MESSAGE) <= 0 || !_ignoreDuplicateRecordsOnInsert)
					{
						throw;
					}
				}
			}
		}


		/// <summary>
		/// drops the table structure and data from the jet database
		/// </summary>
		/// <param name="tableName">name of table in the database</param>
		public void DropTable(string tableName)
		{
			string commandText = string.Format("drop table {0}", tableName);
			using (OleDbCommand attrCmd = new OleDbCommand(commandText, _oleConnection))
			{
				attrCmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// method to select a count of records from the table
		/// </summary>
		/// <param name="tableName">name of the table in the database</param>
		/// <param name="filter">the where clause to restrrict the number of records to count..if this is NULL then all records will be returned</param>
		/// <returns>the row count that satisified the SQL statement</returns>
		public int SelectCount(string tableName, string filter)
		{
			string commandText;
			if (IsStringSet(filter))
				commandText = string.Format("SELECT COUNT(*) FROM {0} WHERE {1}", tableName, filter);
			else
				commandText = string.Format("SELECT COUNT(*) FROM {0}", tableName);

			int rowCount = 0;

			using (OleDbCommand attrCmd = new OleDbCommand(commandText, _oleConnection))
			{
				// The direct cast assumes the Jet provider returns COUNT(*) as a boxed Int32;
				// another type throws InvalidCastException.
				rowCount = (int)attrCmd.ExecuteScalar();
			}

			return rowCount;
		}

		/// <summary>
		/// used to open the Jet database and process a sql select statment with an optional where clause
		/// </summary>
		/// <param name="tableName">name of table in the database</param>
		/// <param name="filter">the where clause to restrrict the number of records..if this is NULL then all records will be returned</param>
		public OleDbDataReader Select(string tableName, string filter, bool distinct)
		{
			string queryString = BuildQueryString(tableName, null, filter, distinct);

			OleDbDataReader selectReader = null;
			// Disposing the command does not close the reader it returned, so the caller owns the
			// reader and must close it before running other commands on this connection.
			using (OleDbCommand cmd = new OleDbCommand(queryString, _oleConnection))
			{
				selectReader = cmd.ExecuteReader();
			}

			return selectReader;
		}

		/// <summary>
		/// used to open the Jet database and process a sql select statement with an optionaly where clause
		/// and optional order by column-down specifing the particular columns to return
		/// </summary>
		/// <param name="tableName">name of table in the database</param>
		/// <param name="columns">list of columns to map to the sorting</param>
		public OleDbDataReader Select(string tableName, string[] columns, string filter, string[] orderColumns, bool distinct)
		{
			string queryString = BuildQueryString(tableName, columns, filter, distinct);

			// orderColumns must not be null; an empty array means no ORDER BY.
			if (orderColumns.Length > 0)
			{
				StringBuilder orderByStatement = new StringBuilder(queryString);
				orderByStatement.Append(" ORDER BY ");
				for (int i = 0; i < orderColumns.Length; i++)
				{
					orderByStatement.AppendFormat("{0}", orderColumns[i]);
					if ((i + 1) < orderColumns.Length)
						orderByStatement.Append(",");
				}

				queryString = orderByStatement.ToString();
			}

			OleDbDataReader selectReader = null;
			using (OleDbCommand cmd = new OleDbCommand(queryString, _oleConnection))
			{
				selectReader = cmd.ExecuteReader();
			}

			return selectReader;
		}

		/// <summary>
		/// used to open the Jet database and process a sql select statement with an optional where clause.
		/// </summary>
		/// <param name="tableName">the name the of the table in the open jet db to select from</param>
		/// <param name="columns">columns to return in the query else null for all columns</param>
		/// <param name="filter">the where clause for selecting the data</param>
		/// <returns></returns>
		public OleDbDataReader Select(string tableName, string[] columns, string filter, bool distinct)
		{
			string queryString = BuildQueryString(tableName, columns, filter, distinct);

			OleDbDataReader selectReader = null;
			using (OleDbCommand cmd = new OleDbCommand(queryString, _oleConnection))
			{
				selectReader = cmd.ExecuteReader();
			}

			return selectReader;
		}

		/// <summary>
		/// check to see if an attribute exists yet for the given anchor
		/// </summary>
		/// <param name="anchor">sid of this resource</param>
		/// <param name="attributeName">the attribute to check for</param>
		/// <returns></returns>
		public bool CheckAttributeExists(string anchor, string attributeName)
		{
			// Quotes are doubled so anchors and attribute names containing an apostrophe stay
			// inside their string literals.
			string filter = string.Format("ANCHOR='{0}' AND ATTRIBUTE='{1}'",FixQuotes(anchor),FixQuotes(attributeName));
			int count = SelectCount(_tableName, filter);

			return (count > 0) ? true : false;
		}

		/// <summary>
		/// close any open connections that may be open
		/// </summary>
		public void Close()
		{
			// close the table and the database
			if (_oleConnection != null)
			{
				_oleConnection.Close();
			}
		}

		/// <summary>
		/// private utility method to convert the values passed in to one row object that can be passed into
		/// the database. the counter is used to as the record id
		/// </summary>
		/// <param name="values">string[] containing columns to be updated in the database table</param>
		private static string ConvertColumnNameArrayToString(string[] values)
		{
			string returnRecord = string.Empty;

			if (values.Length > 0)
			{
				// create a return string builder
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append(values[0]);

				for (int i = 1; i < values.Length; i++)
					sb.AppendFormat(", {0}", values[i]);

				returnRecord = sb.ToString();
			}

			return returnRecord;
		}

		/// <summary>
		/// private utility method to convert the values passed in to one row object that can be passed into
		/// the database. the counter is used to as the record id
		/// </summary>
		/// <param name="values">string[] containing values to be updated in the database table</param>
		private static string ConvertRowArrayToString(string[] values)
		{
			string returnRecord = string.Empty;

			if (values.Length > 0)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Each value is right-trimmed and quote-doubled, and every column is written as a
				// text literal in table column order; a null element throws.
				sb.AppendFormat("'{0}'", values[0].TrimEnd().Replace("'", "''"));

				for (int i = 1; i < values.Length; i++)
				{
					string value = values[i].TrimEnd().Replace("'", "''");
					sb.AppendFormat(", '{0}'", value);
				}

				returnRecord = sb.ToString();
			}

			return returnRecord;
		}

		/// <summary>
		/// private method to create the sql for a select query
		/// </summary>
		private string BuildQueryString(string tableName, string[] columns, string filter, bool distinct)
		{
			StringBuilder sb = new StringBuilder();
			if (distinct == true)
				sb.Append("select distinct ");
			else
				sb.Append("select ");

			// build the SQL statemnet to create the column names for the SELECT
			if (columns == null)
			{
				// A null column list selects all columns, while an empty array yields "select
				// from", which is invalid SQL.
				sb.AppendFormat("{0} from {1} ", "*", tableName);
			}

			// list one or more columns were passed in for the select statement
			else
			{
				string columnNames = ConvertColumnNameArrayToString(columns);
				sb.AppendFormat("{0} from {1} ", columnNames, tableName);
			}

			// add the optional filter if it was passed in
			if (IsStringSet(filter))
				sb.AppendFormat("where {0}", filter);

			// return the newly constructed select statement to the caller to be executed
			return sb.ToString().Trim();
		}

		/// <summary>
		/// utility method to test of a string is set
		/// </summary>
		/// <param name="searchString"></param>
		/// <returns>bool
		private static bool IsStringSet(string searchString)
		{
			if ((searchString == null) || (String.Compare(searchString, string.Empty) == 0))
				return false;

			return true;
		}

		/// <summary>
		/// remove any single quotes that will cause the SQL statements to break
		/// </summary>
		/// <param name="text">text that may contain quotes</param>
		/// <returns></returns>
		private string FixQuotes(string text)
		{
			return text.Replace("'", "''");
		}
	}
}
