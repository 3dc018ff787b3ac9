/*
 * Managed declaration of the COM structured-storage interface, letting code create, open, copy,
 * move, rename and delete nested storages and streams inside a compound file. It derives from
 * IUnknown, so each call binds to a vtable slot by declaration order, and members must not be
 * reordered, added or removed. Every method keeps its native HRESULT as an int return, so no
 * exception is raised on failure and callers must check the value themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace ComStorage;

[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[Guid("0000000b-0000-0000-C000-000000000046")]
internal interface IComStorage
{
	/// <summary>
	/// Pass zero for both reserved arguments. The mode flags choose access, sharing and create
	/// behaviour, and the returned stream is only valid when the HRESULT reports success.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int CreateStream([In][MarshalAs(UnmanagedType.LPWStr)] string name, [In] StorageMode mode, [In] int reserved1, [In] int reserved2, out ComTypes.IStream stream);

	/// <summary>
	/// The native open takes a reserved pointer before the mode.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int OpenStream([In][MarshalAs(UnmanagedType.LPWStr)] string name, [In] nint reserved1, [In] StorageMode mode, [In] int reserved2, out ComTypes.IStream stream);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int CreateStorage([In][MarshalAs(UnmanagedType.LPWStr)] string name, [In] StorageMode mode, [In] int reserved1, [In] int reserved2, out IComStorage storage);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int OpenStorage([In][MarshalAs(UnmanagedType.LPWStr)] string name, [In] IComStorage priority, [In] StorageMode mode, [In] int exclude, [In] int reserved, out IComStorage storage);

	/// <summary>
	/// excludeCount is the number of entries in excludeIids.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int CopyTo([In] int excludeCount, [In] Guid[] excludeIids, [In] string[] excludeNames, [In] IComStorage destination);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int MoveElementTo([In][MarshalAs(UnmanagedType.LPWStr)] string name, [In] IComStorage destination, [In][MarshalAs(UnmanagedType.LPWStr)] string newName, [In] StorageMode flags);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int Commit([In] CommitFlags flags);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int Revert();

	/// <summary>
	/// The enumerator comes back as a plain object, so callers must cast it to the
	/// element-enumerator interface they expect before using it.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	int EnumElements([In] int reserved1, [In] nint reserved2, [In] int reserved3, [MarshalAs(UnmanagedType.Interface)] out object enumerator);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int DestroyElement([In][MarshalAs(UnmanagedType.LPWStr)] string name);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int RenameElement([In][MarshalAs(UnmanagedType.LPWStr)] string oldName, [In][MarshalAs(UnmanagedType.LPWStr)] string newName);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int SetElementTimes([In][MarshalAs(UnmanagedType.LPWStr)] string name, [In] ComTypes.FILETIME creationTime, [In] ComTypes.FILETIME accessTime, [In] ComTypes.FILETIME modificationTime);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int SetClass([In][MarshalAs(UnmanagedType.LPStruct)] Guid classId);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int SetStateBits([In] int stateBits, [In] int mask);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	int Stat(out ComTypes.STATSTG statStg, [In] int statFlag);
}
