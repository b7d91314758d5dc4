/*
 * Declares a COM dispatch interface for a work surface with two read-only properties; the runtime
 * forwards each property read to the underlying COM object by its dispatch ID.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Inventor;

namespace Inventor{
    [ComImport()]
    [Guid("D136B45B-7B03-4027-9759-AECD06393300")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface WorkSurface {
        
        [DispId(83945223)]
        bool Suppressed {
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(83945223)]
            get;
        }
        
        [DispId(83945224)]
        SurfaceBodies SurfaceBodies {
            // The returned COM interface pointer is wrapped by the runtime and exposed as a
            // SurfaceBodies object.
            [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [DispId(83945224)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
