// Stand-in for the SAP .NET Connector (namespace SAP.Connector): the proxy base class SAPClient, the
// structure and table base classes, the Rfc* attributes and enums, Connection, SAPConnection and
// RfcAbapException, limited to the members the project calls. Calls go to the in-process stand-in
// SAP system in StandInSystem.cs.
using System;
using System.Collections;
using System.Reflection;

namespace SAP.Connector
{
	/// <summary>ABAP data types of parameters and fields. RFCTYPE_TABLE is another name for RFCTYPE_ITAB.</summary>
	public enum RFCTYPE
	{
		RFCTYPE_CHAR = 0,
		RFCTYPE_DATE = 1,
		RFCTYPE_BCD = 2,
		RFCTYPE_TIME = 3,
		RFCTYPE_BYTE = 4,
		RFCTYPE_ITAB = 5,
		RFCTYPE_NUM = 6,
		RFCTYPE_FLOAT = 7,
		RFCTYPE_INT = 8,
		RFCTYPE_INT2 = 9,
		RFCTYPE_INT1 = 10,
		RFCTYPE_STRUCTURE = 17,
		RFCTYPE_STRING = 29,
		RFCTYPE_XSTRING = 30,
		RFCTYPE_TABLE = RFCTYPE_ITAB,
	}

	/// <summary>Direction of a function parameter.</summary>
	public enum RFCINOUT
	{
		IN = 1,
		OUT = 2,
		INOUT = 3,
	}

	/// <summary>Marks a proxy method with the ABAP name of the function it calls.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RfcMethodAttribute : Attribute
	{
		private string _abapName;
		public RfcMethodAttribute() {}
		public string AbapName { get { return _abapName; } set { _abapName = value; } }
	}

	/// <summary>Describes one proxy method parameter as the ABAP function declares it.</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class RfcParameterAttribute : Attribute
	{
		private string _abapName;
		private RFCTYPE _rfcType;
		private bool _optional;
		private RFCINOUT _direction;
		private int _length;
		private int _length2;
		private int _decimals;
		private string _structure;
		public RfcParameterAttribute() {}
		public string AbapName { get { return _abapName; } set { _abapName = value; } }
		public RFCTYPE RfcType { get { return _rfcType; } set { _rfcType = value; } }
		public bool Optional { get { return _optional; } set { _optional = value; } }
		public RFCINOUT Direction { get { return _direction; } set { _direction = value; } }
		public int Length { get { return _length; } set { _length = value; } }
		public int Length2 { get { return _length2; } set { _length2 = value; } }
		public int Decimals { get { return _decimals; } set { _decimals = value; } }
		public string Structure { get { return _structure; } set { _structure = value; } }
	}

	/// <summary>Marks a proxy structure class with its ABAP structure name and lengths.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RfcStructureAttribute : Attribute
	{
		private string _abapName;
		private int _length;
		private int _length2;
		public RfcStructureAttribute() {}
		public string AbapName { get { return _abapName; } set { _abapName = value; } }
		public int Length { get { return _length; } set { _length = value; } }
		public int Length2 { get { return _length2; } set { _length2 = value; } }
	}

	/// <summary>Marks a property or field of a proxy structure with its ABAP field name and layout.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class RfcFieldAttribute : Attribute
	{
		private string _abapName;
		private RFCTYPE _rfcType;
		private int _length;
		private int _length2;
		private int _offset;
		private int _offset2;
		public RfcFieldAttribute() {}
		public string AbapName { get { return _abapName; } set { _abapName = value; } }
		public RFCTYPE RfcType { get { return _rfcType; } set { _rfcType = value; } }
		public int Length { get { return _length; } set { _length = value; } }
		public int Length2 { get { return _length2; } set { _length2 = value; } }
		public int Offset { get { return _offset; } set { _offset = value; } }
		public int Offset2 { get { return _offset2; } set { _offset2 = value; } }
	}

	/// <summary>Base class of proxy structures.</summary>
	[Serializable]
	public abstract class SAPStructure
	{
	}

	/// <summary>Base class of proxy tables: a list of rows of one structure type.</summary>
	[Serializable]
	public abstract class SAPTable : CollectionBase
	{
		public abstract Type GetElementType();
		public abstract object CreateNewRow();
	}

	/// <summary>An error raised by the called ABAP function (or an unknown function).</summary>
	[Serializable]
	public class RfcAbapException : Exception
	{
		public RfcAbapException(string message) : base(message) {}
	}
}
