/*
 * Makes the collection of mesh feature sets enumerable from .NET through the standard COM
 * enumerator id.
 */
namespace Inventor
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [DefaultMember("Item"), CompilerGenerated, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("D6DB0745-4B18-4A22-8F03-DD12B0D444E0"), ComImport]
    public interface MeshFeatureSets : IEnumerable
    {
        /// <summary>
        /// foreach over this interface calls this member. DispId -4 fetches an IEnumVARIANT, and
        /// the custom marshaler presents it as an IEnumerator whose items arrive as objects that
        /// need casting.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
