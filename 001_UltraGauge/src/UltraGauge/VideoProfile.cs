using System;
using System.Linq;
using System.Xml.XPath;
using System.Xml;
using OgmConvertorVB;
using System.ComponentModel;

using DirectShowLib;
using Configuration;
using App.Filters;

namespace UltraGauge
{
   /// <summary>
   /// This class manages the encoding and configuration of active filters within a newly created profile or one from disk
   /// </summary>
    public class VideoProfile : ICloneable, INotifyPropertyChanged
   {

      #region INotifyPropertyChanged and ICloneable implementing

      /// <summary>
      /// Track Clone(), OnPropertyChanged and PropertyChanged Event
      /// </summary>
      #region Track Clone(), OnPropertyChanged and PropertyChanged Event
      public event PropertyChangedEventHandler PropertyChanged;
      protected void OnPropertyChanged(string name)
      {
         // The handler is copied to a local first, so a subscriber removed between the null test
         // and the call cannot cause a null invocation.
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null) {
            handler(this, new PropertyChangedEventArgs(name));
         }
      }

      public object Clone()
      {
         // The clone gets its own filter descriptions (over the same filters), so editing a filter
         // through one profile is not seen by the other. CacheProfile builds its own XML document.
         VideoProfile clone = (VideoProfile)this.MemberwiseClone();
         Func<FilterDescription, FilterDescription> copy = fd => fd == null ? null : new FilterDescription(fd.name, fd.guid, fd.filename, fd.Filter, fd.IsAlmeVoFilter, fd.XMLNode);
         clone.m_Filters = this.m_Filters.Select(copy).ToArray();
         clone.m_ReSizingFilter = copy(this.m_ReSizingFilter);
         return clone;
      }
            #endregion

      #endregion

      #region Initializations and Construction

      private const int vbSchemaVersion = 1;
        

        private const string vbRootTag = "Profile";
        private const string vbSchemaVersionAttr = "version";
        private const string vbFilterList = "Filters";

        private const string vbFilterType = "type";
        private const string vbFilterIsEditable = "isEditable";
        private const string vbFilterResizeEnabled = "resize";
        private const string vbAlmeVo = "ALMEVO";
        private const string vbResizingFilter = "ResizingFilter";

        private int m_SchemaVersion;
        private string m_ProfileName;
        private string m_OutputFileType;
        private FilterDescription[] m_Filters;
        private FilterDescription m_ReSizingFilter;
        private string m_WMVProfileName;
        private bool m_IsEditable;
        private bool m_IsReize;
        private XmlDocument m_profile_dom;

      /// <summary>
      /// Initializes a video profile from an xml file
      /// </summary>
      /// <param name="fileName">The xml file describing the profile</param>
      public VideoProfile(string fileName)
      {
            this.m_SchemaVersion = VideoProfile.vbSchemaVersion  ;
         // The array holds one slot per FilterTypes value and is indexed by (int)ft, so the enum
         // values must stay contiguous from 0. With four members the length is 4. Load fills only
         // the slots whose element is present in the XML, and the other slots stay null.
         this.m_Filters = new FilterDescription[Enum.GetValues(typeof(FilterTypes)).Length];

         // The resizer is created here before Load runs. It is therefore always present, even when
         // the profile has resize off or only names a WMV profile.
         m_ReSizingFilter = CreateResizingFilter();


            // Load must run before the flags are set, because the flags are derived from the
            // filter names read from the XML.
            this.Load(fileName);
            this.SetAlmeVoFilterFlags();

        }

        /// <summary>
        /// Creates and empty profile with all nulll entries
        /// </summary>
        public VideoProfile()
        {
            // An empty profile has a placeholder description in every slot, so the per-type
            // accessors can index the array without null checks. It gets the resizer too, for its
            // Resize box.
            this.m_SchemaVersion = VideoProfile.vbSchemaVersion;
            this.m_Filters = new FilterDescription[Enum.GetValues(typeof(FilterTypes)).Length];
            foreach (FilterTypes ft in Enum.GetValues(typeof(FilterTypes))) {
                this.m_Filters[(int)ft] = new FilterDescription(null, null, null, null, false);
            }
            m_ReSizingFilter = CreateResizingFilter();
        }

