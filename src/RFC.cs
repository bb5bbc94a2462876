/*
 * Declares data classes that describe four SAP RFC structures and typed tables for three of them
 * (RFCFUNC, RFC_FIELDS, RFC_FUNINT), for use with SAP.Connector and XmlSerializer. Each structure
 * class derives from SAPStructure and pairs one private field with one property per ABAP field.
 * Each property's RfcField attribute gives its ABAP name, its type, and a length and offset in two
 * layouts: Length/Offset and Length2/Offset2. Each table class derives from SAPTable and wraps the
 * inherited List with members typed to its row class. No state is shared between classes, and no
 * call order is needed.
 */
using System;
using System.Xml.Serialization;
using SAP.Connector;

namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// The totals match the end of the last field: RFCSI_RESV starts at 188 with Length 12, giving
    /// 200, and in the second layout 376 + 24 gives 400. Every field here is CHAR, so each Length2
    /// and Offset2 is exactly twice its Length and Offset.
    /// </summary>
    [Serializable]
    [RfcStructure(AbapName = "RFCSI", Length = 200, Length2 = 400)]
	public class RFCSI : SAPStructure
	{
		/// <summary>
		/// Each offset is the previous field's offset plus its length. RFCPROTO covers 0 to 2, so
		/// RFCCHARTYP starts at 3, or 6 in the second layout. Resizing, adding or removing a field
		/// means moving every later Offset, every later Offset2 and both totals.
		/// </summary>
		private string _Rfcproto;
		/// <summary>
		/// The XmlElement name repeats the AbapName, so serialized XML uses the same upper-case
		/// names as the RFC layout. Unqualified writes these elements without a namespace.
		/// </summary>
		[XmlElement("RFCPROTO", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCPROTO", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Length2 = 6, Offset = 0, Offset2 = 0)]
		public string Rfcproto
		{
			// The accessors only store and return the value; nothing here trims it or holds it to
			// the field's Length of 3.
			get{return _Rfcproto;}
			set {_Rfcproto = value;}
		}
		private string _Rfcchartyp;
		[XmlElement("RFCCHARTYP", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCCHARTYP", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 4, Length2 = 8, Offset = 3, Offset2 = 6)]
		public string Rfcchartyp
		{
			get{return _Rfcchartyp;}
			set {_Rfcchartyp = value;}
		}
		private string _Rfcinttyp;
		[XmlElement("RFCINTTYP", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCINTTYP", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Length2 = 6, Offset = 7, Offset2 = 14)]
		public string Rfcinttyp
		{
			get{return _Rfcinttyp;}
			set {_Rfcinttyp = value;}
		}
		private string _Rfcflotyp;
		[XmlElement("RFCFLOTYP", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCFLOTYP", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 3, Length2 = 6, Offset = 10, Offset2 = 20)]
		public string Rfcflotyp
		{
			get{return _Rfcflotyp;}
			set {_Rfcflotyp = value;}
		}
		/// <summary>
		/// RFCDEST is 32 long and starts at 13, so RFCHOST starts at 45 (13 + 32), or 90 in the
		/// second layout.
		/// </summary>
		private string _Rfcdest;
		[XmlElement("RFCDEST", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCDEST", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 32, Length2 = 64, Offset = 13, Offset2 = 26)]
		public string Rfcdest
		{
			get{return _Rfcdest;}
			set {_Rfcdest = value;}
		}
		private string _Rfchost;
		[XmlElement("RFCHOST", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCHOST", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Length2 = 16, Offset = 45, Offset2 = 90)]
		public string Rfchost
		{
			get{return _Rfchost;}
			set {_Rfchost = value;}
		}
		private string _Rfcsysid;
		[XmlElement("RFCSYSID", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCSYSID", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Length2 = 16, Offset = 53, Offset2 = 106)]
		public string Rfcsysid
		{
			get{return _Rfcsysid;}
			set {_Rfcsysid = value;}
		}
		private string _Rfcdatabs;
		[XmlElement("RFCDATABS", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCDATABS", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 8, Length2 = 16, Offset = 61, Offset2 = 122)]
		public string Rfcdatabs
		{
			get{return _Rfcdatabs;}
			set {_Rfcdatabs = value;}
		}
		private string _Rfcdbhost;
		[XmlElement("RFCDBHOST", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCDBHOST", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 32, Length2 = 64, Offset = 69, Offset2 = 138)]
		public string Rfcdbhost
		{
			get{return _Rfcdbhost;}
			set {_Rfcdbhost = value;}
		}
		/// <summary>
		/// RFCDBSYS starts at 101 because RFCDBHOST runs 32 from 69.
		/// </summary>
		private string _Rfcdbsys;
		[XmlElement("RFCDBSYS", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCDBSYS", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Length2 = 20, Offset = 101, Offset2 = 202)]
		public string Rfcdbsys
		{
			get{return _Rfcdbsys;}
			set {_Rfcdbsys = value;}
		}
		private string _Rfcsaprl;
		[XmlElement("RFCSAPRL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCSAPRL", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 4, Length2 = 8, Offset = 111, Offset2 = 222)]
		public string Rfcsaprl
		{
			get{return _Rfcsaprl;}
			set {_Rfcsaprl = value;}
		}
		private string _Rfcmach;
		[XmlElement("RFCMACH", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCMACH", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 5, Length2 = 10, Offset = 115, Offset2 = 230)]
		public string Rfcmach
		{
			get{return _Rfcmach;}
			set {_Rfcmach = value;}
		}
		private string _Rfcopsys;
		[XmlElement("RFCOPSYS", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCOPSYS", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 10, Length2 = 20, Offset = 120, Offset2 = 240)]
		public string Rfcopsys
		{
			get{return _Rfcopsys;}
			set {_Rfcopsys = value;}
		}
		private string _Rfctzone;
		[XmlElement("RFCTZONE", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCTZONE", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 6, Length2 = 12, Offset = 130, Offset2 = 260)]
		public string Rfctzone
		{
			get{return _Rfctzone;}
			set {_Rfctzone = value;}
		}
		/// <summary>
		/// RFCDAYST is a single character at 136 and takes 2 in the second layout, so RFCIPADDR
		/// follows at 137 and 274.
		/// </summary>
		private string _Rfcdayst;
		[XmlElement("RFCDAYST", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCDAYST", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 136, Offset2 = 272)]
		public string Rfcdayst
		{
			get{return _Rfcdayst;}
			set {_Rfcdayst = value;}
		}
		/// <summary>
		/// RFCIPADDR is 15 long, so RFCKERNRL begins at 152 (137 + 15).
		/// </summary>
		private string _Rfcipaddr;
		[XmlElement("RFCIPADDR", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCIPADDR", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 15, Length2 = 30, Offset = 137, Offset2 = 274)]
		public string Rfcipaddr
		{
			get{return _Rfcipaddr;}
			set {_Rfcipaddr = value;}
		}
		private string _Rfckernrl;
		[XmlElement("RFCKERNRL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCKERNRL", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 4, Length2 = 8, Offset = 152, Offset2 = 304)]
		public string Rfckernrl
		{
			get{return _Rfckernrl;}
			set {_Rfckernrl = value;}
		}
		private string _Rfchost2;
		[XmlElement("RFCHOST2", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCHOST2", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 32, Length2 = 64, Offset = 156, Offset2 = 312)]
		public string Rfchost2
		{
			get{return _Rfchost2;}
			set {_Rfchost2 = value;}
		}
		/// <summary>
		/// RFCSI_RESV fills positions 188 to 199, which closes the structure at exactly its Length
		/// of 200.
		/// </summary>
		private string _Rfcsi_Resv;
		[XmlElement("RFCSI_RESV", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "RFCSI_RESV", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 12, Length2 = 24, Offset = 188, Offset2 = 376)]
		public string Rfcsi_Resv
		{
			get{return _Rfcsi_Resv;}
			set {_Rfcsi_Resv = value;}
		}
	}

	/// <summary>
	/// RFC_FIELDS mixes CHAR and INT fields. CHAR lengths double in the second layout, but INT
	/// stays 4, so the two sets of offsets drift apart: POSITION is at 60 in one and 120 in the
	/// other. Its totals of 80 and 140 pass the end of its last field (77 and 138); both totals are
	/// multiples of 4.
	/// </summary>
	[Serializable]
    [RfcStructure(AbapName = "RFC_FIELDS", Length = 80, Length2 = 140)]
	public class RFC_FIELDS : SAPStructure
	{
		private string _Tabname;
		[RfcField(AbapName = "TABNAME", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Length2 = 60, Offset = 0, Offset2 = 0)]
		[XmlElement("TABNAME", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string Tabname
		{
			get{return _Tabname;}
			set {_Tabname = value;}
		}
		private string _Fieldname;
		[RfcField(AbapName = "FIELDNAME", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Length2 = 60, Offset = 30, Offset2 = 60)]
		[XmlElement("FIELDNAME", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string Fieldname
		{
			get{return _Fieldname;}
			set {_Fieldname = value;}
		}
		/// <summary>
		/// INT fields map to int rather than string and are 4 long in both layouts. POSITION,
		/// OFFSET, INTLENGTH and DECIMALS therefore fill 60 to 75 and 120 to 135.
		/// </summary>
		private int _Position;
		[RfcField(AbapName = "POSITION", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 60, Offset2 = 120)]
		[XmlElement("POSITION", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int Position
		{
			get{return _Position;}
			set {_Position = value;}
		}
		/// <summary>
		/// The property named Offset carries the structure's OFFSET data field. It is unrelated to
		/// the Offset argument of its own RfcField attribute, which is 64.
		/// </summary>
		private int _Offset;
		[RfcField(AbapName = "OFFSET", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 64, Offset2 = 124)]
		[XmlElement("OFFSET", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int Offset
		{
			get{return _Offset;}
			set {_Offset = value;}
		}
		private int _Intlength;
		[RfcField(AbapName = "INTLENGTH", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 68, Offset2 = 128)]
		[XmlElement("INTLENGTH", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int Intlength
		{
			get{return _Intlength;}
			set {_Intlength = value;}
		}
		private int _Decimals;
		[RfcField(AbapName = "DECIMALS", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 72, Offset2 = 132)]
		[XmlElement("DECIMALS", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int Decimals
		{
			get{return _Decimals;}
			set {_Decimals = value;}
		}
		/// <summary>
		/// EXID ends the field list at 76 + 1 = 77 and 136 + 2 = 138. No property covers the
		/// positions between there and the totals.
		/// </summary>
		private string _Exid;
		[RfcField(AbapName = "EXID", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 76, Offset2 = 136)]
		[XmlElement("EXID", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string Exid
		{
			get{return _Exid;}
			set {_Exid = value;}
		}
	}
	
	/// <summary>
	/// RFCFUNC is all CHAR and ends exactly at its totals. STEXT starts at 89 with Length 74,
	/// giving 163, and at 178 with Length2 148, giving 326.
	/// </summary>
	[Serializable]
    [RfcStructure(AbapName = "RFCFUNC", Length = 163, Length2 = 326)]
	public class RFCFUNC : SAPStructure
	{
		private string _Funcname;
		[XmlElement("FUNCNAME", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "FUNCNAME", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Length2 = 60, Offset = 0, Offset2 = 0)]
		public string Funcname
		{
			get{return _Funcname;}
			set {_Funcname = value;}
		}
		private string _Groupname;
		[XmlElement("GROUPNAME", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "GROUPNAME", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 26, Length2 = 52, Offset = 30, Offset2 = 60)]
		public string Groupname
		{
			get{return _Groupname;}
			set {_Groupname = value;}
		}
		private string _Appl;
		[XmlElement("APPL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "APPL", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 56, Offset2 = 112)]
		public string Appl
		{
			get{return _Appl;}
			set {_Appl = value;}
		}
		/// <summary>
		/// HOST starts at 57, after FUNCNAME (30), GROUPNAME (26) and APPL (1).
		/// </summary>
		private string _Host;
		[XmlElement("HOST", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "HOST", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 32, Length2 = 64, Offset = 57, Offset2 = 114)]
		public string Host
		{
			get{return _Host;}
			set {_Host = value;}
		}
		private string _Stext;
		[XmlElement("STEXT", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[RfcField(AbapName = "STEXT", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 74, Length2 = 148, Offset = 89, Offset2 = 178)]
		public string Stext
		{
			get{return _Stext;}
			set {_Stext = value;}
		}
	}

	/// <summary>
	/// RFC_FUNINT puts its four INT fields mid-record. EXID ends at 92 (184), so the INT fields
	/// span 92 to 107 (184 to 199). CHAR fields resume at 108 (200). The last field, OPTIONAL, ends
	/// at 209 and 402, below the totals of 212 and 404.
	/// </summary>
	[Serializable]
    [RfcStructure(AbapName = "RFC_FUNINT", Length = 212, Length2 = 404)]
    public class RFC_FUNINT : SAPStructure
    {
        /// <summary>
        /// PARAMCLASS is one character, so PARAMETER starts at 1, or at 2 in the second layout.
        /// </summary>
        private string _Paramclass;
        [RfcField(AbapName = "PARAMCLASS", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 0, Offset2 = 0)]
        [XmlElement("PARAMCLASS", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Paramclass
        {
            get { return _Paramclass; }
            set { _Paramclass = value; }
        }
        private string _Parameter;
        [RfcField(AbapName = "PARAMETER", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Length2 = 60, Offset = 1, Offset2 = 2)]
        [XmlElement("PARAMETER", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Parameter
        {
            get { return _Parameter; }
            set { _Parameter = value; }
        }
        private string _Tabname;
        [RfcField(AbapName = "TABNAME", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Length2 = 60, Offset = 31, Offset2 = 62)]
        [XmlElement("TABNAME", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Tabname
        {
            get { return _Tabname; }
            set { _Tabname = value; }
        }
        private string _Fieldname;
        [RfcField(AbapName = "FIELDNAME", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 30, Length2 = 60, Offset = 61, Offset2 = 122)]
        [XmlElement("FIELDNAME", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Fieldname
        {
            get { return _Fieldname; }
            set { _Fieldname = value; }
        }
        private string _Exid;
        [RfcField(AbapName = "EXID", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 91, Offset2 = 182)]
        [XmlElement("EXID", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Exid
        {
            get { return _Exid; }
            set { _Exid = value; }
        }
        /// <summary>
        /// POSITION begins right where EXID ends: 91 + 1 = 92, and in the second layout 182 + 2 =
        /// 184.
        /// </summary>
        private int _Position;
        [RfcField(AbapName = "POSITION", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 92, Offset2 = 184)]
        [XmlElement("POSITION", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Position
        {
            get { return _Position; }
            set { _Position = value; }
        }
        private int _Offset;
        [RfcField(AbapName = "OFFSET", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 96, Offset2 = 188)]
        [XmlElement("OFFSET", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Offset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }
        private int _Intlength;
        [RfcField(AbapName = "INTLENGTH", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 100, Offset2 = 192)]
        [XmlElement("INTLENGTH", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Intlength
        {
            get { return _Intlength; }
            set { _Intlength = value; }
        }
        private int _Decimals;
        [RfcField(AbapName = "DECIMALS", RfcType = RFCTYPE.RFCTYPE_INT, Length = 4, Length2 = 4, Offset = 104, Offset2 = 196)]
        [XmlElement("DECIMALS", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int Decimals
        {
            get { return _Decimals; }
            set { _Decimals = value; }
        }
        /// <summary>
        /// The RfcField and XmlElement names, not the property name, tie this property to the
        /// DEFAULT field in both the RFC layout and the XML.
        /// </summary>
        private string _Default0;
        [RfcField(AbapName = "DEFAULT", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 21, Length2 = 42, Offset = 108, Offset2 = 200)]
        [XmlElement("DEFAULT", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Default0
        {
            get { return _Default0; }
            set { _Default0 = value; }
        }
        /// <summary>
        /// PARAMTEXT starts at 129 = 108 + 21, and in the second layout at 242 = 200 + 42.
        /// </summary>
        private string _Paramtext;
        [RfcField(AbapName = "PARAMTEXT", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 79, Length2 = 158, Offset = 129, Offset2 = 242)]
        [XmlElement("PARAMTEXT", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Paramtext
        {
            get { return _Paramtext; }
            set { _Paramtext = value; }
        }
        /// <summary>
        /// As with DEFAULT, the attributes bind this property to OPTIONAL. It is the final field,
        /// at 208 and 400.
        /// </summary>
        private string _Optional0;
        [RfcField(AbapName = "OPTIONAL", RfcType = RFCTYPE.RFCTYPE_CHAR, Length = 1, Length2 = 2, Offset = 208, Offset2 = 400)]
        [XmlElement("OPTIONAL", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Optional0
        {
            get { return _Optional0; }
            set { _Optional0 = value; }
        }
	}

	/// <summary>
	/// Typed collection of RFCFUNC rows. Every member forwards to the inherited List and only adds
	/// the RFCFUNC parameter or return type.
	/// </summary>
	[Serializable]
	public class RFCFUNCTable : SAPTable
	{
		/// <summary>
		/// The getter casts each stored item to RFCFUNC. An item of another type put into List
		/// through the base class would make this cast throw InvalidCastException.
		/// </summary>
		public RFCFUNC this[int index]
		{
			get { return (RFCFUNC) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// GetElementType and CreateNewRow must both name RFCFUNC, the type the indexer casts to. A
		/// different type here would give rows that fail that cast.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RFCFUNC);
		}
		
		/// <summary>
		/// Each call builds a new empty row: its strings are null until set.
		/// </summary>
		public override object CreateNewRow()
		{
			return new RFCFUNC();
		}

        /// <summary>
        /// Returns whatever List.Add returns, which under the IList contract is the new item's
        /// position.
        /// </summary>
        public int Add(RFCFUNC value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// The index follows List's own bounds rules.
        /// </summary>
        public void Insert(int index, RFCFUNC value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// IndexOf, Contains and Remove find rows through List's own comparison of the stored
        /// objects.
        /// </summary>
        public int IndexOf(RFCFUNC value)
        {
            return List.IndexOf(value);
        }
        
        public bool Contains(RFCFUNC value)
        {
            return List.Contains(value);
        }
        
        public void Remove(RFCFUNC value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Copies the rows into the typed array starting at index. The array must have room for
        /// every row from that point.
        /// </summary>
        public void CopyTo(RFCFUNC[] array, int index)
        {
			List.CopyTo(array, index);
        
        }
	}

	/// <summary>
	/// Typed collection of RFC_FIELDS rows, built the same way as RFCFUNCTable: each member
	/// forwards to List.
	/// </summary>
	[Serializable]
	public class RFC_FIELDSTable : SAPTable
	{
		/// <summary>
		/// The getter casts to RFC_FIELDS, so only rows of that type can be read back through it.
		/// </summary>
		public RFC_FIELDS this[int index]
		{
			get { return (RFC_FIELDS) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Must stay in step with the indexer's cast and with CreateNewRow.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RFC_FIELDS);
		}
		
		/// <summary>
		/// Returns a fresh row whose four int fields start at 0 and whose strings start null.
		/// </summary>
		public override object CreateNewRow()
		{
			return new RFC_FIELDS();
		}

        /// <summary>
        /// Returns the position List.Add reports for the new row.
        /// </summary>
        public int Add(RFC_FIELDS value)
        {
            return (List.Add(value));
        }

        public void Insert(int index, RFC_FIELDS value)
        {
            List.Insert(index, value);
        }

        public int IndexOf(RFC_FIELDS value)
        {
            return List.IndexOf(value);
        }
        
        public bool Contains(RFC_FIELDS value)
        {
            return List.Contains(value);
        }
        
        public void Remove(RFC_FIELDS value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// The target array must hold every row from index onward.
        /// </summary>
        public void CopyTo(RFC_FIELDS[] array, int index)
        {
			List.CopyTo(array, index);
        
        }
	}

	/// <summary>
	/// Typed collection of RFC_FUNINT rows, following the same forwarding pattern as the other two
	/// tables.
	/// </summary>
	[Serializable]
	public class RFC_FUNINTTable : SAPTable
	{
		/// <summary>
		/// The getter casts to RFC_FUNINT; a stored item of any other type makes it throw
		/// InvalidCastException.
		/// </summary>
		public RFC_FUNINT this[int index]
		{
			get { return (RFC_FUNINT) List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Names the same row type the indexer casts to and that CreateNewRow builds.
		/// </summary>
		public override Type GetElementType()
		{
			return typeof(RFC_FUNINT);
		}

		/// <summary>
		/// Each call returns a new, unfilled RFC_FUNINT.
		/// </summary>
		public override object CreateNewRow()
		{
			return new RFC_FUNINT();
		}

        /// <summary>
        /// Returns the position reported by List.Add.
        /// </summary>
        public int Add(RFC_FUNINT value)
        {
            return (List.Add(value));
        }

        public void Insert(int index, RFC_FUNINT value)
        {
            List.Insert(index, value);
        }

        public int IndexOf(RFC_FUNINT value)
        {
            return List.IndexOf(value);
        }
        
        public bool Contains(RFC_FUNINT value)
        {
            return List.Contains(value);
        }
        
        public void Remove(RFC_FUNINT value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Fills the typed array from index onward; the array must be large enough for all rows.
        /// </summary>
        public void CopyTo(RFC_FUNINT[] array, int index)
        {
			List.CopyTo(array, index);
        
        }
	}
}
