using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using AlmeVo.ModuleConfigInterface;
using Configuration;
using DirectShowLib;
using FilterHolder;
using Xunit;
using static UltraGauge.Tests.TestSteps;

namespace UltraGauge.Tests
{
	[Collection("Program")]
	public class VideoTests : IDisposable
	{
		private const int Width = 42, Height = 40, Stride = 128, FrameCount = 20;
		private const long FrameDuration = 1000000; // 10 frames a second, in 100 ns units
		private static readonly Guid AspectRatio = new Guid("EF80C30C-1055-4DAB-A650-1E3F03AB5AA8");

		private readonly string dir = Path.Combine(Path.GetTempPath(), "VideoTests-" + Guid.NewGuid().ToString("N"));

		public VideoTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		// A profile file as the profile dialog saves it and VideoProfile.Load reads it.
		private const string ProfileXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Profile version=""1"" ProfileName=""Render"" OutputType=""MP4"" isEditable=""True"" resize=""False"">
  <Filters>
    <VideoEncoderFilter name=""AlmeVo AVC / H.264 Encoder"" IsAlmeVoFilter=""True"" guid=""669EB16A-BBC0-4416-9909-33C8E1DEC617"" filename=""filters\669EB16A-BBC0-4416-9909-33C8E1DEC617.ax"" />
    <AudioEncoderFilter name=""AlmeVo AAC Encoder"" IsAlmeVoFilter=""True"" guid=""3584BA08-5B83-4E6A-BC91-4586972AE239"" filename=""filters\3584BA08-5B83-4E6A-BC91-4586972AE239.ax"">
      <Parameters>
        <Parameter name=""Bitrate"" guid=""9E3F8C41-3B7A-4F59-A2D8-5C01E6B4A7F2"" value=""192"" />
        <Parameter name=""AspectRatio"" guid=""EF80C30C-1055-4DAB-A650-1E3F03AB5AA8"" value=""4:3"" />
        <Parameter name=""Gone"" guid=""00000000-0000-0000-0000-0000000000AB"" value=""1"" />
      </Parameters>
    </AudioEncoderFilter>
    <MuxerFilter name=""AlmeVo MP4 Muxer"" IsAlmeVoFilter=""True"" guid=""B4633EA7-2795-4120-8DB1-55A3B1510B61"" filename=""filters\B4633EA7-2795-4120-8DB1-55A3B1510B61.ax"" />
    <FileWriterFilter name=""File writer"" IsAlmeVoFilter=""False"" />
  </Filters>
</Profile>";

		private VideoProfile LoadProfile()
		{
			string file = Path.Combine(dir, "Render.xml");
			File.WriteAllText(file, ProfileXml);
			return new VideoProfile(file);
		}

		/// <summary>A frame file of the media framework stand-in's format; every byte of frame i is i + 1.</summary>
		private string WriteVideo()
		{
			string file = Path.Combine(dir, "in.avi");
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				w.Write(Encoding.ASCII.GetBytes("FRAMES24"));
				w.Write(Width);
				w.Write(Height);
				w.Write(FrameCount);
				w.Write(FrameDuration);
				for (int i = 0; i < FrameCount; i++)
				{
					w.Write(Enumerable.Repeat((byte)(i + 1), Stride * Height).ToArray());
				}
			}
			return file;
		}

		/// <summary>A project over the test video, with its selection (0.5 s to 1.5 s) as the start trim.</summary>
		private Project NewProject()
		{
			Project project = new Project(dir);
			project.VideoInputFile = WriteVideo();
			project.VideoStartTrim = 500;
			return project;
		}

		/// <summary>
		/// What UltraGaugeWindow.CreateVideo does once the licence check passed, with the handlers its
		/// constructor attaches (OnRenderFinished stops the render): the result, and the duration
		/// reported at the start.
		/// </summary>
		private static EventCode Render(Project project, VideoProfile profile, string output, out double duration)
		{
			double started = -1;
			ManualResetEvent finished = new ManualResetEvent(false);
			EventCode result = 0;
			RenderVideo render = new RenderVideo(d => started = d, p => { }, () => { });
			render.videoCompleteEvent += (s, e) =>
			{
				result = ((RenderVideo.CompletedArgs)e).Result;
				render.Stop();
				finished.Set();
			};
			try
			{
				render.BuildAlmeVoGraph(project, profile, output, 500, 1500);
				render.StartFilterGraph(500, 1500);
				Assert.True(finished.WaitOne(10000), "the render never completed");
			}
			finally
			{
				render.ReleaseInterfaces();
			}
			duration = started;
			return result;
		}

