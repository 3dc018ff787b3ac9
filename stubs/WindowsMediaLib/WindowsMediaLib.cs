// Stand-in for WindowsMediaLib (the managed declarations of the Windows Media Format SDK): the profile
// manager, which reads the streams of a profile from its XML text (a .prx file), the profile and its
// streams as an ASF writer reads them, and the ASF writer's configuration interface (implemented by the
// DirectShowLib stand-in's ASF writer).
using System;
using System.Collections.Generic;
using System.Xml;

namespace WindowsMediaLib
{
	/// <summary>A Windows Media profile.</summary>
	public interface IWMProfile
	{
		int GetStreamCount(out int pcStreams);
		int GetStream(int dwStreamIndex, out IWMStreamConfig ppConfig);
	}

	/// <summary>One stream of a profile.</summary>
	public interface IWMStreamConfig
	{
		int GetStreamType(out Guid pguidStreamType);
	}

	public interface IWMProfileManager
	{
		int LoadProfileByData(string pwszProfile, out IWMProfile ppProfile);
	}

	public interface IConfigAsfWriter
	{
		int ConfigureFilterUsingProfile(IWMProfile pProfile);
	}

	public static class WMUtils
	{
		public static int WMCreateProfileManager(out IWMProfileManager ppProfileManager)
		{
			ppProfileManager = new ProfileManager();
			return 0;
		}

		private class ProfileManager : IWMProfileManager
		{
			/// <summary>A profile of the streams the text's streamconfig elements name by their major type.</summary>
			public int LoadProfileByData(string pwszProfile, out IWMProfile ppProfile)
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(pwszProfile);
				Profile profile = new Profile();
				foreach (XmlElement stream in doc.SelectNodes("/profile/streamconfig"))
				{
					profile.Streams.Add(new StreamConfig(new Guid(stream.GetAttribute("majortype"))));
				}
				ppProfile = profile;
				return 0;
			}
		}

		private class Profile : IWMProfile
		{
			public readonly List<IWMStreamConfig> Streams = new List<IWMStreamConfig>();

			public int GetStreamCount(out int pcStreams)
			{
				pcStreams = Streams.Count;
				return 0;
			}

			public int GetStream(int dwStreamIndex, out IWMStreamConfig ppConfig)
			{
				ppConfig = Streams[dwStreamIndex];
				return 0;
			}
		}

		private class StreamConfig : IWMStreamConfig
		{
			private readonly Guid m_type;

			public StreamConfig(Guid type)
			{
				m_type = type;
			}

			public int GetStreamType(out Guid pguidStreamType)
			{
				pguidStreamType = m_type;
				return 0;
			}
		}
	}
}
