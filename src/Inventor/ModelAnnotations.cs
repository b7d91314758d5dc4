/*
 * Lets foreach run over a collection of model annotations by adapting the COM enumerator to
 * IEnumerator.
 */
namespace Inventor
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier, DefaultMember("Item"), CompilerGenerated, Guid("9789E1AC-1767-4225-96DD-FD06F614AD59")]
    public interface ModelAnnotations : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the IDispatch enumerator id. The marshaler converts the IEnumVARIANT it
        /// yields into an IEnumerator, and `new` makes this the GetEnumerator that callers of the
        /// interface bind to.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