		/// <summary>The frames of a frame file the stand-in wrote, its header checked.</summary>
		private static List<byte[]> ReadFrames(string file)
		{
			using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
			{
				Assert.Equal("FRAMES24", Encoding.ASCII.GetString(r.ReadBytes(8)));
				Assert.Equal(new[] { Width, Height }, new[] { r.ReadInt32(), r.ReadInt32() });
				int count = r.ReadInt32();
				Assert.Equal(FrameDuration, r.ReadInt64());
				List<byte[]> frames = Enumerable.Range(0, count).Select(i => r.ReadBytes(Stride * Height)).ToList();
				Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
				return frames;
			}
		}

		/// <summary>The white needle covers the pixel (x, row) of a bottom-up frame.</summary>
		private static bool Needle(byte[] frame, int x, int row)
		{
			return frame.Skip(row * Stride + x * 3).Take(3).All(b => b > 200);
		}

		/// <summary>The committed value of a codec parameter, after committing value when one is given.</summary>
		private static int Committed(IBaseFilter filter, Guid param, object value = null)
		{
			using (ModuleConfig config = ConfigOf(filter))
			{
				ParamConfig p = config.GetParamConfig(param);
				Assert.True(value == null || p.SetValue(value, true));
				return (int)p.GetValue(true);
			}
		}

		[Fact]
		public void CreateVideoRendersTheSelectionWithItsGaugesToFileAndPositionsSyncedLoggers()
		{
			Project project = NewProject();
			// A logger whose lateral G steps from 0 to 1.5 between 0.6 s and 0.7 s, synced 0.25 s late.
			string csv = Path.Combine(dir, "logger.csv");
			File.WriteAllLines(csv, new[] { "Time,Lateral G", "0,0", "0.6,0", "0.7,1.5", "2,1.5" });
			DataProfile logger = DataProfileManager.Singleton.FindBestProfile(csv);
			Assert.Null(logger.OpenDataFile(csv));
			logger.Sync(0.25);
			project.DataLoggerList.Add(logger);
			// The toolbox needle gauge bound to it, its pivot at (20, 20) of a preview the video's size.
			GaugeSettings settings = new GaugeSettings("LateralG") { X = -80, Y = -80 };
			settings.InputMappings.Add("Lateral G", new InputMapping("Lateral G", 0, "Lateral G", false));
			Gauge gauge = new Gauge(Path.Combine(LayoutSettings.Instance().RootDirectory(), Gauge.GaugesRootDir, "LateralG"));
			gauge.Configure(settings, project.DataLoggerList);
			project.Gauges.Add(gauge);
			RenderVideo.SourceWidth = Width;
			RenderVideo.SourceHeight = Height;

			// The shipped profile, as the window's profile list holds it.
			VideoProfile shipped = Assert.Single(PathsProvider.GetInstance().ProfileList);
			string output = Path.Combine(dir, "out.mp4");
			double duration;
			Assert.Equal(EventCode.Complete, Render(project, shipped, output, out duration));

			Assert.Equal(1.0, duration);
			// Ten frames, 0.5 s to before 1.5 s, stamped from the selection's start; the loggers follow
			// the source time less their offset.
			Assert.Equal(1.4 - 0.25, logger.CurrentTime, 6);
			List<byte[]> frames = ReadFrames(output);
			Assert.Equal(Enumerable.Range(6, 10), frames.Select(f => (int)f[0]));
			// The needle over the frames (drawn flipped: the rows are bottom-up): up for 0 at first, down
			// to the right for 1.5 at last.
			Assert.True(Needle(frames[0], 20, 30));
			Assert.False(Needle(frames[0], 27, 13));
			Assert.False(Needle(frames[9], 20, 30));
			Assert.True(Needle(frames[9], 27, 13));
		}

		[Fact]
		public void MissingInputVideoStopsTheRenderBeforeAnyFileIsWritten()
		{
			Project project = new Project(dir);
			project.VideoInputFile = Path.Combine(dir, "missing.avi");
			RenderVideo render = new RenderVideo(d => { }, p => { }, () => { });
			string output = Path.Combine(dir, "out.mp4");
			try
			{
				// The source's refusal (file not found), not a later step's failure.
				Exception e = Assert.ThrowsAny<Exception>(() => render.BuildAlmeVoGraph(project, LoadProfile(), output, 0, 1000));
				Assert.Equal(unchecked((int)0x80070002), e.HResult);
			}
			finally
			{
				render.ReleaseInterfaces();
			}
			Assert.False(File.Exists(output));
		}

