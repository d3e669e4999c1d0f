/*
 * Declares an IDispatch-based COM interface, identified by its GUID and embedded as a
 * type-equivalent interop type. Each call returns a bool and is dispatched by its DispId.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TORDEREL.InterOp.LsDatenSchnittstelle
{
    [ComImport]
    [Guid("33DA6331-F5DA-11D4-8A3E-0030050777C7")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILsDatenInterface
    {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1)]
        bool DatenEinlesen([MarshalAs(UnmanagedType.BStr)] string pszDateiName);

        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(8)]
        bool SetSilentMode(short iSilentModeKz);

        /// <summary>
        /// The text comes back through the ref parameter, so the caller must pass a variable to
        /// receive it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(18)]
        bool GetLastProtocolText([MarshalAs(UnmanagedType.BStr)] ref string pbstrProtText);
    }
}
