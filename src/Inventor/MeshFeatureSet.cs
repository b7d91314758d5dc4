/*
 * Makes a mesh feature set enumerable from .NET by exposing the COM enumerator as an IEnumerator.
 */
namespace Inventor
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("8728FC5B-20DF-43CC-A845-F2BFA49163A1"), DefaultMember("Item"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface MeshFeatureSet : IEnumerable
    {
        /// <summary>
        /// DispId -4 asks the COM object for an IEnumVARIANT, which the
        /// EnumeratorToEnumVariantMarshaler adapts so foreach works. The `new` keyword replaces
        /// IEnumerable's own GetEnumerator for callers of this interface.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
