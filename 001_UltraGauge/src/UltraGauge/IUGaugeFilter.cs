/*
 * COM import exposing one filter call that takes a start and stop pair and returns its raw HRESULT
 * unconverted.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace UltraGauge;

[ComImport]
[Guid("4A99023A-6213-470a-B07C-BBC3BFFA9C55")]
[SuppressUnmanagedCodeSecurity]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUGaugeFilter
{
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int SetInterval(long start, long stop);
}
