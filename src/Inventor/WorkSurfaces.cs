/*
 * Declares the COM dispatch interface for a collection of work surfaces so .NET code can walk it
 * with foreach.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Inventor;

namespace Inventor{
    
    
    [ComImport()]
    [Guid("5987714B-D55A-4AED-8AE5-97C062EC1F68")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("Item")]
    [TypeIdentifier()]
    public interface WorkSurfaces : IEnumerable {
        
        /// <summary>
        /// Dispatch ID -4 is the standard COM new-enumerator member, and the custom marshaler turns
        /// the IEnumVARIANT it returns into a .NET IEnumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, " +
            "CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3" +
            "a")]
        new IEnumerator GetEnumerator();
    }
}