        private static FilterDescription CreateResizingFilter()
        {
         string dllPath = LayoutSettings.Instance().RootDirectory() + @"\";
         IBaseFilter f = RenderVideo.CreateLocalComObject(dllPath + "DxjMCFilterConfig.ax",
                                              "F32CA2C8-F0A2-4A92-8451-5CF7781F4A4B");
         return new FilterDescription("Dxj Video MC Lib",
                                                      "F450AB40-DA05-4AA6-81B4-69E2E6920C65",
                                                      dllPath + @"DxjMCFilterConfig.ax",
                                                      f, true);
        }

        #endregion

        #region Methods for the public interface

      /// <summary>
      /// Sets the AlmeVo flag of every filter unless the output is WMV
      /// </summary>
      public void SetAlmeVoFilterFlags()
      {
            
            // A WMV profile carries no filter chain, only a WMV profile name, so no AlmeVo
            // flags are computed for it.
            if (m_OutputFileType != OgmConvertorVB.ProfileSettings.CT_WMV) {
                foreach (FilterDescription fd in m_Filters) {
                    if (fd == null) continue;
                    SetIsAlmeVoFilterFlag(fd);
                }

            }
      }

      /// <summary>
      /// Returns the DirectShow filter instance created for the given filter type
      /// </summary>
      /// <param name="ft"></param>
      /// <returns></returns>
      public IBaseFilter GetFilter(FilterTypes ft)
      {
         return this.m_Filters[(int)ft].GetFilter();
      }

      /// <summary>
      /// Configures the given filter by filtertype using its associated property page
      /// </summary>
      /// <param name="ft"></param>
      public void ConfigureFilter(FilterTypes ft)
      {
         this.m_Filters[(int)ft].ConfigureFilter();
      }

        /// <summary>
        /// Configures the given filter by filtertype using its associated property page
        /// </summary>
        /// <param name="ft"></param>
        public void ConfigureFilterAsBase(FilterTypes ft)
        {
            this.m_Filters[(int)ft].ConfigureFilterAsBase();
        }
        


        /// <summary>
      /// Returns the filter instance for the given filter type after configuring
      /// </summary>
      /// <param name="ft"></param>
      /// <returns></returns>
      public IBaseFilter GetAndConfigureFilter(FilterTypes ft)
      {
          return this.m_Filters[(int)ft].GetAndConfigureFilter();     
      }

      public IBaseFilter GetAndConfigureResizingFilter()
      {
          return this.m_ReSizingFilter.GetAndConfigureFilter();
      }


      /// <summary>
      /// Returns a FilterDescription object initialized from the XML profile
      /// </summary>
      /// <param name="ft"></param>
      /// <returns></returns>
      public FilterDescription GetFilterDescription(FilterTypes ft)
      {
         return this.m_Filters[(int)ft];
      }

      /// <summary>
      /// Shortcut to set only the private IBaseFilter object
      /// </summary>
      /// <param name="ft"></param>
      public void SetFilter(FilterTypes ft, IBaseFilter filter)
      {
         this.m_Filters[(int)ft].Filter = filter;
         // The filter's class id and filter file, as the shipped profile names them, so that a
         // saved AlmeVo filter is loaded again from its file.
         if (filter != null)
         {
            Guid classId;
            filter.GetClassID(out classId);
            this.m_Filters[(int)ft].guid = classId.ToString().ToUpper();
            this.m_Filters[(int)ft].filename = @"filters\" + this.m_Filters[(int)ft].guid + ".ax";
         }
      }