		[Fact]
		public void CodecParametersOfAProfileAreCommittedToItsFilterWhenTheGraphIsBuilt()
		{
			VideoProfile profile = LoadProfile();
			// BuildAlmeVoGraph takes the audio encoder this way.
			IBaseFilter encoder = profile.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter);
			Assert.Same(profile.AudioEncoder, encoder);
			// A plain value and a meaning ("4:3" is the third option); a parameter the filter does not
			// have is passed over.
			Assert.Equal(192, Committed(encoder, Bitrate));
			Assert.Equal(2, Committed(encoder, AspectRatio));
		}

		/// <summary>A parameter with no meanings, as FilterXmlHelper restores it from its raw saved value.</summary>
		private class RawParam : ParamConfig
		{
			public object Default, Set;
			public override bool GetValidRange(object minValue, object maxValue, object delta) { return false; }
			public override bool EnumValidValues(ValueType pNumValidValues, object pValidValues, string pValueNames) { return false; }
			public override bool SetValue(object value, bool commit) { Set = value; return true; }
			public override object GetValue(bool committed) { return Set; }
			public override string GetName() { return "Raw"; }
			public override bool IsReadOnly() { return false; }
			public override object GetDefValue() { return Default; }
			public override string ValueToMeaning(object value) { return null; }
			public override object MeaningToValue(string meaning) { return null; }
		}

		[Fact]
		public void RawCodecParameterValuesAreRestoredAsTheirDefaultValuesType()
		{
			System.Reflection.MethodInfo setValue = typeof(global::App.Filters.FilterXmlHelper).GetMethod("SetValueOnInterface",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			foreach (object[] c in new[] { new object[] { 0L, "-5", -5L }, new object[] { 0u, "4000000000", 4000000000u },
				new object[] { 0.0, "2.5", 2.5 }, new object[] { "", "Main", "Main" }, new object[] { false, "True", "True" } })
			{
				RawParam param = new RawParam { Default = c[0] };
				System.Xml.XPath.XPathNodeIterator iter = new System.Xml.XPath.XPathDocument(new StringReader("<Parameter value='" + c[1] + "'/>"))
					.CreateNavigator().Select("Parameter");
				Assert.True(iter.MoveNext());
				setValue.Invoke(null, new object[] { param, c[1], iter, null, Guid.Empty });
				Assert.Equal(c[2], param.Set);
			}
		}

		[Fact]
		public void ProfilesLoadFromTheProfilesFolderAndTheirNamesAreChecked()
		{
			// The start loads them (Initialize); the profile dialog reloads them after a save.
			PathsProvider paths = PathsProvider.GetInstance();
			paths.HandleProfilesChanged();
			VideoProfile profile = Assert.Single(paths.ProfileList);
			Assert.Equal("Default", profile.ProfileName);
			Assert.Equal("MP4", profile.OutputFileType);
			Assert.False(profile.Resize);
			Assert.Equal("AlmeVo AVC / H.264 Encoder", profile.VideoEncoderName);
			Assert.True(profile.GetFilterDescription(VideoProfile.FilterTypes.MuxerFilter).IsAlmeVoFilter);
			Assert.False(profile.GetFilterDescription(VideoProfile.FilterTypes.FileWriterFilter).IsAlmeVoFilter);
			Assert.IsAssignableFrom<IFileSinkFilter>(profile.FileWriter);
			Assert.Contains("AlmeVo AAC Encoder", paths.AlmeVoFilterNameList);
			// SelectCurrentVideoProfile's choice for a new or quick project.
			Assert.Equal(profile.ProfileName, Properties.Settings.Default.LastVideoProfileName);

			// New and cloned profiles are named so that no two share a name, ignoring case and spaces.
			Assert.False(paths.IsProfileNameUnique(" default"));
			Assert.True(paths.IsProfileNameUnique("New Profile"));
			string reason;
			Assert.True(paths.VerifyProfileName("Default", out reason));
			Assert.False(paths.VerifyProfileName("  ", out reason));
			Assert.NotNull(reason);
			paths.ProfileList.Add(new VideoProfile { ProfileName = "DEFAULT " });
			try
			{
				Assert.False(paths.VerifyProfileName("Default", out reason));
			}
			finally
			{
				paths.HandleProfilesChanged();
			}
		}

		[Fact]
		public void ProfileFileWithoutAFilterElementAndNewProfileWithResizeAreCached()
		{
			// Each filter element is optional in a profile file; the start loads every file in the folder.
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(PathsProvider.GetInstance().XmlProfilesPath(), "Default.xml"));
			XmlNode writer = doc.SelectSingleNode("/Profile/Filters/FileWriterFilter");
			writer.ParentNode.RemoveChild(writer);
			string file = Path.Combine(dir, "No file writer.xml");
			doc.Save(file);
			VideoProfile profile = new VideoProfile(file);
			profile.CacheProfile();
			Assert.Equal("AlmeVo MP4 Muxer", profile.VideoMuxerName);
			// VideoProfileDialog: New, the Resize box ticked, then OK caches the profile with its resizer.
			VideoProfile made = new VideoProfile();
			made.Resize = true;
			made.CacheProfile();
		}

		[Fact]
		public void SavedProfileHoldsItsCodecParametersAndLoadsBack()
		{
			// VideoProfileDialog's OK: the edited profile is cached, its name checked, it is saved and the
			// profile list is loaded again from the folder.
			PathsProvider paths = PathsProvider.GetInstance();
			VideoProfile profile = LoadProfile();
			profile.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter);
			profile.ProfileName = "VideoTests " + Guid.NewGuid().ToString("N");
			profile.CacheProfile();
			string reason;
			Assert.True(paths.VerifyProfileName(profile.ProfileName, out reason));
			profile.SetAlmeVoFilterFlags();
			paths.SaveProfile(profile);
			string saved = Path.Combine(paths.XmlProfilesPath(), profile.ProfileName + ".xml");
			try
			{
				paths.HandleProfilesChanged();
				XmlDocument doc = new XmlDocument();
				doc.Load(saved);
				XmlElement audio = (XmlElement)doc.SelectSingleNode("/Profile/Filters/AudioEncoderFilter");
				Assert.Equal("192", ((XmlElement)audio.SelectSingleNode("Parameters/Parameter[@name='Bitrate']")).GetAttribute("value"));
				Assert.Equal("4:3", ((XmlElement)audio.SelectSingleNode("Parameters/Parameter[@name='AspectRatio']")).GetAttribute("value"));
				Assert.Null(doc.SelectSingleNode("//Parameter[@name='_CLSID']"));

				VideoProfile loaded = Assert.Single(paths.ProfileList, p => p.ProfileName == profile.ProfileName);
				Assert.NotSame(profile, loaded);
				Assert.Equal(profile.ProfileName, loaded.ProfileName);
				Assert.Equal("MP4", loaded.OutputFileType);
				Assert.True(loaded.IsEditable);
				Assert.Equal(new[] { "AlmeVo AVC / H.264 Encoder", "AlmeVo AAC Encoder", "AlmeVo MP4 Muxer", "File writer" },
					new[] { loaded.VideoEncoderName, loaded.AudioEncoderName, loaded.VideoMuxerName, loaded.FileWriterName });
				Assert.True(loaded.GetFilterDescription(VideoProfile.FilterTypes.AudioEncoderFilter).IsAlmeVoFilter);
				// Its codec parameters are committed to its own encoder when it is configured.
				Assert.Equal(192, Committed(loaded.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter), Bitrate));
			}
			finally
			{
				File.Delete(saved);
				paths.HandleProfilesChanged();
			}
		}

		[Fact]
		public void ProfileMadeClonedAndEditedInTheDialogIsSavedReloadsAndRenders()
		{
			// VideoProfileDialog, followed through its code (WPF cannot run here). EditVideoProfiles hands
			// it the filters listed in three categories and the AlmeVo names of the profiles.
			PathsProvider paths = PathsProvider.GetInstance();
			List<string> names = new List<string>();
			RenderVideo lister = new RenderVideo(d => { }, p => { }, () => { });
			foreach (Guid category in new[] { FilterCategory.VideoCompressorCategory, FilterCategory.AudioCompressorCategory, FilterCategory.LegacyAmFilterCategory })
			{
				lister.GetFilterList(category, names);
			}
			Assert.Equal(new[] { "File writer" }, names);
			// Its first activation selects the shipped profile: the entries it names take its filters.
			VideoProfile shipped = Assert.Single(paths.ProfileList);
			VideoProfile.FilterTypes[] types = (VideoProfile.FilterTypes[])Enum.GetValues(typeof(VideoProfile.FilterTypes));
			IBaseFilter[] filters = types.Select(ft => shipped.GetFilterDescription(ft).GetAndConfigureFilter()).ToArray();

			// New, an output type and an entry chosen in each filter list, Apply's SaveCurrentProfile.
			VideoProfile made = new VideoProfile();
			made.ProfileName = "VideoTests " + Guid.NewGuid().ToString("N");
			made.IsEditable = true;
			paths.ProfileList.Add(made);
			try
			{
				made.OutputFileType = "MP4";
				foreach (VideoProfile.FilterTypes ft in types)
				{
					made.SetFilter(ft, filters[(int)ft]);
					made.SetFilterName(ft, shipped.GetFilterDescription(ft).name);
				}
				SetLocalVideoCodec(made);
				made.CacheProfile();
				// Default cloned and switched to the local encoder entry too.
				VideoProfile switched = (VideoProfile)shipped.Clone();
				switched.ProfileName = made.ProfileName + " Default";
				SetLocalVideoCodec(switched);
				switched.CacheProfile();
				paths.ProfileList.Add(switched);
				// Clone; the clone's audio encoder settings page commits another bitrate, then it is cached.
				VideoProfile clone = (VideoProfile)made.Clone();
				clone.ProfileName = made.ProfileName + " Clone";
				clone.CacheProfile();
				paths.ProfileList.Add(clone);
				IBaseFilter audio = clone.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter);
				int before = Committed(audio, Bitrate);
				Committed(audio, Bitrate, 320);
				clone.CacheProfile();
				// Selecting the made profile configures the (shared) encoder with its own settings again.
				made.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter);
				Assert.Equal(before, Committed(audio, Bitrate));

				// The clone selected again, then OK: cached, its name checked, SaveAllProfiles (flags
				// set, each saved), the list loaded again.
				clone.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter);
				clone.CacheProfile();
				string reason;
				Assert.True(paths.VerifyProfileName(clone.ProfileName, out reason));
				foreach (VideoProfile profile in new[] { made, clone, switched })
				{
					profile.SetAlmeVoFilterFlags();
					paths.SaveProfile(profile);
				}
				paths.HandleProfilesChanged();
				Assert.Single(paths.ProfileList, p => p.ProfileName == made.ProfileName);
				VideoProfile loaded = Assert.Single(paths.ProfileList, p => p.ProfileName == clone.ProfileName);
				Assert.Equal(320, Committed(loaded.GetAndConfigureFilter(VideoProfile.FilterTypes.AudioEncoderFilter), Bitrate));
				foreach (VideoProfile profile in new[] { loaded, Assert.Single(paths.ProfileList, p => p.ProfileName == switched.ProfileName) })
				{
					string output = Path.Combine(dir, profile.ProfileName + ".mp4");
					double duration;
					Assert.Equal(EventCode.Complete, Render(NewProject(), profile, output, out duration));
					Assert.Equal(10, ReadFrames(output).Count);
				}
			}
			finally
			{
				File.Delete(Path.Combine(paths.XmlProfilesPath(), made.ProfileName + ".xml"));
				File.Delete(Path.Combine(paths.XmlProfilesPath(), made.ProfileName + " Clone.xml"));
				File.Delete(Path.Combine(paths.XmlProfilesPath(), made.ProfileName + " Default.xml"));
				paths.HandleProfilesChanged();
			}
		}

		// The dialog's "Local Video Codec" entry chosen as the video encoder (VideoProfileComboBoxChanged).
		private static void SetLocalVideoCodec(VideoProfile profile)
		{
			profile.SetFilter(VideoProfile.FilterTypes.VideoEncoderFilter, PathsProvider.GetInstance().CreateLocalVideoCodecFilter());
			profile.SetFilterName(VideoProfile.FilterTypes.VideoEncoderFilter, PathsProvider.LocalVideoCodecName);
		}

		[Fact]
		public void WmvProfileRendersToFile()
		{
			// A profile as the dialog makes one: its WMV output type, and a Windows Media profile of the
			// Quality folder.
			PathsProvider paths = PathsProvider.GetInstance();
			paths.LoadWMVProfileList();
			VideoProfile profile = new VideoProfile();
			profile.OutputFileType = "WMV (Windows Media Video File Format)";
			profile.WMVProfileName = Assert.Single(paths.WMVProfileList);
			string output = Path.Combine(dir, "out.wmv");
			double duration;
			Assert.Equal(EventCode.Complete, Render(NewProject(), profile, output, out duration));
			Assert.Equal(10, ReadFrames(output).Count);
		}
	}
}
