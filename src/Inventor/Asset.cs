/*
 * Declares a COM dispatch interface for an asset that can be walked with foreach through its
 * enumerator member.
 */
namespace Inventor
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("Item"), Guid("766A9447-A604-43C8-9393-2D2709837D1E"), TypeIdentifier]
    public interface Asset : IEnumerable
    {
        /// <summary>
        /// Dispatch id -4 is the standard new-enumerator member; the custom marshaler wraps the
        /// returned COM enumerator as a .NET IEnumerator, and new hides IEnumerable.GetEnumerator
        /// so this one is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
