using System;
using CodecModules;

namespace AlmeVo.ModuleConfigInterface
{
	public static class ModuleConfigAdapter
	{
		/// <summary>The parameter set of the filter whose IUnknown is given.</summary>
		public static unsafe ModuleConfig GetConfigInterface(IntPtr pUnkFilter)
		{
			IntPtr pModuleConfig;
			System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(NativeModules.QueryModuleConfig(pUnkFilter, out pModuleConfig));
			return new InternalModuleConfig((IModuleConfig*)pModuleConfig);
		}
	}
}
