// Stand-in for WindowsMediaLib (the managed declarations of the Windows Media Format SDK): the profile
// manager, which hands back a profile for the XML text it is given (the stand-in reads none of it), and the ASF writer's configuration
// interface. The stand-in has no ASF writer of its own, so nothing here implements IConfigAsfWriter.
namespace WindowsMediaLib
{
	/// <summary>A Windows Media profile.</summary>
	public interface IWMProfile
	{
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
			public int LoadProfileByData(string pwszProfile, out IWMProfile ppProfile)
			{
				ppProfile = new Profile();
				return 0;
			}
		}

		private class Profile : IWMProfile
		{
		}
	}
}
