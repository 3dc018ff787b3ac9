using System;

namespace ComStorage;

/// <summary>STGM: how a storage or stream is opened.</summary>
[Flags]
internal enum StorageMode
{
	Read = 0x0,
	Write = 0x1,
	ReadWrite = 0x2,
	ShareExclusive = 0x10,
	ShareDenyWrite = 0x20,
	ShareDenyRead = 0x30,
	ShareDenyNone = 0x40,
	Create = 0x1000,
	Transacted = 0x10000,
	Priority = 0x40000,
	DeleteOnRelease = 0x4000000,
}

/// <summary>STGC: how Commit writes a transacted storage.</summary>
[Flags]
internal enum CommitFlags
{
	Default = 0x0,
	Overwrite = 0x1,
	OnlyIfCurrent = 0x2,
	DangerouslyCommitMerelyToDiskCache = 0x4,
	Consolidate = 0x8,
}
