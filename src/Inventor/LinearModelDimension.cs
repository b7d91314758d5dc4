/*
 * Wraps a linear model dimension whose only member here is its definition object, which is read
 * and written as a COM interface pointer through IDispatch.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("7D6FF00B-9613-4E95-AA2F-484E089AAEA3"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LinearModelDimension
    {
        /// <summary>
        /// The getter and setter share one DispId, so replacing the definition is dispatched to the
        /// same member that reading it uses.
        /// </summary>
        [DispId(0x5020E01)]
        ModelDimensionDefinition Definition { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020E01)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020E01)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
    }
}
