/*
 * Describes a linear dimension by two geometry intents, each read and replaced through its own
 * IDispatch property.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("84385A0E-4B73-48FE-B948-CB83894F2E61"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LinearModelDimensionDefinition
    {
        /// <summary>
        /// The getter and setter share DispId 0x5021103, and the intent crosses as an interface
        /// pointer in both directions.
        /// </summary>
        [DispId(0x5021103)]
        GeometryIntent IntentOne { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5021103)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5021103)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        /// <summary>
        /// This property uses the next DispId, 0x5021104. Late-bound callers pick the intent by id,
        /// so swapping the two ids would make them read the wrong intent.
        /// </summary>
        [DispId(0x5021104)]
        GeometryIntent IntentTwo { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5021104)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5021104)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
    }
}
