// Stand-in for the ADOX Catalog COM class (Microsoft ADO Ext.): Create makes the empty database file
// that the Jet OLE DB stand-in (stubs/OleDb, over SQLite) then opens.
using System;
using System.IO;

namespace ADOX
{
	/// <summary>
	/// The catalog; only Create is called.
	/// </summary>
	internal class CatalogClass : Microsoft.MetadirectoryServices.ERP._Catalog
	{
		public object DONOTCALL_Tables
		{
			get { throw new NotSupportedException(); }
		}

		public object DONOTCALL_ActiveConnection
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public void DONOTCALL_let_ActiveConnection()
		{
			throw new NotSupportedException();
		}

		public object DONOTCALL_Procedures
		{
			get { throw new NotSupportedException(); }
		}

		public object DONOTCALL_Views
		{
			get { throw new NotSupportedException(); }
		}

		public object DONOTCALL_Groups
		{
			get { throw new NotSupportedException(); }
		}

		public object DONOTCALL_Users
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Makes the empty database file named by the connection string's Data Source; fails with an
		/// IOException if the file already exists, as ADOX does. An empty file is an empty SQLite
		/// database. Returns no connection (callers discard it).
		/// </summary>
		public object Create(string ConnectString)
		{
			foreach (string entry in ConnectString.Split(';'))
			{
				int equals = entry.IndexOf('=');
				if (equals > 0 && string.Compare(entry.Substring(0, equals).Trim(), "Data Source", true) == 0)
				{
					new FileStream(entry.Substring(equals + 1).Trim(), FileMode.CreateNew).Close();
					return null;
				}
			}

			throw new ArgumentException("No Data Source in the connection string");
		}

		public void DONOTCALL_GetObjectOwner()
		{
			throw new NotSupportedException();
		}

		public void DONOTCALL_SetObjectOwner()
		{
			throw new NotSupportedException();
		}
	}
}
