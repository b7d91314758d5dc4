namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Every call crosses into the host through IDispatch, so reading many cells one at a time
    /// costs one call per cell.
    /// </summary>
    [CompilerGenerated, ComImport, TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("CB69F171-558E-11D3-B793-0060B0F159EF")]
    public interface Matrix
    {
        /// <summary>
        /// All cells come back in one SAFEARRAY of doubles, which is cheaper than reading them one
        /// by one through the Cell indexer. It has no DispId here, so the call is bound by its name:
        /// DispId 0 would be the default member.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        void GetMatrixData([In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R8)] ref double[] Cells);
        /// <summary>
        /// IndexerName makes the property appear to COM as Cell, and each read or write costs one
        /// dispatch call.
        /// </summary>
        [DispId(0x4000833), IndexerName("Cell")]
        double this[[In] int Row, [In] int Col] { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x4000833)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x4000833)] set; }
        /// <summary>
        /// Changes this matrix in place; call Copy first if the original is still needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(0x4000835)]
        void Invert();
        /// <summary>
        /// Returns a new matrix, so later changes to the copy do not change the source.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(0x4000843)] [return: MarshalAs(UnmanagedType.Interface)]
        Matrix Copy();
    }
}
