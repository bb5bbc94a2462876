// Stand-in for the SAP .NET Connector's client side (SAPClient, Connection, SAPConnection): proxy calls
// are turned into ABAP-named values and sent to the in-process stand-in SAP system (StandInSystem.cs).
using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace SAP.Connector
{
	/// <summary>
	/// Base class of the function proxies. SAPInvoke reads the calling proxy method's RfcMethod and
	/// RfcParameter attributes, passes the IN and INOUT values by ABAP name and returns the OUT and
	/// INOUT values in parameter order, built with the proxy's own structure and table types.
	/// </summary>
	public class SAPClient : System.ComponentModel.Component
	{
		private string _connectionString;
		private Connection _connection;

		public SAPClient() {}

		public SAPClient(string connectionString)
		{
			_connectionString = connectionString;
		}

		public SAPClient(System.ComponentModel.IContainer container)
		{
			container.Add(this);
		}

		public Connection Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		protected object[] SAPInvoke(string methodName, object[] methodParamsIn)
		{
			MethodInfo method = null;
			foreach (MethodInfo candidate in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (candidate.Name == methodName && candidate.IsDefined(typeof(RfcMethodAttribute), true))
				{
					method = candidate;
					break;
				}
			}
			if (method == null)
				throw new MissingMethodException(GetType().FullName, methodName);

			if (_connection == null)
				_connection = Connection.GetConnection(_connectionString);

			string abapName = ((RfcMethodAttribute)method.GetCustomAttributes(typeof(RfcMethodAttribute), true)[0]).AbapName;
			ParameterInfo[] parameters = method.GetParameters();
			Hashtable imports = new Hashtable();
			int inIndex = 0;
			foreach (ParameterInfo parameter in parameters)
			{
				RfcParameterAttribute rfc = GetRfcParameter(parameter);
				if (rfc.Direction != RFCINOUT.OUT)
					imports[rfc.AbapName] = ToAbap(methodParamsIn[inIndex++]);
			}

			Hashtable exports = _connection.Call(abapName, imports);

			ArrayList results = new ArrayList();
			foreach (ParameterInfo parameter in parameters)
			{
				RfcParameterAttribute rfc = GetRfcParameter(parameter);
				if (rfc.Direction != RFCINOUT.IN)
				{
					Type type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
					results.Add(FromAbap(exports[rfc.AbapName], type, rfc.RfcType, rfc.Length));
				}
			}
			return results.ToArray();
		}

		private static RfcParameterAttribute GetRfcParameter(ParameterInfo parameter)
		{
			object[] attributes = parameter.GetCustomAttributes(typeof(RfcParameterAttribute), true);
			if (attributes.Length == 0)
				throw new InvalidOperationException("Parameter " + parameter.Name + " has no RfcParameter attribute.");
			return (RfcParameterAttribute)attributes[0];
		}

		/// <summary>Proxy value to the system's form: a structure becomes a Hashtable by ABAP field name, a table an ArrayList of them.</summary>
		private static object ToAbap(object value)
		{
			if (value is SAPTable)
			{
				ArrayList rows = new ArrayList();
				foreach (object row in (SAPTable)value)
					rows.Add(ToAbap(row));
				return rows;
			}
			if (value is SAPStructure)
			{
				Hashtable fields = new Hashtable();
				foreach (MemberInfo member in RfcMembers(value.GetType()))
				{
					RfcFieldAttribute rfc = (RfcFieldAttribute)member.GetCustomAttributes(typeof(RfcFieldAttribute), true)[0];
					fields[rfc.AbapName] = (member is PropertyInfo) ? ((PropertyInfo)member).GetValue(value, null) : ((FieldInfo)member).GetValue(value);
				}
				return fields;
			}
			return value;
		}

		/// <summary>
		/// System value to the proxy's type. CHAR values come without trailing blanks (the project's
		/// discovery code stores function, parameter and structure names as they come) and never null;
		/// NUMC values are zero-padded to their length. A value the system leaves unset is the type's
		/// initial value: zero, or for RAW its length of zero bytes.
		/// </summary>
		private static object FromAbap(object value, Type type, RFCTYPE rfcType, int length)
		{
			if (typeof(SAPTable).IsAssignableFrom(type))
			{
				SAPTable table = (SAPTable)Activator.CreateInstance(type);
				if (value != null)
				{
					foreach (Hashtable row in (ArrayList)value)
						((IList)table).Add(FromAbap(row, table.GetElementType(), RFCTYPE.RFCTYPE_STRUCTURE, 0));
				}
				return table;
			}
			if (typeof(SAPStructure).IsAssignableFrom(type))
			{
				object structure = Activator.CreateInstance(type);
				Hashtable fields = (value as Hashtable) ?? new Hashtable();
				foreach (MemberInfo member in RfcMembers(type))
				{
					RfcFieldAttribute rfc = (RfcFieldAttribute)member.GetCustomAttributes(typeof(RfcFieldAttribute), true)[0];
					if (member is PropertyInfo)
					{
						PropertyInfo property = (PropertyInfo)member;
						property.SetValue(structure, FromAbap(fields[rfc.AbapName], property.PropertyType, rfc.RfcType, rfc.Length), null);
					}
					else
					{
						FieldInfo field = (FieldInfo)member;
						field.SetValue(structure, FromAbap(fields[rfc.AbapName], field.FieldType, rfc.RfcType, rfc.Length));
					}
				}
				return structure;
			}
			if (type == typeof(string))
			{
				string text = (value == null) ? string.Empty : Convert.ToString(value);
				if (rfcType == RFCTYPE.RFCTYPE_NUM)
					return text.Trim().PadLeft(length, '0');
				return (rfcType == RFCTYPE.RFCTYPE_CHAR) ? text.TrimEnd(' ') : text;
			}
			if (value == null || (value is string && ((string)value).Trim().Length == 0))
				return type.IsValueType ? Activator.CreateInstance(type) : (type == typeof(byte[]) ? new byte[length] : null);
			return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
		}

		/// <summary>The properties and fields of a structure type that carry an RfcField attribute.</summary>
		private static ArrayList RfcMembers(Type type)
		{
			ArrayList members = new ArrayList();
			foreach (MemberInfo member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if ((member is PropertyInfo || member is FieldInfo) && member.IsDefined(typeof(RfcFieldAttribute), true))
					members.Add(member);
			}
			return members;
		}
	}

	/// <summary>A logon to the system the connection string names (ASHOST), opened on demand.</summary>
	public class Connection
	{
		private string _connectionString;
		private StandInSystem _system;

		private Connection(string connectionString)
		{
			_connectionString = connectionString;
		}

		public static Connection GetConnection(string connectionString)
		{
			return new Connection(connectionString);
		}

		public string ConnectionString
		{
			get { return _connectionString; }
		}

		public bool IsOpen
		{
			get { return _system != null; }
		}

		/// <summary>Throws RfcAbapException when the system's data file is missing or the user/password is wrong.</summary>
		public void Open()
		{
			_system = StandInSystem.Logon(_connectionString);
		}

		internal Hashtable Call(string functionName, Hashtable imports)
		{
			if (_system == null)
				Open();
			return _system.Call(functionName, imports);
		}
	}

	/// <summary>A connection that reads the partner system's attributes (RFC_SYSTEM_INFO) when opened.</summary>
	public class SAPConnection
	{
		private Connection _connection;
		private Hashtable _info = new Hashtable();

		public SAPConnection(string connectionString)
		{
			_connection = Connection.GetConnection(connectionString);
		}

		public void Open()
		{
			_connection.Open();
			_info = (Hashtable)_connection.Call("RFC_SYSTEM_INFO", new Hashtable())["RFCSI_EXPORT"];
		}

		public void Close()
		{
			_connection = Connection.GetConnection(_connection.ConnectionString);
		}

		public string SystemRelease { get { return Info("RFCSAPRL"); } }
		public string ApplicationServer { get { return Info("RFCHOST"); } }
		public string SystemID { get { return Info("RFCSYSID"); } }
		public string KernelRelease { get { return Info("RFCKERNRL"); } }
		public string OwnCodepage { get { return Info("RFCCHARTYP"); } }
		public string PartnerCodepage { get { return Info("RFCCHARTYP"); } }

		/// <summary>The .NET encoding of the partner's SAP code page (4110 UTF-8, 4103 UTF-16, otherwise 1100 Latin-1).</summary>
		public Encoding CodepageEncoding
		{
			get
			{
				switch (PartnerCodepage.Trim())
				{
					case "4110": return Encoding.UTF8;
					case "4103": return Encoding.Unicode;
					default: return Encoding.GetEncoding(28591);
				}
			}
		}

		private string Info(string field)
		{
			return Convert.ToString(_info[field]);
		}
	}
}
