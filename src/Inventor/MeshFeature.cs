/*
 * Represents a mesh feature with a name and a suppression flag, both of which can be changed, plus
 * a read-only enumerator over the mesh entities it holds.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("D2EB4CB2-4FC9-4E83-A9BE-71D86E1D5752"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface MeshFeature
    {
        /// <summary>
        /// The name crosses as a BSTR in both directions.
        /// </summary>
        [DispId(0x5028A01)]
        string Name { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028A01)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028A01)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x5028A06)]
        bool Suppressed { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028A06)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028A06)] set; }

        /// <summary>
        /// There is no setter, so the entities can only be walked, by iterating the returned
        /// enumerator with foreach.
        /// </summary>
        [DispId(0x5028A08)]
        MeshFeatureEntitiesEnumerator Entities { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5028A08)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
