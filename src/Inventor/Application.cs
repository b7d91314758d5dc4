/*
 * Declares the COM dispatch interface of the host application object, the entry point from which
 * its documents, active view, transaction manager, transient object factory, file options and
 * software version are reached. Callers also use it to set the window caption, visibility and
 * user-interface flags, and to end the session with Quit. Every member is a dispatch call into the
 * COM object, and the attributes only describe how arguments and results are marshalled.
 */
namespace Inventor
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// DefaultMember names Type, the member at dispatch id 0, which IDispatch treats as the
    /// object's default value.
    /// </summary>
    [ComImport, Guid("70109AA0-63C1-11D2-B78B-0060B0EC020B"), DefaultMember("Type"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier]
    public interface Application
    {
        [DispId(0)]
        ObjectTypeEnum Type { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0)] get; }

        /// <summary>
        /// Read-only navigation properties like this one return interface pointers, so each get
        /// hands back a further COM object to call into.
        /// </summary>
        [DispId(0x3000103)]
        Documents Documents { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000103)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3000134)]
        SoftwareVersion SoftwareVersion { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000134)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3000128)]
        TransactionManager TransactionManager { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000128)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3000139)]
        TransientObjects TransientObjects { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000139)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x300015d)]
        FileOptions FileOptions { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300015d)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3000106)]
        View ActiveView { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000106)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Quit is a method, not a property, so it carries the MethodImpl and DispId attributes
        /// directly instead of on accessors.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000109)]
        void Quit();

        /// <summary>
        /// The caption crosses the boundary as a BSTR in both directions and is converted to and
        /// from a .NET string by the marshaller.
        /// </summary>
        [DispId(0x300010a)]
        string Caption { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300010a)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300010a)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Visible, SilentOperation and ScreenUpdating are read/write flags with no explicit
        /// marshalling attribute, so the default COM marshalling for bool applies.
        /// </summary>
        [DispId(0x300010c)]
        bool Visible { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300010c)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300010c)] set; }

        [DispId(0x3000132)]
        bool SilentOperation { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000132)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x3000132)] set; }

        [DispId(0x300017c)]
        bool ScreenUpdating { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300017c)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x300017c)] set; }
    }
}