      /// <summary>
      /// Sets the name and, from it, the AlmeVo flag that CacheProfile writes
      /// </summary>
      public void SetFilterName(FilterTypes ft, string name)
      {
         this.m_Filters[(int)ft].FilterName = name;
         this.SetIsAlmeVoFilterFlag(this.m_Filters[(int)ft]);
      }


      /// <summary>
      /// Loads the encoding profile from the indicated file
      /// </summary>
      /// <param name="profileFile"></param>
      /// <exception cref="System.Exception"/>
      public virtual void Load(string profileFile)
      {
          XPathDocument xmlProfile = null;
         try {
            xmlProfile = new XPathDocument(profileFile);
         } catch (Exception ) {
            // Any load or parse failure surfaces as a plain Exception that carries only the file
            // name. The original error is not kept.
            throw new Exception("Profile: cannot access XML profile file " + profileFile);
         }

         XPathNavigator navv = xmlProfile.CreateNavigator();
         XPathNavigator navProfile = XMLTools.GetRequiredSingleNode(navv, VideoProfile.vbRootTag);

         // A missing version attribute falls back to the current schema version, 1.
         this.m_SchemaVersion = XMLTools.GetInt32Attribute(navProfile, VideoProfile.vbSchemaVersionAttr, VideoProfile.vbSchemaVersion).Value;
         this.m_ProfileName = XMLTools.GetRequiredStringAttribute(navProfile, ProfileSettings.CT_PROFILENAME);
            this.m_OutputFileType = XMLTools.GetRequiredStringAttribute(navProfile, ProfileSettings.CT_OUTPUTTYPE);
         this.m_IsEditable = XMLTools.GetRequiredBoolAttribute(navProfile, VideoProfile.vbFilterIsEditable);
         this.m_IsReize = XMLTools.GetRequiredBoolAttribute(navProfile, VideoProfile.vbFilterResizeEnabled);

            // For WMV output only the WMV profile name is read, from the VideoEncoderFilter
            // element, and the method returns. The filter slots and the resizer are left as they
            // were before Load.
            if (this.m_OutputFileType == OgmConvertorVB.ProfileSettings.CT_WMV)
            {
                XPathNavigator navFilters = XMLTools.GetRequiredSingleNode(navProfile, VideoProfile.vbFilterList);
                XPathNavigator navVideoEncoder = XMLTools.GetRequiredSingleNode(navFilters, VideoProfile.FilterTypes.VideoEncoderFilter.ToString());
                this.WMVProfileName = XMLTools.GetRequiredStringAttribute(navVideoEncoder, ProfileSettings.CT_WMVPROFILE);
                return;
            }

         XPathNavigator navFilterList = XMLTools.GetRequiredSingleNode(navProfile, VideoProfile.vbFilterList);

            foreach (VideoProfile.FilterTypes ft in Enum.GetValues(typeof(VideoProfile.FilterTypes)))
            {
                // Each filter element is optional and is found by the enum member's name. Renaming
                // a member breaks reading existing profile files.
                XPathNavigator navFilter = XMLTools.GetSingleNode(navFilterList, ft.ToString());
                if (navFilter != null)
                {
                        // Slot 0 is VideoEncoderFilter, which is looked up among video
                        // compressors. The audio encoder is looked up among audio compressors, and
                        // the muxer and file writer among legacy filters.
                        if (ft == FilterTypes.VideoEncoderFilter)
                            m_Filters[(int)ft] = FilterXmlHelper.CreateFilterDescription(navFilter, FilterCategory.VideoCompressorCategory);
                        else if (ft == FilterTypes.AudioEncoderFilter)
                            m_Filters[(int)ft] = FilterXmlHelper.CreateFilterDescription(navFilter, FilterCategory.AudioCompressorCategory);
                        else
                            m_Filters[(int)ft] = FilterXmlHelper.CreateFilterDescription(navFilter, FilterCategory.LegacyAmFilterCategory);
                }
            }

            // The resizer element is read only when the resize attribute is true. It then replaces
            // the resizer built in the constructor.
            if (m_IsReize)
         {
            XPathNavigator navResizer = XMLTools.GetSingleNode(navFilterList, VideoProfile.vbResizingFilter);
            this.m_ReSizingFilter = FilterXmlHelper.CreateFilterDescription(navResizer, FilterCategory.LegacyAmFilterCategory);
         }
      }

