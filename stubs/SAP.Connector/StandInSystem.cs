// Stand-in for the SAP system itself (a host program that is not rebuilt): a plain in-process system
// whose data (system info, structures, function interfaces, users) is the XML file
// $SAP_STANDIN_DIR/<ASHOST>.xml, re-read on every call and saved back when a user function changes it.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace SAP.Connector
{
	/// <summary>
	/// Answers RFC_SYSTEM_INFO, RFC_FUNCTION_SEARCH, RFC_GET_FUNCTION_INTERFACE and
	/// RFC_GET_STRUCTURE_DEFINITION from its declared data, and the BAPI_USER_* functions over its
	/// user store, which records when (UTC) each user was last created or changed, for
	/// Z_USER_GETLIST_CHANGED. Values cross as ABAP names: structures as Hashtables, tables as ArrayLists.
	/// </summary>
	internal class StandInSystem
	{
		/// <summary>ABAP type name in the data file to its EXID code and fixed length (0: declared length).</summary>
		private static readonly Hashtable Types = new Hashtable();
		static StandInSystem()
		{
			string[] table = { "CHAR", "C", "0", "NUMC", "N", "0", "INT", "I", "4", "INT2", "s", "2", "INT1", "b", "1",
				"DATE", "D", "8", "TIME", "T", "6", "DEC", "P", "0", "FLOAT", "F", "8", "RAW", "X", "0",
				"STRING", "g", "8", "XSTRING", "y", "8" };
			for (int i = 0; i < table.Length; i += 3)
				Types[table[i]] = new string[] { table[i + 1], table[i + 2] };
		}

		private string _path;
		private XmlDocument _data = new XmlDocument();

		private StandInSystem(string path)
		{
			_path = path;
			_data.Load(path);
		}

		/// <summary>Finds the system the connection string's ASHOST (else MSHOST) names and checks USER/PASSWD against its users.</summary>
		public static StandInSystem Logon(string connectionString)
		{
			Hashtable settings = new Hashtable();
			foreach (Match match in Regex.Matches(connectionString ?? string.Empty, @"(\w+)\s*=\s*(\S*)"))
				settings[match.Groups[1].Value.ToUpper()] = match.Groups[2].Value;
			settings["ASHOST"] = settings["ASHOST"] ?? settings["MSHOST"];
			string path = Path.Combine(Environment.GetEnvironmentVariable("SAP_STANDIN_DIR") ?? string.Empty, settings["ASHOST"] + ".xml");
			if (settings["ASHOST"] == null || !File.Exists(path))
				throw new RfcAbapException("Partner '" + settings["ASHOST"] + "' not reached: no system data file " + path);
			StandInSystem system = new StandInSystem(path);
			XmlElement user = system.FindUser((string)settings["USER"]);
			if (user == null || user.GetAttribute("PASSWORD") != (string)settings["PASSWD"])
				throw new RfcAbapException("Name or password is incorrect. Please re-enter (user '" + settings["USER"] + "')");
			return system;
		}

		/// <summary>Calls a function; returns its EXPORT and TABLES values by name.</summary>
		public Hashtable Call(string functionName, Hashtable imports)
		{
			_data.Load(_path);
			Hashtable result = new Hashtable();
			string userName = Text(imports["USERNAME"]).Trim().ToUpper();
			XmlElement user = FindUser(userName);
			ArrayList messages = new ArrayList();
			result["RETURN"] = messages;
			switch (functionName)
			{
				case "RFC_SYSTEM_INFO":
					Hashtable info = new Hashtable();
					// The export holds only the attributes that the data file's info element
					// declares, where a real system fills every field of its RFCSI structure.
					foreach (XmlAttribute attribute in _data.DocumentElement["info"].Attributes)
						info[attribute.Name] = attribute.Value;
					result["RFCSI_EXPORT"] = info;
					break;
				case "RFC_FUNCTION_SEARCH":
					ArrayList functions = new ArrayList();
					foreach (XmlElement function in _data.SelectNodes("/system/function"))
					{
						if (Like(function.GetAttribute("name"), Text(imports["FUNCNAME"])))
							functions.Add(Row("FUNCNAME", function.GetAttribute("name"), "GROUPNAME", function.GetAttribute("group"), "STEXT", function.GetAttribute("text")));
					}
					if (functions.Count == 0)
						throw new RfcAbapException("NO_FUNCTION_FOUND");
					result["FUNCTIONS"] = functions;
					break;
				case "RFC_GET_FUNCTION_INTERFACE":
					result["PARAMS"] = Interface(Text(imports["FUNCNAME"]).Trim());
					break;
				case "RFC_GET_STRUCTURE_DEFINITION":
					int tableLength;
					result["FIELDS"] = StructureDefinition(Text(imports["TABNAME"]).Trim(), out tableLength);
					result["TABLENGTH"] = tableLength;
					break;
				case "BAPI_USER_GETLIST":
				case "Z_USER_GETLIST_CHANGED":
					ArrayList list = new ArrayList();
					string pattern = Text(imports["USERNAME"]).Trim();
					string changedSince = Text(imports["CHANGED_SINCE"]).Trim();
					int maxRows = Convert.ToInt32(imports["MAX_ROWS"]);
					SortedList users = new SortedList(StringComparer.Ordinal);
					foreach (XmlElement stored in _data.SelectNodes("/system/user"))
						users[stored.GetAttribute("USERNAME")] = stored;
					foreach (XmlElement stored in users.Values)
					{
						if ((pattern.Length == 0 || Like(stored.GetAttribute("USERNAME"), pattern)) && (maxRows <= 0 || list.Count < maxRows)
							&& string.CompareOrdinal(stored.GetAttribute("CHANGED"), changedSince) >= 0)
							list.Add(Structure("BAPIUSNAME", Attributes(stored)));
					}
					result["USERLIST"] = list;
					result["ROWS"] = list.Count;
					break;
				case "BAPI_USER_GET_DETAIL":
					if (user == null)
						messages.Add(Message("E", "124", "User " + userName + " does not exist"));
					result["ADDRESS"] = Structure("BAPIADDR3", Attributes(user));
					ArrayList groups = new ArrayList();
					if (user != null)
					{
						foreach (XmlElement group in user.SelectNodes("actgroup"))
							groups.Add(Structure("BAPIAGR", Attributes(group)));
					}
					result["ACTIVITYGROUPS"] = groups;
					break;
				case "BAPI_USER_ACTGROUPS_ASSIGN":
					if (user == null)
					{
						messages.Add(Message("E", "124", "User " + userName + " does not exist"));
						break;
					}
					user.InnerXml = string.Empty;
					foreach (Hashtable row in (imports["ACTIVITYGROUPS"] as ArrayList) ?? new ArrayList())
						((XmlElement)user.AppendChild(_data.CreateElement("actgroup"))).SetAttribute("AGR_NAME", Text(row["AGR_NAME"]).Trim());
					ChangeUser(user, imports);
					messages.Add(Message("S", "048", "Activity groups of user " + userName + " assigned"));
					break;
				case "BAPI_USER_CREATE1":
					if (user != null)
					{
						messages.Add(Message("E", "224", "User " + userName + " already exists"));
						break;
					}
					user = (XmlElement)_data.DocumentElement.AppendChild(_data.CreateElement("user"));
					user.SetAttribute("USERNAME", userName);
					ChangeUser(user, imports);
					messages.Add(Message("S", "102", "User " + userName + " created"));
					break;
				case "BAPI_USER_CHANGE":
					if (user == null)
					{
						messages.Add(Message("E", "124", "User " + userName + " does not exist"));
						break;
					}
					// Every non-blank ADDRESS field and a non-blank password are written here. A
					// real BAPI_USER_CHANGE changes only the fields flagged in its ADDRESSX and
					// PASSWORDX parameters, which this stub ignores.
					ChangeUser(user, imports);
					messages.Add(Message("S", "039", "User " + userName + " changed"));
					break;
				case "BAPI_USER_DELETE":
					if (user == null)
					{
						messages.Add(Message("E", "124", "User " + userName + " does not exist"));
						break;
					}
					user.ParentNode.RemoveChild(user);
					_data.Save(_path);
					messages.Add(Message("S", "210", "User " + userName + " deleted"));
					break;
				default:
					throw new RfcAbapException("FU_NOT_FOUND: function module " + functionName + " does not exist");
			}
			return result;
		}

		/// <summary>Copies the non-blank ADDRESS fields and a non-blank PASSWORD onto the stored user, then saves.</summary>
		private void ChangeUser(XmlElement user, Hashtable imports)
		{
			Hashtable address = (imports["ADDRESS"] as Hashtable) ?? new Hashtable();
			foreach (DictionaryEntry field in address)
			{
				if (Text(field.Value).Trim().Length > 0)
					user.SetAttribute((string)field.Key, Text(field.Value).Trim());
			}
			if (imports["ADDRESS"] != null && Text(address["FULLNAME"]).Trim().Length == 0)
				user.SetAttribute("FULLNAME", (user.GetAttribute("FIRSTNAME") + " " + user.GetAttribute("LASTNAME")).Trim());
			string password = Text(((imports["PASSWORD"] as Hashtable) ?? new Hashtable())["BAPIPWD"]).Trim();
			if (password.Length > 0)
				user.SetAttribute("PASSWORD", password);
			user.SetAttribute("CHANGED", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
			_data.Save(_path);
		}

		/// <summary>One RFC_FUNINT row per declared parameter (I, E, T) and exception (X).</summary>
		private ArrayList Interface(string functionName)
		{
			XmlElement function = (XmlElement)_data.SelectSingleNode("/system/function[@name='" + functionName.Replace("'", "") + "']");
			if (function == null)
				throw new RfcAbapException("FU_NOT_FOUND: function module " + functionName + " does not exist");
			ArrayList rows = new ArrayList();
			int position = 0;
			foreach (XmlElement parameter in function.SelectNodes("param"))
			{
				string structure = parameter.GetAttribute("structure");
				string[] reference = parameter.GetAttribute("ref").Split('-');
				Hashtable row = Row("PARAMCLASS", parameter.GetAttribute("class"), "PARAMETER", parameter.GetAttribute("name"),
					"OPTIONAL", parameter.GetAttribute("optional") == "true" ? "X" : "");
				row["POSITION"] = ++position;
				if (structure.Length > 0)
				{
					int length;
					StructureDefinition(structure, out length);
					row["TABNAME"] = structure;
					row["EXID"] = parameter.GetAttribute("class") == "T" ? "h" : "u";
					row["INTLENGTH"] = length;
				}
				else
				{
					row["TABNAME"] = reference[0];
					row["FIELDNAME"] = reference[reference.Length - 1];
					row["EXID"] = TypeOf(parameter)[0];
					row["INTLENGTH"] = Length(parameter);
					row["DECIMALS"] = Number(parameter, "decimals");
				}
				rows.Add(row);
			}
			foreach (XmlElement exception in function.SelectNodes("exception"))
				rows.Add(Row("PARAMCLASS", "X", "PARAMETER", exception.GetAttribute("name"), "PARAMTEXT", exception.GetAttribute("text")));
			return rows;
		}

		/// <summary>RFC_FIELDS rows of a declared structure, with offsets; the total length comes out.</summary>
		private ArrayList StructureDefinition(string structureName, out int tableLength)
		{
			XmlElement structure = (XmlElement)_data.SelectSingleNode("/system/structure[@name='" + structureName.Replace("'", "") + "']");
			if (structure == null)
				throw new RfcAbapException("TABLE_NOT_ACTIVE: structure " + structureName + " does not exist");
			ArrayList rows = new ArrayList();
			tableLength = 0;
			foreach (XmlElement field in structure.SelectNodes("field"))
			{
				Hashtable row = Row("TABNAME", structureName, "FIELDNAME", field.GetAttribute("name"), "EXID", TypeOf(field)[0]);
				row["POSITION"] = rows.Count + 1;
				row["OFFSET"] = tableLength;
				row["INTLENGTH"] = Length(field);
				row["DECIMALS"] = Number(field, "decimals");
				tableLength += Length(field);
				rows.Add(row);
			}
			return rows;
		}

		/// <summary>A row of the named declared structure from the given values, cut to the field lengths; NUMC zero-padded.</summary>
		private Hashtable Structure(string structureName, Hashtable values)
		{
			Hashtable row = new Hashtable();
			foreach (XmlElement field in _data.SelectNodes("/system/structure[@name='" + structureName + "']/field"))
			{
				string value = Text(values[field.GetAttribute("name")]);
				int length = Length(field);
				value = value.Length > length ? value.Substring(0, length) : value;
				if (TypeOf(field)[0] == "N")
					row[field.GetAttribute("name")] = value.PadLeft(length, '0');
				else if (value.Length > 0)
					row[field.GetAttribute("name")] = value;
			}
			return row;
		}

		private static Hashtable Attributes(XmlElement user)
		{
			Hashtable values = new Hashtable();
			if (user != null)
			{
				foreach (XmlAttribute attribute in user.Attributes)
					values[attribute.Name] = attribute.Value;
			}
			return values;
		}

		private XmlElement FindUser(string userName)
		{
			foreach (XmlElement user in _data.SelectNodes("/system/user"))
			{
				if (string.Compare(user.GetAttribute("USERNAME"), (userName ?? string.Empty).Trim(), true) == 0)
					return user;
			}
			return null;
		}

		private static string[] TypeOf(XmlElement element)
		{
			string[] type = (string[])Types[element.GetAttribute("type").ToUpper()];
			if (type == null)
				throw new RfcAbapException("Unknown ABAP type '" + element.GetAttribute("type") + "' in the system data");
			return type;
		}

		private static int Length(XmlElement element)
		{
			int fixedLength = int.Parse(TypeOf(element)[1]);
			return fixedLength > 0 ? fixedLength : Number(element, "length");
		}

		private static int Number(XmlElement element, string attribute)
		{
			string value = element.GetAttribute(attribute);
			return value.Length == 0 ? 0 : int.Parse(value);
		}

		/// <summary>Matches a name against a pattern in which '*' stands for any characters.</summary>
		private static bool Like(string name, string pattern)
		{
			string expression = "^" + Regex.Escape(pattern.Trim().ToUpper()).Replace(@"\*", ".*") + "$";
			return Regex.IsMatch(name.ToUpper(), expression);
		}

		private Hashtable Message(string type, string number, string text)
		{
			return Structure("BAPIRET2", Row("TYPE", type, "ID", "01", "NUMBER", number, "MESSAGE", text));
		}

		private static Hashtable Row(params string[] namesAndValues)
		{
			Hashtable row = new Hashtable();
			for (int i = 0; i < namesAndValues.Length; i += 2)
				row[namesAndValues[i]] = namesAndValues[i + 1];
			return row;
		}

		private static string Text(object value)
		{
			return (value == null) ? string.Empty : Convert.ToString(value);
		}
	}
}
