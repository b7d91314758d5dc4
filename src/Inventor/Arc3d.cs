/*
 * Declares a COM dispatch interface for a 3D arc whose only exposed member is its curve evaluator,
 * a read-only property at dispatch id 0x400530b.
 */
namespace Inventor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("744FFECE-189A-4ACC-8BCF-8F959D5E4EAE"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Arc3d
    {
        [DispId(0x400530b)]
        CurveEvaluator Evaluator { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x400530b)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
