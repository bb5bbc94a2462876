// Stand-in for the synchronization engine that loads the management agent (namespace
// Microsoft.MetadirectoryServices): the types SAPMA is called with, as plain classes that a
// host program (the example, the tests) creates; the host names an entry's multi-valued attributes
// as its schema declares them. The engine itself is not rebuilt.
using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices
{
	public enum ModificationType
	{
		Add,
		Replace,
		Delete
	}

	public enum ConnectionSecurityLevel
	{
		NotSecure
	}

	/// <summary>
	/// The host's folder settings: the host sets them before it creates the agent.
	/// </summary>
	public class MAUtils
	{
		public static string MAFolder = string.Empty;
	}

	public class Utils
	{
		public static string ExtensionsDirectory = string.Empty;
	}

	/// <summary>
	/// One value of an attribute.
	/// </summary>
	public class Value
	{
		private string _value;

		public Value(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}
	}

	public class ValueCollection : IEnumerable
	{
		private ArrayList _values = new ArrayList();

		public void Add(string value)
		{
			_values.Add(new Value(value));
		}

		public int Count
		{
			get { return _values.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _values.GetEnumerator();
		}
	}

	/// <summary>
	/// An attribute of a connector space entry; present once it holds a value.
	/// </summary>
	public class Attrib
	{
		private ValueCollection _values = new ValueCollection();
		private bool _multivalued;

		public Attrib(bool multivalued)
		{
			_multivalued = multivalued;
		}

		public bool IsPresent
		{
			get { return _values.Count > 0; }
		}

		/// <summary>
		/// As the entry's host declared the attribute; Values takes each of its values.
		/// </summary>
		public bool IsMultivalued
		{
			get { return _multivalued; }
		}

		public string Value
		{
			get
			{
				foreach (Value value in _values)
				{
					return value.ToString();
				}

				throw new AttributeNotPresentException();
			}
			set
			{
				_values = new ValueCollection();
				_values.Add(value);
			}
		}

		public ValueCollection Values
		{
			get { return _values; }
		}
	}

	/// <summary>
	/// A connector space entry: its object type and attributes by name; the attributes named
	/// when it is created are multi-valued.
	/// </summary>
	public class CSEntry
	{
		private string _objectType;
		private Hashtable _attributes = new Hashtable();
		private ArrayList _multivaluedAttributes;

		public CSEntry(string objectType, params string[] multivaluedAttributes)
		{
			_objectType = objectType;
			_multivaluedAttributes = new ArrayList(multivaluedAttributes);
		}

		public string ObjectType
		{
			get { return _objectType; }
		}

		public Attrib this[string attributeName]
		{
			get
			{
				Attrib attribute = (Attrib)_attributes[attributeName];
				if (attribute == null)
				{
					attribute = new Attrib(_multivaluedAttributes.Contains(attributeName));
					_attributes[attributeName] = attribute;
				}

				return attribute;
			}
		}
	}

	public class ConfigParameter
	{
		public readonly string Name;
		public readonly string Value;

		public ConfigParameter(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}

	public class ConfigParameterCollection : IEnumerable
	{
		private ArrayList _parameters = new ArrayList();

		public void Add(ConfigParameter parameter)
		{
			_parameters.Add(parameter);
		}

		public IEnumerator GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}
	}

	public class AttributeDescription
	{
		public readonly string Name;

		public AttributeDescription(string name)
		{
			Name = name;
		}
	}

	public class AttributeDescriptionCollection : IEnumerable
	{
		private ArrayList _attributes = new ArrayList();

		public IEnumerator GetEnumerator()
		{
			return _attributes.GetEnumerator();
		}
	}

	public class TypeDescription
	{
		public readonly string Name;
		public readonly AttributeDescriptionCollection Attributes = new AttributeDescriptionCollection();

		public TypeDescription(string name)
		{
			Name = name;
		}
	}

	public class TypeDescriptionCollection : IEnumerable
	{
		private ArrayList _types = new ArrayList();

		public void Add(TypeDescription type)
		{
			_types.Add(type);
		}

		public IEnumerator GetEnumerator()
		{
			return _types.GetEnumerator();
		}
	}

	public interface IMAExtensibleFileImport
	{
		void GenerateImportFile(string fileName, string connectTo, string user, string password, ConfigParameterCollection configParameters, bool fFullImport, TypeDescriptionCollection types, ref string customData);
	}

	public interface IMAExtensibleCallExport
	{
		void BeginExport(string connectTo, string user, string password, ConfigParameterCollection configParameters, TypeDescriptionCollection types);
		void ExportEntry(ModificationType modificationType, string[] changedAttributes, CSEntry csentry);
		void EndExport();
	}

	public interface IMAPasswordManagement
	{
		void BeginConnectionToServer(string connectTo, string user, string password);
		void EndConnectionToServer();
		ConnectionSecurityLevel GetConnectionSecurityLevel();
		void SetPassword(CSEntry csentry, string NewPassword);
		void ChangePassword(CSEntry csentry, string OldPassword, string NewPassword);
		void RequireChangePasswordOnNextLogin(CSEntry csentry, bool fRequireChangePasswordOnNextLogin);
	}

	public class ExtensibleExtensionException : Exception
	{
		public ExtensibleExtensionException(string message) : base(message) {}
	}

	public class ServerDownException : Exception
	{
		public ServerDownException(string message) : base(message) {}
	}

	public class AttributeNotPresentException : Exception
	{
		public AttributeNotPresentException() {}
		public AttributeNotPresentException(string attributeName) : base(attributeName) {}
	}

	public class UnexpectedDataException : Exception
	{
	}

	public class EntryExportException : Exception
	{
		public EntryExportException(string message) : base(message) {}
	}

	public class FatalEntryExportException : Exception
	{
		public FatalEntryExportException(string message) : base(message) {}
	}
}
