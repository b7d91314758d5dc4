/*
 * Declares the COM dispatch interface of an assembly's component definition, from which callers
 * reach its component occurrences, work axes, planes and points, representations manager, sketches
 * and model annotations. Every member is a read-only property returning a further interface, so
 * navigation proceeds by chaining gets from this object.
 */
namespace Inventor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("AA044AA1-D685-11D3-B7A0-0060B0F159EF"), TypeIdentifier]
    public interface AssemblyComponentDefinition
    {
        [DispId(0x4001134)]
        ComponentOccurrences Occurrences { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x4001134)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Document is typed as plain object and marshalled as IDispatch, so a caller needs to cast
        /// it to a document interface such as AssemblyDocument to use typed members.
        /// </summary>
        [DispId(0x4001136)]
        object Document { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x4001136)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        /// <summary>
        /// The work-geometry, representation, sketch and annotation properties use the 0x6000xxx
        /// dispatch range while Occurrences and Document use 0x4001xxx; each id must match the
        /// host's type library exactly.
        /// </summary>
        [DispId(0x6000209)]
        WorkAxes WorkAxes { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x6000209)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x6000208)]
        WorkPlanes WorkPlanes { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x6000208)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x600020a)]
        WorkPoints WorkPoints { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x600020a)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x6000215)]
        RepresentationsManager RepresentationsManager { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x6000215)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x600021c)]
        PlanarSketches Sketches { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x600021c)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x6000230)]
        ModelAnnotations ModelAnnotations { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x6000230)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
