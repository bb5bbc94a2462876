using System;
using System.Collections;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Definition of a remote function from the functions section of the agent configuration.
	/// </summary>
	public class FunctionDef
	{
		private string _name;
		private FunctionParamDefs _parameters = new FunctionParamDefs();

		public FunctionDef(string name)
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

		public FunctionParamDefs Parameters
		{
			get
			{
				return _parameters;
			}
		}
	}

	/// <summary>
	/// The parameters of a function, in document order.
	/// </summary>
	public class FunctionParamDefs : CollectionBase
	{
		public void Add(FunctionParamDef paramDef)
		{
			List.Add(paramDef);
		}
	}

	/// <summary>
	/// A parameter of a function. A structure or table parameter names its structure type
	/// (tables as "&lt;row&gt;Table"); any other parameter is a plain value, which an alias or a
	/// field name can stand for.
	/// </summary>
	public class FunctionParamDef
	{
		private string _name;
		private string _structureName;
		private bool _isPaginateSearch;

		public FunctionParamDef(string name, string structureName)
		{
			_name = name;
			_structureName = structureName;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Structure type of the parameter; empty for a plain value.
		/// </summary>
		public string StructureName
		{
			get
			{
				return _structureName;
			}
		}

		public bool IsStructure
		{
			get
			{
				return SAPMAUtils.IsStringSet(_structureName);
			}
		}

		public bool IsAliasType
		{
			get
			{
				return !IsStructure;
			}
		}

		/// <summary>
		/// True for the name-pattern parameter through which a full list is read in segments
		/// (paginated search).
		/// </summary>
		public bool IsPaginateSearch
		{
			get
			{
				return _isPaginateSearch;
			}
			set
			{
				_isPaginateSearch = value;
			}
		}
	}
}
