/*
 * Lets managed code walk mesh feature entities with foreach by turning the COM object's enumerator
 * into a .NET IEnumerator.
 */
namespace Inventor
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("5F093D38-605F-42A2-B2D3-38E4A16353F1"), DefaultMember("Item"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface MeshFeatureEntitiesEnumerator : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard IDispatch id for a new enumerator. The custom marshaler wraps
        /// the returned IEnumVARIANT as an IEnumerator, and `new` hides the inherited IEnumerable
        /// method so that this one is bound.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        new IEnumerator GetEnumerator();
    }
}
