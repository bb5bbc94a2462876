/*
 * Declares a managed view of a COM interface, identified by its GUID, through which a connection
 * string can be passed to Create. As a ComImport interface without an InterfaceType attribute, it
 * is treated as dual, so its members map to vtable slots in declaration order. The DONOTCALL_
 * members fill the slots that come before and after Create, so Create sits at the right position.
 */
namespace Microsoft.MetadirectoryServices.ERP {
using System.Runtime.InteropServices;

[System.Runtime.InteropServices.GuidAttribute("00000603-0000-0010-8000-00AA006D2EA4")]
[System.Runtime.InteropServices.ComImport()]
internal interface _Catalog {
    
    [System.Runtime.InteropServices.DispIdAttribute(0)]
    System.Object DONOTCALL_Tables { 
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(1)]
    System.Object DONOTCALL_ActiveConnection {
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        get;
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        set;
    }
    
    /// <summary>
    /// Shares DispId 1 with the ActiveConnection property but has its own vtable slot after that
    /// property's accessors, so moving it would shift every later slot, including Create.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1)]
    void DONOTCALL_let_ActiveConnection();
    
    [System.Runtime.InteropServices.DispIdAttribute(2)]
    System.Object DONOTCALL_Procedures { 
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(3)]
    System.Object DONOTCALL_Views { 
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(4)]
    System.Object DONOTCALL_Groups { 
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        get;
    }
    
    [System.Runtime.InteropServices.DispIdAttribute(5)]
    System.Object DONOTCALL_Users { 
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        get;
    }
    
    /// <summary>
    /// The argument is marshalled as a BSTR and the return value as a VARIANT.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(6)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
    System.Object Create([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ConnectString);
    
    [System.Runtime.InteropServices.DispIdAttribute(7)]
    void DONOTCALL_GetObjectOwner();
    
    [System.Runtime.InteropServices.DispIdAttribute(8)]
    void DONOTCALL_SetObjectOwner();
}
}