      /// <summary>
      /// Writes the cached profile to xml, using the profile name in the XML profiles folder
      /// </summary>
      public void Save()
      {
          // The file name is the profile name plus ".xml" in the profiles folder. A profile named
          // "Fast" is written as "<folder>\Fast.xml".
          string fileName = FilterHolder.PathsProvider.GetInstance().XmlProfilesPath();
          fileName = fileName + @"\" + ProfileName + @".xml";
        // Save writes only what CacheProfile last built. Nothing is written if CacheProfile was
        // never called, and later edits are not saved until it is called again.
        if (this.m_profile_dom != null) {
          this.m_profile_dom.Save(fileName);
        }
      }

      /// <summary>
      /// Builds the xml document of the profile that Save() writes out
      /// </summary>
      public void CacheProfile()
      {         
         // This builds the same layout that Load reads: a Profile root with version, name, output
         // type, isEditable and resize attributes, holding a Filters element.
         m_profile_dom = new XmlDocument();
         XmlElement pnode = XMLTools.AddSubNode(m_profile_dom, m_profile_dom, VideoProfile.vbRootTag);
         XMLTools.AddAttribute(m_profile_dom, pnode, VideoProfile.vbSchemaVersionAttr, this.m_SchemaVersion);
         XMLTools.AddAttribute(m_profile_dom, pnode, ProfileSettings.CT_PROFILENAME, this.m_ProfileName);
         XMLTools.AddAttribute(m_profile_dom, pnode, ProfileSettings.CT_OUTPUTTYPE, this.m_OutputFileType);
         XMLTools.AddAttribute(m_profile_dom, pnode, VideoProfile.vbFilterIsEditable, this.IsEditable.ToString());
         XMLTools.AddAttribute(m_profile_dom, pnode, VideoProfile.vbFilterResizeEnabled, this.Resize.ToString());
         
            XmlElement filtersNode = XMLTools.AddSubNode(m_profile_dom, pnode, vbFilterList);            

            // A WMV profile is written with only a VideoEncoderFilter element that holds the WMV
            // profile name, mirroring the early return in Load.
            if (this.m_OutputFileType == OgmConvertorVB.ProfileSettings.CT_WMV)
            {
                XmlElement encoderProfile = XMLTools.AddSubNode(m_profile_dom, filtersNode, VideoProfile.FilterTypes.VideoEncoderFilter.ToString());
                XMLTools.AddAttribute(m_profile_dom, encoderProfile, ProfileSettings.CT_WMVPROFILE, this.WMVProfileName);
                // The WMV encoder element is always marked as not editable.
                XMLTools.AddAttribute(m_profile_dom, encoderProfile, VideoProfile.vbFilterIsEditable, false) ;
                return;
            }

         // Every slot that holds a description is written, placeholders included; a slot left
         // empty by Load stays out.
         foreach (VideoProfile.FilterTypes ft in Enum.GetValues(typeof(VideoProfile.FilterTypes))) {
            FilterDescription fd = this.m_Filters[(int)ft];            
            if (fd == null) continue;
            XmlElement pfilter = FilterXmlHelper.WriteFilterElement(m_profile_dom, 
                                                         filtersNode, 
                                                         fd.name,
                                                         fd.guid,
                                                         fd.filename,
                                                         fd.IsAlmeVoFilter,
                                                         fd.Filter,
                                                         ft.ToString());
            // Each description is pointed at its element in the newly built document, so it refers
            // to this cache until the next CacheProfile call.
            fd.XMLNode = pfilter.CreateNavigator();
         }

         // The resizer is written with no guid or file name and is always flagged as AlmeVo.
         if (this.Resize) {
            XmlElement eres = FilterXmlHelper.WriteFilterElement(m_profile_dom,
                                                        filtersNode,
                                                        this.m_ReSizingFilter.name,
                                                        null,
                                                        null,
                                                        true,
                                                        this.m_ReSizingFilter.Filter,
                                                        VideoProfile.vbResizingFilter);
            this.m_ReSizingFilter.XMLNode = eres.CreateNavigator();
         }
      }

