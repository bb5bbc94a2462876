/*
 * Exception type for SAP BAPI errors whose constructors pass straight to Exception; the protected
 * serialization constructor with [Serializable] supports serializing instances.
 */
using System;
using System.Runtime.Serialization;

namespace Microsoft.MetadirectoryServices.ERP
{
    /// <summary>
    /// Summary description for SAPBapiException.
    /// </summary>
    [Serializable()]
    public class SAPBapiException : Exception
    {
        public SAPBapiException() : base() {}
        public SAPBapiException(String message) : base(message) {}
        public SAPBapiException(String message, Exception innerException) : base(message, innerException) {}
        protected SAPBapiException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
