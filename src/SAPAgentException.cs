using System;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Raised by the binding agent when a called SAP function reports an error message.
	/// </summary>
	public class SAPAgentException : System.Exception
	{
		public SAPAgentException(string message) : base(message)
		{
		}
	}
}
