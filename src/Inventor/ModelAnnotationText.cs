/*
 * Exposes the text of a model annotation as a single read-only BSTR property.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier, CompilerGenerated, Guid("B513304D-05B5-4DD7-AA23-E4BF2F120406")]
    public interface ModelAnnotationText
    {
        /// <summary>
        /// No setter is declared, so the text cannot be changed through this interface.
        /// </summary>
        [DispId(0x5022702)]
        string Text { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022702)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
