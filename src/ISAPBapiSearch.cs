/*
 * Declares two searches, by BAPI name and by structure name, each returning an array of strings,
 * plus a read-only maximum row count.
 */
using System.Security.Permissions;

namespace Microsoft.MetadirectoryServices.ERP
{
    public interface ISAPBapiSearch
    {
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
        string[] SearchBapiByName(string bapiName);

        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
        string[] SearchBapiByStructureName(string structureName);

        int MaximumRowCount { get; }
    }
}
