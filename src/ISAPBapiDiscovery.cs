/*
 * Declares lookups of BAPI function and structure metadata by name, alongside a settable filter, a
 * read-only default filter and a settable application name.
 */
using System.Security.Permissions;


namespace Microsoft.MetadirectoryServices.ERP
{
    public interface ISAPBapiDiscovery
    {
        /// <summary>
        /// Each metadata lookup carries a link demand, so the immediate caller must hold
        /// unrestricted environment permission when its call is JIT-compiled.
        /// </summary>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        bool GetBapiMetadataInfo(string bapiName, out ERPFunctionMetadata funcInfo, out ERPStructureMetadata[] structureInfoList);
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        ERPFunctionMetadata GetBapiMetadataInfo(string bapiName);
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted=true)]
        ERPStructureMetadata GetStructureMetadataInfo(string structureName);
        string Filter { get; set; }
        string DefaultFilter { get; }
        string ApplicationName { get; set; }
    }
}
