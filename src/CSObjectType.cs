using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// The object types of the agent configuration (csObjectTypes), by name.
	/// </summary>
	public class CSObjectTypes : NamedCollection
	{
		public CSObjectType this[string name]
		{
			get
			{
				return (CSObjectType)GetItem(name);
			}
		}
	}

	/// <summary>
	/// An object type: its anchor attribute, its schema attributes and the operations (full,
	/// delta, add, replace, delete, setpassword and sub-operations) that read or write it.
	/// </summary>
	public class CSObjectType
	{
		private string _name;
		private string _anchor;
		private Operations _operations = new Operations();
		private SchemaAttributes _schemaAttributes = new SchemaAttributes();

		public CSObjectType(string name, string anchor)
		{
			_name = name;
			_anchor = anchor;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public string Anchor
		{
			get
			{
				return _anchor;
			}
		}

		public Operations Operations
		{
			get
			{
				return _operations;
			}
		}

		public SchemaAttributes SchemaAttributes
		{
			get
			{
				return _schemaAttributes;
			}
		}
	}

	/// <summary>
	/// The schema attributes of an object type, by attribute name.
	/// </summary>
	public class SchemaAttributes : NamedCollection
	{
		public SchemaAttribute this[string name]
		{
			get
			{
				return (SchemaAttribute)GetItem(name);
			}
		}

		public bool Contains(string name)
		{
			return (GetItem(name) != null);
		}
	}

	/// <summary>
	/// A schema attribute of an object type.
	/// </summary>
	public class SchemaAttribute
	{
		private bool _isMultiValue;

		public SchemaAttribute(bool isMultiValue)
		{
			_isMultiValue = isMultiValue;
		}

		public bool IsMultiValue
		{
			get
			{
				return _isMultiValue;
			}
		}
	}
}
