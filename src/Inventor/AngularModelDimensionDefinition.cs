/*
 * Declares the COM dispatch interface for an angular dimension definition, exposing three geometry
 * intents that can each be read or replaced. Every call goes through IDispatch by the listed
 * dispatch ids, which must match the host's type library.
 */
namespace Inventor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("A765255E-0264-4316-9F81-F5B051281001"), TypeIdentifier]
    public interface AngularModelDimensionDefinition
    {
        /// <summary>
        /// The three intent properties use consecutive dispatch ids 0x5022103 to 0x5022105, and
        /// each accessor repeats its property's id so get and put reach the same member.
        /// </summary>
        [DispId(0x5022103)]
        GeometryIntent IntentOne { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022103)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022103)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x5022104)]
        GeometryIntent IntentTwo { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022104)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022104)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        [DispId(0x5022105)]
        GeometryIntent IntentThree { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022105)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5022105)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
    }
}
