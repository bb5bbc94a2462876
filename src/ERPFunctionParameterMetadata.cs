namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// One parameter of a remote function. Structure names the structure of a structure parameter
	/// and the row structure of a table parameter.
	/// </summary>
	public class ERPFunctionParameterMetadata
	{
		private string _name;
		private ERPMetadataStructureType _type;
		private ERPMetadataDirection _direction;
		private int _position;
		private int _length;
		private int _length2;
		private int _decimals;
		private bool _optional;
		private string _structure;

		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		public ERPMetadataStructureType Type
		{
			get {return _type;}
			set {_type = value;}
		}

		public ERPMetadataDirection Direction
		{
			get {return _direction;}
			set {_direction = value;}
		}

		public int Position
		{
			get {return _position;}
			set {_position = value;}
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

		public bool Optional
		{
			get {return _optional;}
			set {_optional = value;}
		}

		public string Structure
		{
			get {return _structure;}
			set {_structure = value;}
		}
	}
}
