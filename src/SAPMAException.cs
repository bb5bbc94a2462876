/*
 * Serializable exception type for this management agent, thrown for example when password
 * generation exhausts its retries; each constructor passes its arguments straight to
 * System.Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.MetadirectoryServices.ERP
{
	/// <summary>
	/// Exception raised by the SAP management agent.
	/// </summary>
	[Serializable]
	public class SAPMAException : System.Exception
	{
		public SAPMAException() : base()
		{
		}

		public SAPMAException(string message) : base(message)
		{
		}

		public SAPMAException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data.
		/// </summary>
		protected SAPMAException(SerializationInfo info, StreamingContext context) : base( info, context)
		{
		}
	}
}
