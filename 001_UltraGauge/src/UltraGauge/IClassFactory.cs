/*
 * Managed import of the standard COM class factory. Without PreserveSig, failing HRESULTs from
 * CreateInstance or LockServer surface as exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace UltraGauge;

[ComImport]
[Guid("00000001-0000-0000-C000-000000000046")]
[ComVisible(false)]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IClassFactory
{
	void CreateInstance([MarshalAs(UnmanagedType.Interface)] object pUnkOuter, ref Guid refiid, [MarshalAs(UnmanagedType.Interface)] out object ppunk);

	void LockServer(bool fLock);
}
