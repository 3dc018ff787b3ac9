/*
 * Wraps a codec module's parameter set, held as a raw IModuleConfig pointer that each call passes
 * to NativeModules as an IntPtr. Failures become null or an exception, and Release drops the
 * native reference at most once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CodecModules;

namespace AlmeVo.ModuleConfigInterface
{
	internal partial class InternalModuleConfig
	{
		public unsafe InternalModuleConfig(IModuleConfig* pModuleConfig)
		{
			m_pModuleConfig = pModuleConfig;
			bDisposed = false;
		}

		public override unsafe ParamConfig GetParamConfig(Guid paramId)
		{
			IntPtr pParamConfig;
			// A negative HRESULT gives null rather than an exception, so callers must check the
			// result.
			if (NativeModules.GetParamConfig((IntPtr)m_pModuleConfig, paramId, out pParamConfig) < 0)
			{
				return null;
			}
			return new InternalParamConfig((IParamConfig*)pParamConfig);
		}

		public override unsafe IEnumerable<Guid> EnumParams()
		{
			return NativeModules.EnumParams((IntPtr)m_pModuleConfig);
		}

		public override unsafe void CommitChanges()
		{
			Marshal.ThrowExceptionForHR(NativeModules.CommitChanges((IntPtr)m_pModuleConfig));
		}

		/// <summary>Releases the native interface once.</summary>
		private unsafe void Release()
		{
			// bDisposed turns a second call into a no-op, so the native reference count drops only
			// once.
			if (!bDisposed)
			{
				NativeModules.Release((IntPtr)m_pModuleConfig);
				m_pModuleConfig = null;
				bDisposed = true;
			}
		}
	}
}
