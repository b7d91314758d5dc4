/*
 * Adapts a COM enumerator of model annotations so that .NET code can iterate it with foreach.
 */
namespace Inventor
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [DefaultMember("Item"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier, CompilerGenerated, Guid("8F656C43-9BFD-4BAE-AF23-A21067DDED8E")]
    public interface ModelAnnotationsEnumerator : IEnumerable
    {
        /// <summary>
        /// Requesting DispId -4 returns an IEnumVARIANT, which EnumeratorToEnumVariantMarshaler
        /// wraps as an IEnumerator. Its elements come back as objects to be cast to the annotation
        /// interface.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
