using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

using SAP.Connector;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Calls the SAP functions of the agent configuration through the proxy assembly that the
	/// configuration tool wrote for this agent (&lt;extensions directory&gt;\&lt;agent name&gt;.dll): one
	/// proxy method per function, with the structure and table types of its parameters.
	/// One function call is prepared at a time: InitializeBapi, then the parameter setters,
	/// InvokeBapi, and the parameter getters until the next InitializeBapi or ReleaseObjects.
	/// </summary>
	internal class SAPBindingAgent
	{
		private const string RETURN_PARAMETER = "RETURN";
		private const string RETURN_TYPE_FIELD = "TYPE";
		private const string RETURN_MESSAGE_FIELD = "MESSAGE";

		private string _connectionString;
		private Assembly _proxyAssembly;
		private Type _proxyType;
		private SAPClient _proxy;

		// The function being called: its proxy method, the arguments in method order, and the
		// argument index of each configured parameter by name.
		private MethodInfo _bapiMethod;
		private object[] _bapiArguments;
		private Hashtable _bapiParameterIndexes;

		/// <summary>
		/// Loads the agent's proxy assembly and logs on. A failed logon leaves the agent
		/// disconnected (IsConnected false) instead of throwing. The connection string is built
		/// here, so the caller may clear its password string afterwards.
		/// </summary>
		/// <param name="configParser">The agent configuration.</param>
		/// <param name="maInstanceName">Agent name; the proxy assembly is &lt;name&gt;.dll in the extensions directory.</param>
		/// <param name="connectTo">Application server host.</param>
		/// <param name="user">SAP user.</param>
		/// <param name="password">Password of the SAP user.</param>
		public SAPBindingAgent(SAPConfigurationParser configParser, string maInstanceName, string connectTo, string user, string password)
		{
			StringBuilder connectionString = new StringBuilder();
			connectionString.AppendFormat("ASHOST={0}", connectTo);
			AppendServerInfoValue(connectionString, "SYSNR", configParser.ServerInformation, SAPMAConstants.SAP_SYSTEM_NUMBER);
			AppendServerInfoValue(connectionString, "CLIENT", configParser.ServerInformation, SAPMAConstants.SAP_CLIENT);
			connectionString.AppendFormat(" USER={0} PASSWD={1} LANG=E", user, password);
			_connectionString = connectionString.ToString();

			string proxyPath = Path.Combine(Utils.ExtensionsDirectory, maInstanceName + ".dll");
			_proxyAssembly = Assembly.LoadFrom(proxyPath);
			foreach (Type type in _proxyAssembly.GetTypes())
			{
				if (type.IsSubclassOf(typeof(SAPClient)))
				{
					_proxyType = type;
					break;
				}
			}

			if (_proxyType == null)
			{
				throw new SAPAgentException(string.Format("The assembly '{0}' holds no SAP function proxy.", proxyPath));
			}

			Connect();
		}

		/// <summary>
		/// True while the agent holds an open logon.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return (_proxy != null) && (_proxy.Connection != null) && _proxy.Connection.IsOpen;
			}
		}

		/// <summary>
		/// Logs on with the agent's connection string. A logon that SAP refuses leaves the agent
		/// disconnected.
		/// </summary>
		public void Connect()
		{
			if (_proxy == null)
			{
				_proxy = (SAPClient)Activator.CreateInstance(_proxyType, new object[] { _connectionString });
			}

			Connection connection = Connection.GetConnection(_connectionString);
			try
			{
				connection.Open();
			}
			catch (RfcAbapException)
			{
				return;
			}

			_proxy.Connection = connection;
		}

		/// <summary>
		/// Drops the logon and the prepared call.
		/// </summary>
		public void Disconnect()
		{
			ReleaseObjects();
			if (_proxy != null)
			{
				_proxy.Connection = null;
				_proxy.Dispose();
				_proxy = null;
			}
		}

		/// <summary>
		/// Drops the prepared call and its parameter objects; the logon is kept.
		/// </summary>
		public void ReleaseObjects()
		{
			_bapiMethod = null;
			_bapiArguments = null;
			_bapiParameterIndexes = null;
		}

		/// <summary>
		/// Prepares a call of the function: finds its proxy method and gives every argument an
		/// empty value (a new structure or table, an empty string, zero). The configured
		/// parameters are bound by name to the proxy parameters of the same ABAP name.
		/// </summary>
		/// <param name="functionDef">Configured definition of the function.</param>
		/// <param name="aliasTable">The operation's alias table; parameter values are set afterwards through the setters.</param>
		public void InitializeBapi(FunctionDef functionDef, Hashtable aliasTable)
		{
			ReleaseObjects();

			MethodInfo bapiMethod = null;
			foreach (MethodInfo method in _proxyType.GetMethods())
			{
				RfcMethodAttribute rfcMethod = (RfcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(RfcMethodAttribute));
				if ((rfcMethod != null) && (string.Compare(rfcMethod.AbapName, functionDef.Name, true) == 0))
				{
					bapiMethod = method;
					break;
				}
			}

			if (bapiMethod == null)
			{
				throw new SAPAgentException(string.Format("Function '{0}' is not in the proxy assembly of this agent.", functionDef.Name));
			}

			ParameterInfo[] parameters = bapiMethod.GetParameters();
			object[] arguments = new object[parameters.Length];
			Hashtable abapIndexes = new Hashtable(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < parameters.Length; i++)
			{
				arguments[i] = CreateEmptyValue(GetParameterType(parameters[i]));
				abapIndexes[GetAbapName(parameters[i])] = i;
			}

			Hashtable parameterIndexes = new Hashtable(StringComparer.OrdinalIgnoreCase);
			foreach (FunctionParamDef paramDef in functionDef.Parameters)
			{
				if (abapIndexes.Contains(paramDef.Name))
				{
					parameterIndexes[paramDef.Name] = abapIndexes[paramDef.Name];
				}
			}

			_bapiMethod = bapiMethod;
			_bapiArguments = arguments;
			_bapiParameterIndexes = parameterIndexes;
		}

		/// <summary>
		/// Calls the prepared function; a RETURN message of type error raises SAPAgentException.
		/// </summary>
		public void InvokeBapi()
		{
			InvokeBapi(true, false);
		}

		/// <summary>
		/// Calls the prepared function. The OUT and INOUT values are kept for the getters.
		/// </summary>
		/// <param name="checkReturn">Whether a RETURN message of type error (TYPE "E") raises SAPAgentException with its text.</param>
		/// <param name="releaseObjects">Whether the call's parameter objects are dropped after the call.</param>
		public void InvokeBapi(bool checkReturn, bool releaseObjects)
		{
			try
			{
				_bapiMethod.Invoke(_proxy, _bapiArguments);
			}
			catch (TargetInvocationException invocationEx)
			{
				throw invocationEx.InnerException;
			}

			if (checkReturn)
			{
				CheckReturnMessages();
			}

			if (releaseObjects)
			{
				ReleaseObjects();
			}
		}

		/// <summary>
		/// Value of a parameter of the prepared call: a SAPTable, a SAPStructure or a string;
		/// null when the function has no such configured parameter.
		/// </summary>
		public object GetBapiParameterValue(string parameterName)
		{
			int index = GetParameterIndex(parameterName);
			if (index < 0)
			{
				return null;
			}

			return _bapiArguments[index];
		}

		/// <summary>
		/// Value of a field of a structure parameter (of the last row for a table parameter);
		/// null when there is no such parameter or row.
		/// </summary>
		public object GetBapiParameterValue(string parameterName, string fieldName)
		{
			object structure = GetParameterStructure(parameterName, false);
			if (structure == null)
			{
				return null;
			}

			return GetObjectPropertyValue(structure, fieldName);
		}

		/// <summary>
		/// Sets a parameter of the prepared call. A string is converted to the parameter's type;
		/// a structure or table object is passed as SetBapiParameterToObject does. A parameter the
		/// function does not have is ignored, since an operation's mappings serve all its
		/// functions.
		/// </summary>
		public void SetBapiParameterValue(string parameterName, object value)
		{
			if ((value is SAPStructure) || (value is SAPTable))
			{
				SetBapiParameterToObject(parameterName, value);
				return;
			}

			int index = GetParameterIndex(parameterName);
			if (index < 0)
			{
				return;
			}

			_bapiArguments[index] = ConvertValue(value, GetParameterType(_bapiMethod.GetParameters()[index]));
		}

		/// <summary>
		/// Sets a field of a structure parameter. For a table parameter a single value goes to its
		/// last row (added when the table is empty); a collection of values (a multi-valued
		/// attribute) adds one row per value. A parameter the function does not have is ignored.
		/// </summary>
		public void SetBapiParameterValue(string parameterName, string fieldName, object value)
		{
			if ((value is string) || (value == null))
			{
				object structure = GetParameterStructure(parameterName, true);
				if (structure != null)
				{
					SetObjectProperty(structure, fieldName, (string)value);
				}

				return;
			}

			int index = GetParameterIndex(parameterName);
			if (index < 0)
			{
				return;
			}

			SAPTable table = _bapiArguments[index] as SAPTable;
			foreach (object fieldValue in (IEnumerable)value)
			{
				if (table != null)
				{
					object row = table.CreateNewRow();
					SetObjectProperty(row, fieldName, fieldValue.ToString());
					((IList)table).Add(row);
				}
				else
				{
					SetObjectProperty(_bapiArguments[index], fieldName, fieldValue.ToString());
				}
			}
		}

		/// <summary>
		/// Passes a structure or table object as a parameter. A structure given for a table
		/// parameter is added to the table as a row. A parameter the function does not have is
		/// ignored.
		/// </summary>
		public void SetBapiParameterToObject(string parameterName, object value)
		{
			int index = GetParameterIndex(parameterName);
			if (index < 0)
			{
				return;
			}

			SAPTable table = _bapiArguments[index] as SAPTable;
			if ((table != null) && (value is SAPStructure))
			{
				((IList)table).Add(value);
			}
			else
			{
				_bapiArguments[index] = value;
			}
		}

		/// <summary>
		/// .NET type of a parameter of the prepared call (without by-reference); null when the
		/// function has no such configured parameter.
		/// </summary>
		public Type GetBapiParameterType(string parameterName)
		{
			int index = GetParameterIndex(parameterName);
			if (index < 0)
			{
				return null;
			}

			return GetParameterType(_bapiMethod.GetParameters()[index]);
		}

		/// <summary>
		/// Name of the .NET type of a parameter, as CreateSapObject takes it.
		/// </summary>
		public string GetBapiParameterTypeName(string parameterName)
		{
			Type parameterType = GetBapiParameterType(parameterName);
			if (parameterType == null)
			{
				return null;
			}

			return parameterType.Name;
		}

		/// <summary>
		/// Creates an empty structure or table of the proxy assembly by its name, e.g. "BAPIADDR3"
		/// or "BAPIRET2Table".
		/// </summary>
		public object CreateSapObject(string typeName)
		{
			Type sapType = _proxyAssembly.GetType(string.Format("{0}.{1}", _proxyType.Namespace, typeName), false, true);
			if (sapType == null)
			{
				throw new SAPAgentException(string.Format("Structure or table '{0}' is not in the proxy assembly of this agent.", typeName));
			}

			return Activator.CreateInstance(sapType);
		}

		/// <summary>
		/// Adds the structures to the table as rows.
		/// </summary>
		public void AddInfotypesToTable(SAPTable table, object[] rows)
		{
			foreach (object row in rows)
			{
				((IList)table).Add(row);
			}
		}

		/// <summary>
		/// Writes a structure or table as one line of XML: the type name as element, one child
		/// element per field (ABAP name), and for a table one child element per row.
		/// Example: &lt;BAPIADDR3&gt;&lt;FIRSTNAME&gt;Alice&lt;/FIRSTNAME&gt;...&lt;/BAPIADDR3&gt;.
		/// </summary>
		public string SerializeSapObject(object sapObject)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			WriteSapObject(writer, sapObject);
			writer.Flush();
			return text.ToString();
		}

		/// <summary>
		/// Reads a structure or table of the given type from the XML that SerializeSapObject wrote.
		/// </summary>
		public object DeSerializeSapObject(string serializedObject, Type objectType)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(serializedObject);
			return ReadSapObject(document.DocumentElement, objectType);
		}

		/// <summary>
		/// Whether the text is XML as SerializeSapObject writes it.
		/// </summary>
		public bool IsSerializedString(string text)
		{
			if ((text == null) || (text.TrimStart().StartsWith("<") == false))
			{
				return false;
			}

			try
			{
				new XmlDocument().LoadXml(text);
				return true;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		/// <summary>
		/// Value of a string property of the object; empty when the object is null or has no such
		/// property.
		/// </summary>
		public string GetObjectPropertyValue(object target, string propertyName)
		{
			if (target == null)
			{
				return string.Empty;
			}

			return SAPMAUtils.GetObjectProperty(target, propertyName);
		}

		/// <summary>
		/// Sets a property of the object from a string, converted to the property's type. A
		/// property the object does not have is ignored, as GetObjectPropertyValue reads it as
		/// empty.
		/// </summary>
		public void SetObjectProperty(object target, string propertyName, string value)
		{
			PropertyInfo property = target.GetType().GetProperty(propertyName);
			if (property != null)
			{
				property.SetValue(target, ConvertValue(value, property.PropertyType), null);
			}
		}

		/// <summary>
		/// Adds " KEY=value" for a serverInfo element of the configuration that has a value.
		/// </summary>
		private static void AppendServerInfoValue(StringBuilder connectionString, string key, ServerInfo serverInfo, string serverInfoName)
		{
			if (serverInfo == null)
			{
				return;
			}

			ServerInfoElement element = serverInfo.ServerInfoElements[serverInfoName] as ServerInfoElement;
			if ((element != null) && (element[SAPMAConstants.VALUE] != null))
			{
				connectionString.AppendFormat(" {0}={1}", key, element[SAPMAConstants.VALUE]);
			}
		}

		/// <summary>
		/// Raises SAPAgentException for the first RETURN message (structure or table rows) of type
		/// error.
		/// </summary>
		private void CheckReturnMessages()
		{
			int index = -1;
			ParameterInfo[] parameters = _bapiMethod.GetParameters();
			for (int i = 0; i < parameters.Length; i++)
			{
				if (string.Compare(GetAbapName(parameters[i]), RETURN_PARAMETER, true) == 0)
				{
					index = i;
					break;
				}
			}

			if (index < 0)
			{
				return;
			}

			IEnumerable messages = _bapiArguments[index] as SAPTable;
			if (messages == null)
			{
				messages = new object[] { _bapiArguments[index] };
			}

			foreach (object message in messages)
			{
				if (string.Compare(GetObjectPropertyValue(message, RETURN_TYPE_FIELD).Trim(), SAPMAConstants.ERROR_TYPE, true) == 0)
				{
					throw new SAPAgentException(GetObjectPropertyValue(message, RETURN_MESSAGE_FIELD).Trim());
				}
			}
		}

		/// <summary>
		/// Argument index of a configured parameter of the prepared call; -1 when there is none.
		/// </summary>
		private int GetParameterIndex(string parameterName)
		{
			if ((_bapiParameterIndexes == null) || (_bapiParameterIndexes.Contains(parameterName) == false))
			{
				return -1;
			}

			return (int)_bapiParameterIndexes[parameterName];
		}

		/// <summary>
		/// The structure parameter, or the last row of the table parameter (added when the table
		/// is empty and addRow is set); null when there is none.
		/// </summary>
		private object GetParameterStructure(string parameterName, bool addRow)
		{
			object parameter = GetBapiParameterValue(parameterName);
			SAPTable table = parameter as SAPTable;
			if (table == null)
			{
				return parameter as SAPStructure;
			}

			if (table.Count == 0)
			{
				if (addRow == false)
				{
					return null;
				}

				((IList)table).Add(table.CreateNewRow());
			}

			return ((IList)table)[table.Count - 1];
		}

		private static string GetAbapName(ParameterInfo parameter)
		{
			RfcParameterAttribute rfcParameter = (RfcParameterAttribute)Attribute.GetCustomAttribute(parameter, typeof(RfcParameterAttribute));
			if (rfcParameter == null)
			{
				return parameter.Name;
			}

			return rfcParameter.AbapName;
		}

		private static Type GetParameterType(ParameterInfo parameter)
		{
			Type parameterType = parameter.ParameterType;
			if (parameterType.IsByRef)
			{
				return parameterType.GetElementType();
			}

			return parameterType;
		}

		/// <summary>
		/// A new structure or table, an empty string, or the default of a value type.
		/// </summary>
		private static object CreateEmptyValue(Type type)
		{
			if (type == typeof(string))
			{
				return string.Empty;
			}

			if (type.IsValueType || typeof(SAPStructure).IsAssignableFrom(type) || typeof(SAPTable).IsAssignableFrom(type))
			{
				return Activator.CreateInstance(type);
			}

			return null;
		}

		/// <summary>
		/// Converts a value to the type of a parameter or field; an empty value gives the empty
		/// value of that type.
		/// </summary>
		private static object ConvertValue(object value, Type type)
		{
			if ((value == null) || ((value is string) && ((string)value).Length == 0 && type != typeof(string)))
			{
				return CreateEmptyValue(type);
			}

			if (type.IsInstanceOfType(value))
			{
				return value;
			}

			return Convert.ChangeType(value, type);
		}

		/// <summary>
		/// Writes the object's element: fields of a structure, rows of a table.
		/// </summary>
		private static void WriteSapObject(XmlWriter writer, object sapObject)
		{
			writer.WriteStartElement(sapObject.GetType().Name);
			if (sapObject is SAPTable)
			{
				foreach (object row in (SAPTable)sapObject)
				{
					WriteSapObject(writer, row);
				}
			}
			else
			{
				foreach (PropertyInfo property in sapObject.GetType().GetProperties())
				{
					RfcFieldAttribute rfcField = (RfcFieldAttribute)Attribute.GetCustomAttribute(property, typeof(RfcFieldAttribute));
					if (rfcField != null)
					{
						writer.WriteElementString(rfcField.AbapName, Convert.ToString(property.GetValue(sapObject, null)));
					}
				}
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Creates an object of the type from its element: each child element of a structure sets
		/// the field of its ABAP name (the property of that name), each child element of a table is
		/// a row.
		/// </summary>
		private object ReadSapObject(XmlElement element, Type objectType)
		{
			object sapObject = Activator.CreateInstance(objectType);
			SAPTable table = sapObject as SAPTable;
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child is XmlElement)
				{
					if (table != null)
					{
						((IList)table).Add(ReadSapObject((XmlElement)child, table.GetElementType()));
					}
					else
					{
						SetObjectProperty(sapObject, child.Name, child.InnerText);
					}
				}
			}

			return sapObject;
		}
	}
}
