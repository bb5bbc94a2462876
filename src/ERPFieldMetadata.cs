/*
 * Holds one structure field's description as plain get and set properties: name, ERP type,
 * decimals, and a length and offset for each of two layouts. The class does no checks and never
 * computes one layout's pair from the other's.
 */
namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// One field of a structure. Length and Offset are single-byte, Length2 and Offset2
	/// double-byte.
	/// </summary>
	public class ERPFieldMetadata
	{
		private string _name;
		private ERPMetadataStructureType _erpType;
		private int _length;
		private int _length2;
		private int _decimals;
		private int _offset;
		private int _offset2;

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

		public int Decimals
		{
			get {return _decimals;}
			set {_decimals = value;}
		}

		public int Offset
		{
			get {return _offset;}
			set {_offset = value;}
		}

		public int Offset2
		{
			get {return _offset2;}
			set {_offset2 = value;}
		}
	}
}
