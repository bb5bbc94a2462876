using System.Collections;
using System.Collections.Generic;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Interface of one remote function: its parameters in interface order, and the exceptions it
	/// declares.
	/// </summary>
	public class ERPFunctionMetadata
	{
		private string _name;
		private List<ERPFunctionParameterMetadata> _parameters = new List<ERPFunctionParameterMetadata>();
		private ArrayList _exceptions = new ArrayList();

		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}

		public List<ERPFunctionParameterMetadata> Parameters
		{
			get {return _parameters;}
		}

		/// <summary>
		/// Holds SAPBapiException entries, one per declared exception.
		/// </summary>
		public ArrayList Exceptions
		{
			get {return _exceptions;}
		}
	}
}
