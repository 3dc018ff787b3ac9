using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AlmeVo.ModuleConfigInterface
{
	internal partial class InternalModuleConfig : ModuleConfig
	{
		private unsafe IModuleConfig* m_pModuleConfig;

		private unsafe ModuleCallback* m_pModuleCallback;

		private Thread workerThread;

		private unsafe void* m_hCallbackEvent;

		private bool bDone;

		private bool bDisposed;

		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// Only an explicit dispose reaches Release().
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
			// If Release() throws, this is skipped and finalization stays registered.
			GC.SuppressFinalize(this);
		}
	}
}
