/*
 * Describes a model annotation through IDispatch. It provides a reference key copied into a byte
 * array, display geometry and filled-area facets computed for a given camera, and its type, name,
 * visibility and owning tolerance feature. The geometry methods return each count as a separate
 * out integer next to its array.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, TypeIdentifier, Guid("089C1D07-A3A6-4649-B1C4-CE9DAB1D8BBE"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    public interface ModelAnnotation
    {
        /// <summary>
        /// The key travels both ways as a SAFEARRAY of VT_UI1. KeyContext is optional, and leaving
        /// it out in C# passes 0 because of DefaultParameterValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x7F000016)]
        void GetReferenceKey([In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)] ref byte[] ReferenceKey, [In, Optional, DefaultParameterValue(0), MarshalAs(UnmanagedType.I4)] int KeyContext);
        /// <summary>
        /// Takes the camera as input and returns everything through out parameters, so the caller
        /// supplies no arrays. Counts come back as plain ints beside SAFEARRAYs of VT_I4, VT_BOOL
        /// and VT_R8, which arrive as new managed arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C02)]
        void GetDisplayGeometry([In, MarshalAs(UnmanagedType.Interface)] Camera Camera, out int GroupCount, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] PolylinesPerGroup, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BOOL)] out bool[] FilledGroups, out int PolylineCount, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] PolylineLengths, out int VertexCount, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R8)] out double[] VertexCoordinates);
        /// <summary>
        /// Follows the same pattern as GetDisplayGeometry with two parallel groups of outputs, text
        /// and symbol. Each group has a vertex count, a facet count, an array of double coordinates
        /// and an array of int indices.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C06)]
        void GetFilledAreaFacetsInfo([In, MarshalAs(UnmanagedType.Interface)] Camera Camera, out int TextVertexCount, out int TextFacetCount, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R8)] out double[] TextVertexCoordinates, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] TextVertexIndices, out int SymbolVertexCount, out int SymbolFacetCount, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R8)] out double[] SymbolVertexCoordinates, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] SymbolVertexIndices);

        /// <summary>
        /// This read-only enum value is dispatched by id 0x7F000003, a different range from the
        /// annotation-specific members below.
        /// </summary>
        [DispId(0x7F000003)]
        ObjectTypeEnum Type { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x7F000003)] get; }

        /// <summary>
        /// Shares DispId 0x5020C03 with ModelCompositeAnnotation.Name, so a late-bound call by that
        /// id reaches the name on either object.
        /// </summary>
        [DispId(0x5020C03)]
        string Name { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C03)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C03)] set; }

        /// <summary>
        /// The getter and setter share DispId 0x5020C05, so hiding and showing go through one
        /// dispatch member.
        /// </summary>
        [DispId(0x5020C05)]
        bool Visible { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C05)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C05)] set; }

        /// <summary>
        /// Read-only; the owning tolerance feature comes back as an interface pointer.
        /// </summary>
        [DispId(0x5020C0A)]
        ModelToleranceFeature OwnedByToleranceFeature { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x5020C0A)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