      /// <summary>
      /// Compares two profiles by their profile name
      /// </summary>
      /// <param name="obj"></param>
      /// <returns></returns>
      public int CompareTo(object obj)
      {
         VideoProfile profile = (VideoProfile)obj;
         return this.m_ProfileName.CompareTo(profile.m_ProfileName);
      }

        #endregion

        #region Convencience Variables

        /// <summary>
        /// Root folder of the video profiles
        /// </summary>
        public static string VideoProfilesRootDir
        {
            get
            {
                return ProfileSettings.CT_PLUGINNAME + LayoutSettings.Instance().VersionString();
            }
        }



        /// <summary>
        /// The name of the profile
        /// </summary>
        public string ProfileName
        {
            get
            { return this.m_ProfileName; }
            set
            {
                this.m_ProfileName = value;
                this.OnPropertyChanged(ProfileSettings.CT_PROFILENAME);
            }
        }

        /// <summary>
        /// Get/set the video encoder IBaseFilter
        /// </summary>
        public IBaseFilter VideoEncoder {
         // The encoder, muxer and writer accessors index the array directly and expect their slot
         // to be filled.
         get { return this.m_Filters[(int)VideoProfile.FilterTypes.VideoEncoderFilter].Filter; }
         set {
            // The setter recomputes the AlmeVo flag from the stored name, not from the filter
            // instance. Set the name first for the flag to follow it.
            this.m_Filters[(int)VideoProfile.FilterTypes.VideoEncoderFilter].Filter = value;
            this.SetIsAlmeVoFilterFlag(this.m_Filters[(int)VideoProfile.FilterTypes.VideoEncoderFilter]);
         }
      }

      /// <summary>
      /// Get/set the video encoder name
      /// </summary>
      public string VideoEncoderName {
         get { return this.m_Filters[(int)VideoProfile.FilterTypes.VideoEncoderFilter].name; }
         set { this.m_Filters[(int)VideoProfile.FilterTypes.VideoEncoderFilter].name = value; }
      }

        /// <summary>
        /// Get/set the audio encoder IBaseFilter
        /// </summary>
        public IBaseFilter AudioEncoder
        {
            get
            {
                // Unlike the other accessors, the audio getter returns null when the audio slot is
                // empty. The setter still expects a filled slot.
                if (this.m_Filters[(int)VideoProfile.FilterTypes.AudioEncoderFilter] == null)
                    return null;
                return this.m_Filters[(int)VideoProfile.FilterTypes.AudioEncoderFilter].Filter; }
            set
            {
                this.m_Filters[(int)VideoProfile.FilterTypes.AudioEncoderFilter].Filter = value;
                this.SetIsAlmeVoFilterFlag(this.m_Filters[(int)VideoProfile.FilterTypes.AudioEncoderFilter]);
            }
        }

      /// <summary>
      /// Get/set the audio encoder name
      /// </summary>
      public string AudioEncoderName {
            get { return this.m_Filters[(int)VideoProfile.FilterTypes.AudioEncoderFilter].name; }
            set { this.m_Filters[(int)VideoProfile.FilterTypes.AudioEncoderFilter].name = value; }
      }

      /// <summary>
      /// Get/set the video muxer IBaseFilter
      /// </summary>
      public IBaseFilter VideoMuxer
      {
         get { return this.m_Filters[(int)VideoProfile.FilterTypes.MuxerFilter].Filter; }
         set
         {
            this.m_Filters[(int)VideoProfile.FilterTypes.MuxerFilter].Filter = value;
            this.SetIsAlmeVoFilterFlag(this.m_Filters[(int)VideoProfile.FilterTypes.MuxerFilter]);
         }
      }

