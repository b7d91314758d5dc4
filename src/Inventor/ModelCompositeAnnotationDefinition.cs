/*
 * Lists the annotations in a composite and exposes a separate base annotation; both properties are
 * read-only.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, CompilerGenerated, Guid("F874F2B3-E7C0-434A-BC00-DE5E1B687452"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ModelCompositeAnnotationDefinition
    {
        /// <summary>
        /// Returns an enumerator object that callers walk with foreach, not an array.
        /// </summary>
        [DispId(0x5022C04)]
        ModelAnnotationsEnumerator Annotations { [DispId(0x5022C04), MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Returned as a full ModelAnnotation, so its name, visibility and geometry methods are
        /// available directly.
        /// </summary>
        [DispId(0x5022C05)]
        ModelAnnotation BaseAnnotation { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022C05)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
