/*
 * Declares the COM dispatch interface of an assembly document, exposing its display and file
 * names, views, property sets, object visibility settings and the component definition holding the
 * assembly's contents. Occurrences and work geometry are reached through ComponentDefinition,
 * whose interface is declared in AssemblyComponentDefinition.
 */
namespace Inventor
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// DefaultMember points at Type, the member at dispatch id 0, so a default-member access on the
    /// object yields its object type.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("29F0D465-C114-11D2-B77F-0060B0F159EF"), TypeIdentifier, DefaultMember("Type")]
    public interface AssemblyDocument
    {
        [DispId(0)]
        ObjectTypeEnum Type { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0)] get; }

        [DispId(0x3000201)]
        string DisplayName { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000201)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000201)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// DisplayName and FullFileName are both settable and pass their strings as BSTRs in each
        /// direction.
        /// </summary>
        [DispId(0x3000202)]
        string FullFileName { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000202)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000202)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x3000204)]
        Views Views { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000204)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x300021f)]
        PropertySets PropertySets { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300021f)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// ComponentDefinition is read-only; changes to the assembly's contents are made through
        /// the returned definition object, not by replacing it.
        /// </summary>
        [DispId(0x6000102)]
        AssemblyComponentDefinition ComponentDefinition { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x6000102)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x600010e)]
        ObjectVisibility ObjectVisibility { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x600010e)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
