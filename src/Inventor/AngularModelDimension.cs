/*
 * Declares a COM dispatch interface through which a model dimension's definition object can be
 * read or replaced.
 */
namespace Inventor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("1BFD9261-5C05-4BF4-9A9F-F5323F3C8E69"), TypeIdentifier]
    public interface AngularModelDimension
    {
        /// <summary>
        /// The getter and setter share dispatch id 0x5020e01, since an IDispatch property get and
        /// put address the same member id.
        /// </summary>
        [DispId(0x5020e01)]
        ModelDimensionDefinition Definition { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020e01)] [return: MarshalAs(UnmanagedType.Interface)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020e01)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }
    }
}
