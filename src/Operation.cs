using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// The operations of an object type, by name.
	/// </summary>
	public class Operations : NamedCollection
	{
		public Operation this[string name]
		{
			get
			{
				return (Operation)GetItem(name);
			}
		}
	}

	/// <summary>
	/// An operation: its steps (function references and names of other operations of the same
	/// object type, in document order) and the mappings between connector space attributes and
	/// aliases or structure fields.
	/// </summary>
	public class Operation
	{
		private OperationStepCollection _executionSteps = new OperationStepCollection();
		private CSAttributes _csAttributes = new CSAttributes();

		public OperationStepCollection ExecutionSteps
		{
			get
			{
				return _executionSteps;
			}
		}

		public CSAttributes CSAttributes
		{
			get
			{
				return _csAttributes;
			}
		}
	}

	/// <summary>
	/// The steps of an operation: <see cref="FunctionRef"/> objects and operation names (string).
	/// </summary>
	public class OperationStepCollection : ArrayList
	{
	}

	/// <summary>
	/// A call of a function within an operation. IsPresent and IsChanged are ';'-separated
	/// attribute lists that make an export call conditional.
	/// </summary>
	public class FunctionRef
	{
		private string _name;
		private string _isPresent;
		private string _isChanged;
		private Params _paramAssignments = new Params();

		public FunctionRef(string name, string isPresent, string isChanged)
		{
			_name = name;
			_isPresent = isPresent;
			_isChanged = isChanged;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public Params ParamAssignments
		{
			get
			{
				return _paramAssignments;
			}
		}

		public string IsPresent
		{
			get
			{
				return _isPresent;
			}
		}

		public string IsChanged
		{
			get
			{
				return _isChanged;
			}
		}
	}

	/// <summary>
	/// The parameter assignments of a function reference, by parameter name.
	/// </summary>
	public class Params : NamedCollection
	{
		public Param this[string name]
		{
			get
			{
				return (Param)GetItem(name);
			}
			set
			{
				SetItem(name, value);
			}
		}
	}

	/// <summary>
	/// A parameter assignment. Name is a parameter or "PARAMETER.FIELD". It carries a literal
	/// Value, or reads an alias (IsRef, from aliasRef), or names the alias that receives the
	/// result (alias), or builds a structure from ParamProperties.
	/// </summary>
	public class Param
	{
		private string _name;
		private string _value;
		private string _alias;
		private bool _isRef;
		private ParamProperties _paramProperties = new ParamProperties();

		public Param(string name, string value, string alias, bool isRef)
		{
			_name = name;
			_value = value;
			_alias = alias;
			_isRef = isRef;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public string Alias
		{
			get
			{
				return _alias;
			}
		}

		public bool IsRef
		{
			get
			{
				return _isRef;
			}
		}

		public ParamProperties ParamProperties
		{
			get
			{
				return _paramProperties;
			}
		}
	}

	/// <summary>
	/// The field settings of a structure parameter built from configuration.
	/// </summary>
	public class ParamProperties : CollectionBase
	{
		internal void Add(ParamProperty paramProperty)
		{
			List.Add(paramProperty);
		}
	}

	/// <summary>
	/// One field of a structure parameter: a literal value, or an alias to read (IsRef).
	/// </summary>
	public class ParamProperty
	{
		private string _structure;
		private string _field;
		private string _value;
		private string _alias;
		private bool _isRef;

		public ParamProperty(string structure, string field, string value, string alias, bool isRef)
		{
			_structure = structure;
			_field = field;
			_value = value;
			_alias = alias;
			_isRef = isRef;
		}

		public string Structure
		{
			get
			{
				return _structure;
			}
		}

		public string Field
		{
			get
			{
				return _field;
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
		}

		public string Alias
		{
			get
			{
				return _alias;
			}
		}

		public bool IsRef
		{
			get
			{
				return _isRef;
			}
		}
	}

	/// <summary>
	/// The attribute mappings of an operation, in document order.
	/// </summary>
	public class CSAttributes : CollectionBase
	{
		public void Add(CSAttribute attribute)
		{
			List.Add(attribute);
		}
	}

	/// <summary>
	/// Maps a connector space attribute ("type.attribute") to an alias (csAttributeFromAlias) or
	/// to a field of a structure (csAttributeFromStructure), optionally only for one SubType.
	/// </summary>
	public class CSAttribute
	{
		private string _name;
		private string _aliasName;
		private string _structureName;
		private string _structureFieldName;
		private string _subType;
		private bool _isStructureType;

		public CSAttribute(string name, string aliasName, string structureName, string structureFieldName, string subType, bool isStructureType)
		{
			_name = name;
			_aliasName = aliasName;
			_structureName = structureName;
			_structureFieldName = structureFieldName;
			_subType = subType;
			_isStructureType = isStructureType;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public string AliasName
		{
			get
			{
				return _aliasName;
			}
		}

		public string StructureName
		{
			get
			{
				return _structureName;
			}
		}

		public string StructureFieldName
		{
			get
			{
				return _structureFieldName;
			}
		}

		public string SubType
		{
			get
			{
				return _subType;
			}
		}

		public bool IsStructureType
		{
			get
			{
				return _isStructureType;
			}
		}
	}
}
