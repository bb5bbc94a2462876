using System.Collections.Generic;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// A structure, or a table type ("&lt;row&gt;Table") whose single field names its row
	/// structure. Length is the single-byte and Length2 the double-byte size.
	/// </summary>
	public class ERPStructureMetadata
	{
		private string _name;
		private ERPMetadataStructureType _erpType;
		private int _length;
		private int _length2;
		private List<ERPFieldMetadata> _fields = new List<ERPFieldMetadata>();

		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		public ERPMetadataStructureType ERPType
		{
			get {return _erpType;}
			set {_erpType = value;}
		}

		public int Length
		{
			get {return _length;}
			set {_length = value;}
		}

		public int Length2
		{
			get {return _length2;}
			set {_length2 = value;}
		}

		public List<ERPFieldMetadata> Fields
		{
			get {return _fields;}
		}
	}
}
