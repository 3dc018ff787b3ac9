using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Configuration;
using DirectShowLib;
using UltraGauge;

namespace FilterHolder
{
    /// <summary>
    /// Holds the video profiles and the folders they come from, the Windows Media profile names and
    /// the shared local H.264 encoder filter.
    /// </summary>
    public class PathsProvider
    {
        /// <summary>Name of the filter list entry that stands for the local H.264 encoder.</summary>
        public const string LocalVideoCodecName = "Local Video Codec";

        private static readonly PathsProvider instance = new PathsProvider();

        private readonly ObservableCollection<VideoProfile> m_ProfileList = new ObservableCollection<VideoProfile>();
        // Profiles replaced by HandleProfilesChanged, kept until DestroyOldProfiles.
        private readonly List<VideoProfile> m_OldProfiles = new List<VideoProfile>();
        private List<string> m_WMVProfileList = new List<string>();
        private IBaseFilter m_H264Filter;

        public static PathsProvider GetInstance()
        {
            return instance;
        }

        public ObservableCollection<VideoProfile> ProfileList
        {
            get { return m_ProfileList; }
        }

        /// <summary>The Windows Media profile files found by LoadWMVProfileList.</summary>
        public IEnumerable<string> WMVProfileList
        {
            get { return m_WMVProfileList; }
        }

        /// <summary>The local encoder entry and the names of the AlmeVo filters the profiles use.</summary>
        public IEnumerable<string> AlmeVoFilterNameList
        {
            get
            {
                List<string> names = new List<string> { LocalVideoCodecName };
                foreach (VideoProfile profile in m_ProfileList)
                {
                    foreach (VideoProfile.FilterTypes ft in Enum.GetValues(typeof(VideoProfile.FilterTypes)))
                    {
                        FilterDescription fd = profile.GetFilterDescription(ft);
                        if (fd != null && fd.IsAlmeVoFilter && fd.name != null && !names.Contains(fd.name))
                        {
                            names.Add(fd.name);
                        }
                    }
                }
                return names;
            }
        }

        /// <summary>Loads every profile (*.xml) in the profiles folder.</summary>
        public void Initialize()
        {
            foreach (string file in Directory.GetFiles(XmlProfilesPath(), "*.xml"))
            {
                Trace.WriteLine("Loading video profile " + file);
                m_ProfileList.Add(new VideoProfile(file));
            }
        }

        /// <summary>The folder the program runs from (not where a host may have shadow-copied the assembly).</summary>
        public string InstallationDirectory()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>The folder of the video profiles, one ProfileName.xml each.</summary>
        public string XmlProfilesPath()
        {
            return Path.Combine(InstallationDirectory(), "Profiles");
        }

        /// <summary>The profiles folder, which also holds the profile dialog's blackframe.avi.</summary>
        public string GetProfileDirectory()
        {
            return XmlProfilesPath();
        }

        public IBaseFilter GetH264Filter()
        {
            return m_H264Filter;
        }

        public void SetH264Filter(IBaseFilter filter)
        {
            m_H264Filter = filter;
        }

        /// <summary>Lists the Windows Media profile files (*.prx) in the Quality folder.</summary>
        public void LoadWMVProfileList()
        {
            m_WMVProfileList = new List<string>();
            string qualityPath = Path.Combine(InstallationDirectory(), "Quality");
            if (Directory.Exists(qualityPath))
            {
                m_WMVProfileList.AddRange(Directory.GetFiles(qualityPath, "*.prx").Select(Path.GetFileName).OrderBy(name => name));
            }
        }

        /// <summary>The local H.264 encoder from the filters folder, created once and shared.</summary>
        public IBaseFilter CreateLocalVideoCodecFilter()
        {
            if (m_H264Filter == null)
            {
                string path = LayoutSettings.Instance().RootDirectory() + "\\filters\\" + RenderVideo.H264_ENCODER_GUID + ".ax";
                m_H264Filter = RenderVideo.CreateLocalComObject(path, RenderVideo.H264_ENCODER_GUID);
            }
            return m_H264Filter;
        }

        /// <summary>Lets go of the profiles HandleProfilesChanged replaced.</summary>
        public void DestroyOldProfiles()
        {
            m_OldProfiles.Clear();
        }

        /// <summary>
        /// The profile files were saved: the list is loaded again from them. The replaced profiles
        /// are kept until DestroyOldProfiles, since the profile dialog may still show them.
        /// </summary>
        public void HandleProfilesChanged()
        {
            m_OldProfiles.AddRange(m_ProfileList);
            m_ProfileList.Clear();
            Initialize();
        }

        public bool IsProfileNameUnique(string profileName)
        {
            return CountProfilesNamed(profileName) == 0;
        }

        /// <summary>A profile name must be non-empty, usable as a file name and held by one profile only.</summary>
        public bool VerifyProfileName(string profileName, out string reason)
        {
            reason = null;
            if (string.IsNullOrEmpty(profileName) || profileName.Trim().Length == 0)
            {
                reason = "The profile name cannot be empty.";
            }
            else if (profileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                reason = "The profile name cannot contain any of these characters: " + new string(Path.GetInvalidFileNameChars().Where(c => c >= ' ').ToArray());
            }
            else if (CountProfilesNamed(profileName) > 1)
            {
                reason = "Another profile is already named \"" + profileName.Trim() + "\".";
            }
            return reason == null;
        }

        /// <summary>Writes the profile to its file in the profiles folder.</summary>
        public void SaveProfile(VideoProfile profile)
        {
            profile.Save();
        }

        private int CountProfilesNamed(string profileName)
        {
            // Names become file names, so they are compared as Windows compares file names.
            return m_ProfileList.Count(p => p.ProfileName != null
                && string.Equals(p.ProfileName.Trim(), profileName.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
