using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Definition of a SAP structure or table type from the structures section of the agent
	/// configuration. A table type, named "&lt;row&gt;Table", has one field whose ListOf names the
	/// row structure.
	/// </summary>
	public class StructureDef
	{
		private string _name;
		private FieldDefs _fields = new FieldDefs();

		public StructureDef(string name)
		{
			_name = name;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public FieldDefs Fields
		{
			get
			{
				return _fields;
			}
		}
	}

	/// <summary>
	/// A list of structure definitions.
	/// </summary>
	public class StructureDefs : CollectionBase
	{
		public void Add(StructureDef structureDef)
		{
			List.Add(structureDef);
		}
	}

	/// <summary>
	/// The fields of a structure, in document order.
	/// </summary>
	public class FieldDefs : CollectionBase
	{
		public FieldDef this[int index]
		{
			get
			{
				return (FieldDef)List[index];
			}
		}

		public void Add(FieldDef fieldDef)
		{
			List.Add(fieldDef);
		}
	}

	/// <summary>
	/// A field of a structure. ListOf is set only on the single field of a table type and names
	/// the structure of its rows.
	/// </summary>
	public class FieldDef
	{
		private string _name;
		private string _listOf;

		public FieldDef(string name, string listOf)
		{
			_name = name;
			_listOf = listOf;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public string ListOf
		{
			get
			{
				return _listOf;
			}
		}
	}
}
