/*
 * Gives a mesh entity's geometry as four read-only graphics objects: a coordinate set and a normal
 * set, each paired with its own index set.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("0466F7FE-1603-4F35-882C-B0B27E17E976")]
    public interface MeshFeatureEntity
    {
        [DispId(0x5028D01)]
        GraphicsCoordinateSet CoordinateSet { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028D01)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// This index set and NormalIndexSet share the type GraphicsIndexSet, so callers must
        /// choose them by property, not by type.
        /// </summary>
        [DispId(0x5028D02)]
        GraphicsIndexSet CoordinateIndexSet { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028D02)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x5028D05)]
        GraphicsNormalSet NormalSet { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028D05)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// This is the index set paired with NormalSet, reached through its own DispId, 0x5028D06.
        /// </summary>
        [DispId(0x5028D06)]
        GraphicsIndexSet NormalIndexSet { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028D06)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
