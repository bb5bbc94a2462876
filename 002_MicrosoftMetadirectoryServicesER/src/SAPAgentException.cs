using System;
using System.Runtime.Serialization;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Exception raised by the binding agent when an SAP function reports an error.
	/// </summary>
	[Serializable]
	public class SAPAgentException : System.Exception
	{
		public SAPAgentException() : base()
		{
		}

		public SAPAgentException(string message) : base(message)
		{
		}

		public SAPAgentException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected SAPAgentException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
