/*
 * Wraps a native IParamConfig pointer as a ParamConfig whose range and value queries both report
 * false, with Release() reached only through explicit disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace AlmeVo.ModuleConfigInterface
{
	internal partial class InternalParamConfig : ParamConfig
	{
		private unsafe IParamConfig* m_pParamConfig;

		private bool bDisposed;

		public unsafe InternalParamConfig(IParamConfig* pParamConfig)
		{
			// The pointer is stored as given, with no null check.
			m_pParamConfig = pParamConfig;
			bDisposed = false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetValidRange(object minValue, object maxValue, object delta)
		{
			// The arguments are never read or filled.
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool EnumValidValues(ValueType pNumValidValues, object pValidValues, string pValueNames)
		{
			return false;
		}

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// When disposing is false, Release() is skipped and only the base class Finalize runs.
			if (disposing)
			{
				Release();
			}
			else
			{
				base.Finalize();
			}
		}

		public new void Dispose()
		{
			Dispose(disposing: true);
			// Finalization is suppressed only if Dispose(true) returns without throwing.
			GC.SuppressFinalize(this);
		}
	}
}