      /// <summary>
      /// Get/set the video muxer name
      /// </summary>
      public string VideoMuxerName {
         get { return this.m_Filters[(int)VideoProfile.FilterTypes.MuxerFilter].name; }
         set { this.m_Filters[(int)VideoProfile.FilterTypes.MuxerFilter].name = value; }
      }

      /// <summary>
      /// Get/set the file writer IBaseFilter
      /// </summary>
      public IBaseFilter FileWriter
      {
         get { return this.m_Filters[(int)VideoProfile.FilterTypes.FileWriterFilter].Filter; }
         set
         {
            this.m_Filters[(int)VideoProfile.FilterTypes.FileWriterFilter].Filter = value;
            this.SetIsAlmeVoFilterFlag(this.m_Filters[(int)VideoProfile.FilterTypes.FileWriterFilter]);
         }
      }

      /// <summary>
      /// Get/set the file writer name
      /// </summary>
      public string FileWriterName {
         get { return this.m_Filters[(int)VideoProfile.FilterTypes.FileWriterFilter].name; }
         set { this.m_Filters[(int)VideoProfile.FilterTypes.FileWriterFilter].name = value; }
      }

      /// <summary>
      /// Get/set the AlmeVo resizing filter
      /// </summary>
      public IBaseFilter ResizingFilter
      {
         // This expects a resizer, which exists after the file constructor but is null after the
         // parameterless one.
         get { return this.m_ReSizingFilter.Filter; }
         set {
            this.m_ReSizingFilter.Filter = value;
            this.SetIsAlmeVoFilterFlag(this.m_ReSizingFilter);
         }
      }

      /// <summary>
      /// Get/set the AlmeVo resizing filter name
      /// </summary>
      public string ResizingFilterName {
         get { return this.m_ReSizingFilter.name; }
         set { this.m_ReSizingFilter.name = value; }
      }

      /// <summary>
      /// Get/set the output video file type
      /// </summary>
      public string OutputFileType {
         get { return this.m_OutputFileType; }
         set { this.m_OutputFileType = value; }
      }

      /// <summary>
      /// Get/set the WMV profile name
      /// </summary>
      public string WMVProfileName {
         get { return this.m_WMVProfileName; }
         set { this.m_WMVProfileName = value; }
      }

      /// <summary>
      /// Handling of the choice between editable and basic mode
      /// </summary>
      public bool IsEditable {
         get { return this.m_IsEditable; }
         set { this.m_IsEditable = value; }
      }

      /// <summary>
      /// Test if IMPLICIT resize is on
      /// </summary>
      public bool Resize {
         get { return this.m_IsReize; }
         set { this.m_IsReize = value; }
      }

      /// <summary>
      /// Marks the filter as a AlmeVo filter when its name says so
      /// </summary>
      /// <param name="fd"></param>
      private void SetIsAlmeVoFilterFlag(FilterDescription fd)
      {
         // A null name leaves the existing flag unchanged. Otherwise the flag is set by a
         // case-insensitive substring match on "ALMEVO", so "AlmeVo AVC" is flagged.
         if (fd.name != null) {
            string s = fd.name.ToUpper();
            if (s.Contains(VideoProfile.vbAlmeVo)) {
               fd.IsAlmeVoFilter = true;
            }
            else {
               fd.IsAlmeVoFilter = false;
            }
         }
      }

      /// <summary>
      /// The order of these members sets the array index of each slot, and their names are used as
      /// the XML element names. Reordering or renaming them changes both.
      /// </summary>
      public enum FilterTypes
      {
         VideoEncoderFilter,
         AudioEncoderFilter,
         MuxerFilter,
         FileWriterFilter
      }

      #endregion
   }
}
