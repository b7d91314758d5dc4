/*
 * Exposes a line segment through IDispatch. Both end points come back from one call as arrays of
 * doubles, and a separate evaluator object answers curve queries.
 */
namespace Inventor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [CompilerGenerated, ComImport, Guid("607CC753-5796-4409-85F4-9EA576EAA417"), DefaultMember("GetLineSegmentData"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface LineSegment
    {
        /// <summary>
        /// DispId 0 makes this the object's default member. Both arrays travel by ref as SAFEARRAYs
        /// of VT_R8, so the caller passes arrays that the call may fill or replace.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(0)]
        void GetLineSegmentData([In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R8)] ref double[] StartPoint, [In, Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_R8)] ref double[] EndPoint);

        [DispId(0x4005207)]
        CurveEvaluator Evaluator { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x4005207)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
