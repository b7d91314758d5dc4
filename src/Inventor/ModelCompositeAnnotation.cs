/*
 * Combines a name with a definition object that holds the annotations grouped into this composite.
 * Both can be read and replaced through IDispatch.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, TypeIdentifier, Guid("6E94434B-5CEC-4CC5-AB2E-B37904E7264E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ModelCompositeAnnotation
    {
        /// <summary>
        /// Uses the same DispId as ModelAnnotation.Name, so dispatch by id treats both names alike.
        /// </summary>
        [DispId(0x5020C03)]
        string Name { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C03)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr), In] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C03)] set; }

        /// <summary>
        /// Setting this replaces the whole definition object. The individual annotations are
        /// reached through the definition, not through this interface.
        /// </summary>
        [DispId(0x5029001)]
        ModelCompositeAnnotationDefinition Definition { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5029001)] [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5029001)] set; }
    }
}
