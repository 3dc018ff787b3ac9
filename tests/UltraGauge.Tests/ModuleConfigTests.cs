using System;
using System.Linq;
using System.Runtime.InteropServices;
using AlmeVo.ModuleConfigInterface;
using Xunit;

namespace UltraGauge.Tests
{
	public class ModuleConfigTests
	{
		private static readonly Guid Bitrate = new Guid("9E3F8C41-3B7A-4F59-A2D8-5C01E6B4A7F2");
		private static readonly Guid AspectRatio = new Guid("4017B706-7E3E-4cd2-93CB-31F366822D7B");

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
			object filter = new object();
			using (ModuleConfig config = ConfigOf(filter))
			using (ParamConfig p = config.GetParamConfig(Bitrate))
			{
				Assert.True(p.SetValue(8000, false));
				Assert.Equal(p.GetDefValue(), p.GetValue(true));
				Assert.Equal(8000, p.GetValue(false));
				config.CommitChanges();
				Assert.Equal(8000, p.GetValue(true));
			}
			// The table belongs to the filter: a new view of it reads the committed value back.
			using (ModuleConfig again = ConfigOf(filter))
			{
				Assert.Equal(8000, again.GetParamConfig(Bitrate).GetValue(true));
				Assert.Contains(Bitrate, again.EnumParams());
			}
			using (ModuleConfig other = ConfigOf(new object()))
			{
				Assert.NotEqual(8000, other.GetParamConfig(Bitrate).GetValue(true));
			}
		}

		[Fact]
		public void RejectsOutOfRangeAndUnknownAndMapsMeanings()
		{
			using (ModuleConfig config = ConfigOf(new object()))
			{
				Assert.Null(config.GetParamConfig(Guid.NewGuid()));
				ParamConfig bitrate = config.GetParamConfig(Bitrate);
				Assert.False(bitrate.SetValue(int.MaxValue, true));
				Assert.Null(bitrate.ValueToMeaning(bitrate.GetValue(true)));

				ParamConfig aspect = config.GetParamConfig(AspectRatio);
				string meaning = aspect.ValueToMeaning(aspect.GetDefValue());
				Assert.Equal(meaning, aspect.MeaningToValue(meaning));
				Assert.Null(aspect.MeaningToValue("no such option"));
				Assert.False(aspect.SetValue("no such option", true));
				Assert.True(config.EnumParams().Select(g => config.GetParamConfig(g)).Any(q => q.IsReadOnly()));
			}
		}
	}
}
