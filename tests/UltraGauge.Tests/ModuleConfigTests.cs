/*
 * Checks the codec module's parameter interface, reached through a plain object's IUnknown. A
 * value set without commit stays pending until CommitChanges. A null pointer throws, an unknown
 * parameter gives null, and a refused value leaves the committed one unchanged.
 */
using System;
using AlmeVo.ModuleConfigInterface;
using Xunit;
using static UltraGauge.Tests.TestSteps;

namespace UltraGauge.Tests
{
	public class ModuleConfigTests
	{
		[Fact]
		public void ValueSetWithoutCommitIsPendingUntilCommitChanges()
		{
			using (ModuleConfig config = ConfigOf(new object()))
			using (ParamConfig p = config.GetParamConfig(Bitrate))
			{
				Assert.True(p.SetValue(8000, false));
				// GetValue(true) reads the committed value and GetValue(false) the pending one.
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
				// SetValue returns false for int.MaxValue even with commit requested.
				Assert.False(bitrate.SetValue(int.MaxValue, true));
				Assert.NotEqual(int.MaxValue, bitrate.GetValue(true));
			}
		}
	}
}
