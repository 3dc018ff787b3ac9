using System;
using System.Runtime.InteropServices;
using AlmeVo.ModuleConfigInterface;
using Xunit;

namespace UltraGauge.Tests
{
	public class ModuleConfigTests
	{
		private static readonly Guid Bitrate = new Guid("9E3F8C41-3B7A-4F59-A2D8-5C01E6B4A7F2");

		private static ModuleConfig ConfigOf(object filter)
		{
			IntPtr unk = Marshal.GetIUnknownForObject(filter);
			try
			{
				return ModuleConfigAdapter.GetConfigInterface(unk);
			}
			finally
			{
				Marshal.Release(unk);
			}
		}

		[Fact]
		public void ValueSetWithoutCommitIsPendingUntilCommitChanges()
		{
			using (ModuleConfig config = ConfigOf(new object()))
			using (ParamConfig p = config.GetParamConfig(Bitrate))
			{
				Assert.True(p.SetValue(8000, false));
				Assert.NotEqual(8000, p.GetValue(true));
				Assert.Equal(8000, p.GetValue(false));
				config.CommitChanges();
				Assert.Equal(8000, p.GetValue(true));
			}
		}

		[Fact]
		public void FailuresOfTheModuleAreReported()
		{
			Assert.ThrowsAny<Exception>(() => ModuleConfigAdapter.GetConfigInterface(IntPtr.Zero));
			using (ModuleConfig config = ConfigOf(new object()))
			{
				Assert.Null(config.GetParamConfig(Guid.NewGuid()));
				ParamConfig bitrate = config.GetParamConfig(Bitrate);
				Assert.False(bitrate.SetValue(int.MaxValue, true));
				Assert.NotEqual(int.MaxValue, bitrate.GetValue(true));
			}
		}
	}
}
