/*
 * Holds one project's gauges, data profiles, video input, titles, overscan and chart settings, and
 * reads and writes them as an XML project file in the project directory. Load parses that file
 * into the fields and asks the user to relocate missing data or video files. It drops profiles
 * whose data cannot be opened, remapping gauge input indices as it goes, then builds live gauges
 * from the GaugeSettings. Positions in dataProfileList are shared state: gauge input mappings and
 * refDalteNoIndex name profiles by index, so InsertDataProfile and RemoveDataProfile shift them to
 * match. DrawGauges renders gauges and the fading start and end titles for a sample time, and Save
 * writes the same tree back; a template flag on Load and Save limits both to the template part.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using MessageBox = System.Windows.MessageBox;


using DefaultFileVersioning;

namespace UltraGauge
{
	/// <summary>
    /// Project encapsulates one or more renderable Gauges and the
	/// videos, datafile and control panel bindings which are associated
	/// with each.
	/// </summary>
    public class Project : IDisposable

    {
        #region constants
        /// <summary>
        /// Load compares the file's version attribute to this value. A file without the attribute
        /// reads as version 1, and any mismatch is handed to the versioned file set for upgrade
        /// instead of being parsed.
        /// </summary>
        private const int PROJECT_VERSION = 2;

        /// <summary>
        /// Load combines this name with the project directory, and Save appends it to the directory
        /// path.
        /// </summary>
        public const string PROJECT_FILENAME = "project.cdp";
        /// <summary>
        /// Element and attribute names of the project XML. Load reads and Save writes these same
        /// names, so renaming one stops files saved under the old name from loading.
        /// </summary>
        private const string PROJECT_NODENAME = "Project";
        private const string PROJECT_VERSION_ATTRIB = "version";

        private const string INFORMATION_NODENAME = "Information";
        private const string NOTES_NODENAME = "Notes";
        private const string START_TITLE_NODENAME = "StartTitle";
        private const string END_TITLE_NODENAME = "EndTitle";
        private const string INPUT_SETTINGS_NODENAME = "InputSettings";

        private const string DATA_FILES_NODENAME = "DataFiles";
        private const string DATA_FILE_NODENAME = "DataFile";

        private const string VIDEO_FILES_NODENAME = "VideoFiles";
        private const string VIDEO_FILE_NODENAME = "VideoFile";
        private const string TRIM_START_ATTRIB = "trimStart";
        private const string TRIM_END_ATTRIB = "trimEnd";
        private const string VIDEO_UNIQUE_ID_ATTRIB = "videoUniqueID";

        private const string OUTPUT_SETTINGS_NODENAME = "OutputSettings";
        private const string VIDEO_NODENAME = "Video";
        private const string VIDEO_PROFILE_NODENAME = "Profile";

        private const string OVERSCAN_SETTINGS_NODENAME = "OverscanSettings";
        private const string USE_SAFE_AREA_ATTRIB = "useSafeArea";
        private const string SHOW_SAFE_AREA_ATTRIB = "showSafeArea";
        private const string PERCENTAGE_ATTRIB = "percentage";

        private const string GAUGE_SETTINGS_NODENAME = "GaugeSettings";
        private const string CHART_SETTINGS_NODENAME = "ChartSettings";
        #endregion

        #region static video file extension constants
        /// <summary>
        /// Video file type names; the open dialog in VerifyVideoFilePath offers the same four
        /// extensions.
        /// </summary>
        public const string AVI_FILE_TYPE = "avi";
        public const string WMV_FILE_TYPE = "wmv";
        public const string MPG_FILE_TYPE = "mpg";
        public const string MP4_FILE_TYPE = "mp4";
        #endregion

        #region public interface
        /// <summary>
        /// Initialize an empty project
        /// </summary>
        public Project( string dirName )
        {
            // Defaults for an empty project. Load overwrites most of these from the file.
            projectVersion = PROJECT_VERSION;
            // The project name is the last directory in the path; for example, a directory path
            // ending in "Race1" gives "Race1".
            projectName = new DirectoryInfo( dirName ).Name;
            notes = "";
            videoInputFile = "";
            videoUniqueID = "";
            gaugeSettingsList = new List<GaugeSettings>();
            gaugeList = new ObservableCollection<Gauge>();
            dataProfileList = new ObservableCollection<DataProfile>();
            videoProfileName = "";
            // A negative end trim means none is set. DrawGauges and IsTitleTime skip the end title
            // while it stays negative.
            videoEndTrim = -1;
            projectDirName = dirName;

            startTitle = new TitleData();
            endTitle = new TitleData();

            showSafeArea = true;
            // With the safe area in use, 10 percent insets titles by 5 percent on each side; for a
            // width of 720 that is 36 pixels.
            overscanPercentage = 10;
            // -1 means no dalteno profile has been chosen as reference, and the scalars stay at
            // 1.0.
            refDalteNoIndex = -1;
            refDalteNoScalarX = refDalteNoScalarY = 1.0;

            // The chart manager is given this project when it is created.
            chartManager = new ChartManager( this );
		}

        /// <summary>
        /// The finalizer passes false, so it only sets the disposed flag. Gauges and titles are
        /// released only through Dispose().
        /// </summary>
        ~Project()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            // Passes true so gauges and titles are disposed, then suppresses the finalizer because
            // the work is done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose( bool disposing )
        {
            // The disposed flag makes a second call do nothing.
            if ( !disposed )
            {
                if (disposing == true)
                {
                    // Disposes every gauge and empties gaugeList; the titles follow, with null
                    // checks because the title setters accept any value.
                    ClearGauges();
                    if (startTitle != null)
                    {
                        startTitle.Dispose();
                    }
                    if ( endTitle != null )
                    {
                        endTitle.Dispose();
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Handle case where datafile was added to or cleared from the set of current datatypes.
        /// This requires us to re-setup gauge bindings as requested.
        /// </summary>
        public void DataTypesChanged()
        {
            // Rebuilds every gauge against the current profile list and reports settings that no
            // longer yield a gauge.
            SetupGauges( true );
        }

        public void ClearGauges()
        {
            // Each gauge is disposed before the list is emptied. GaugeSettings are kept, so
            // SetupGauges can rebuild the gauges later.
            foreach (Gauge gauge in gaugeList)
            {
                gauge.Dispose();
            }
            gaugeList.Clear();
        }

		/// <summary>
		/// Load project definition from a project file.
        /// The project file may have embedded references to one or more
        /// datafiles. These files may not always be available, and may need
        /// to be replaced from within the UltraGauge app.
		/// </summary>
		/// <param name="template">true to load only the template part of the project</param>
        public void Load( bool template )
        {
            // Stays null in template mode, which skips the removal loop further down.
            IList<int> dataProfilesToRemove = null;
            // Set when the stored video path is dropped; every profile is then marked unsynced.
            bool needToUpdateProjectFile = false;

            // Maps each missing data file path to the replacement the user picked.
            // ChartManager.DeSerialize receives it with the chart settings.
            Dictionary<string, string> changedDataFilesMap = new Dictionary<string, string>();
            // Cleared here; VerifyFilePath and VerifyVideoFilePath set it again if the user picks
            // a new file location.
            needToSave = false;
            string projectFilename = Path.Combine( projectDirName, PROJECT_FILENAME );

            XPathDocument doc = new XPathDocument(projectFilename); 
		    XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator projectRootNode = XMLTools.GetRequiredSingleNode( nav, PROJECT_NODENAME );
            // A missing version attribute reads as 1.
            projectVersion = XMLTools.GetInt32Attribute( projectRootNode, PROJECT_VERSION_ATTRIB, 1 ).Value;

            // On a version mismatch nothing below is parsed. If the versioned file set rewrites
            // the file, Load runs again on the new file. Otherwise the fields keep their earlier
            // values.
            if ( projectVersion != PROJECT_VERSION )
            {
                if (DefaultVersionedFileSet.Instance.RotateVersionsWithTemplate( projectVersion, projectFilename, template ))
                {
                    Load( template ); // if we upgraded the project xml file, parse it as expected.
                }
                return;
            }

            // Both titles are read in template and full mode alike.
            XPathNavigator informationNode = XMLTools.GetRequiredSingleNode( projectRootNode, INFORMATION_NODENAME );
            XPathNavigator startTitleNode = XMLTools.GetRequiredSingleNode( informationNode, START_TITLE_NODENAME );
            startTitle.DeSerialize( startTitleNode );
            XPathNavigator endTitleNode = XMLTools.GetRequiredSingleNode( informationNode, END_TITLE_NODENAME );
            endTitle.DeSerialize( endTitleNode );

            XPathNavigator inputSettingsNode = XMLTools.GetRequiredSingleNode( projectRootNode, INPUT_SETTINGS_NODENAME );
            if ( !template )
            {
                dataProfilesToRemove = new List<int>();

                // Notes are read only in full mode; Save writes them only in full mode too.
                notes = XMLTools.GetRequiredStringValue(informationNode, NOTES_NODENAME);

                // load datafiles
                XPathNavigator dataFilesNode = XMLTools.GetRequiredSingleNode(inputSettingsNode,  DATA_FILES_NODENAME);
                XPathNodeIterator dataFilesIter = dataFilesNode.Select(DATA_FILE_NODENAME);
                // Starts at -1 so the first DataFile node gets index 0; the counter advances even
                // for files that fail, so it matches the position of the node in the saved file
                // and in dataProfileList, where failed profiles stay until they are removed below.
                int dataFileCounter = -1;
                while (dataFilesIter.MoveNext())
                {
                    dataFileCounter++;
                    // The "name" attribute chooses which stored data profile DataProfileManager
                    // loads from the project directory. The node's own project data is then
                    // applied to that profile.
                    string dataProfileName = XMLTools.GetRequiredStringAttribute(dataFilesIter.Current, "name");
                    DataProfile dataProfile = DataProfileManager.Singleton.LoadProjectDataProfile( projectDirName, dataProfileName );
                    dataProfile.DeSerializeProjectData( dataFilesIter.Current );
                    
                    // The "file" attribute holds the data file path. VerifyFilePath may replace it
                    // with a path the user chooses.
                    string dataFilePath = XMLTools.GetRequiredStringAttribute(dataFilesIter.Current, "file");

                    if ( !VerifyFilePath( ref dataFilePath, changedDataFilesMap ) )
                    {
                        // A profile whose file is missing is still added, so later DataFile nodes
                        // keep their indices. Its index is queued for removal.
                        dataProfileList.Add( dataProfile );
                        dataProfilesToRemove.Add( dataFileCounter );
                        continue;
                    }

                    // OpenDataFile returns null on success and an error message otherwise. For
                    // example, if the second of three nodes fails, all three profiles are added
                    // and dataProfilesToRemove is [1].
                    string dataProfileError = dataProfile.OpenDataFile(dataFilePath);
                    if (dataProfileError != null)
                    {
                        MessageBox.Show("Project tried to load a datafile for data profile '" + dataProfileName + "' from provided path '" + dataFilePath + "', but failed: " + dataProfileError, "Datafile could not be loaded" );
                        dataProfileList.Add( dataProfile );
                        dataProfilesToRemove.Add( dataFileCounter );
                    }
                    else
                    {
                        dataProfileList.Add(dataProfile);
                    }
                }

                // check video file
                XPathNavigator videoFilesNode = XMLTools.GetRequiredSingleNode(inputSettingsNode, VIDEO_FILES_NODENAME);
                XPathNavigator videoFileNode = XMLTools.GetRequiredSingleNode( videoFilesNode, VIDEO_FILE_NODENAME );
                // The video path is the element's text. An empty path means no video, and
                // VerifyVideoFilePath accepts it as is.
                videoInputFile = videoFileNode.Value;
                if ( !VerifyVideoFilePath( ref videoInputFile ) )
                {
                    // If the user does not pick a replacement, the video path is cleared.
                    videoInputFile = "";
                    needToUpdateProjectFile = true;
                }
                // The trims are stored as read. DrawGauges and IsTitleTime divide them by 1000 to
                // compare with sample times in seconds. A missing end trim defaults to -1, which
                // means unset.
                videoStartTrim = XMLTools.GetDoubleAttribute( videoFileNode, TRIM_START_ATTRIB, 0.0 ).Value;
                videoEndTrim = XMLTools.GetDoubleAttribute( videoFileNode, TRIM_END_ATTRIB, -1 ).Value;
                videoUniqueID = XMLTools.GetStringAttribute(videoFileNode, VIDEO_UNIQUE_ID_ATTRIB, "");
            }

            // The output video profile and overscan settings are read in both modes.
            XPathNavigator outputSettingsNode = XMLTools.GetRequiredSingleNode( projectRootNode, OUTPUT_SETTINGS_NODENAME );
            XPathNavigator videoSettingsNode = XMLTools.GetRequiredSingleNode(outputSettingsNode, VIDEO_NODENAME);
            videoProfileName = XMLTools.GetRequiredStringValue(videoSettingsNode, VIDEO_PROFILE_NODENAME);
            XPathNavigator overscanSettingsNode = XMLTools.GetRequiredSingleNode(outputSettingsNode, OVERSCAN_SETTINGS_NODENAME);
            useSafeArea = XMLTools.GetRequiredBoolAttribute(overscanSettingsNode, USE_SAFE_AREA_ATTRIB);
            showSafeArea = XMLTools.GetRequiredBoolAttribute(overscanSettingsNode, SHOW_SAFE_AREA_ATTRIB);
            overscanPercentage = XMLTools.GetRequiredInt32Attribute(overscanSettingsNode, PERCENTAGE_ATTRIB);

            // load gauge settings
            XPathNavigator guageSettingsNode = XMLTools.GetRequiredSingleNode( projectRootNode, GAUGE_SETTINGS_NODENAME );
            // Each Gauge element becomes one GaugeSettings, appended to gaugeSettingsList; the
            // list is not cleared here.
            XPathNodeIterator iter = guageSettingsNode.Select( "Gauge" );
            GaugeSettings gaugeSettings;
            while ( iter.MoveNext() )
            {
                gaugeSettings = new GaugeSettings( iter.Current, template );
                gaugeSettingsList.Add( gaugeSettings );
            }
            if ( dataProfilesToRemove != null )
            {
                // Worked example: recorded indices [1, 3] with mappings to profiles 1, 2 and 3.
                // Removing 3 clears mapping 3. Removing 1 then clears mapping 1 and moves mapping
                // 2 to 1, so it still names the same profile.
                for ( int i = dataProfilesToRemove.Count - 1; i >= 0; i-- )
                {
                    int dataProfilesToRemoveIndex = dataProfilesToRemove[i];
                    // Runs after gauge settings are loaded so each removal can clear or shift
                    // their data-file indices. Indices were recorded in file order and are removed
                    // in descending order, so each removal leaves the earlier recorded indices
                    // naming the profiles they named.
                    RemoveDataProfile(dataProfilesToRemoveIndex, false); // note this should be done after mapping config is in place above
                }
            }
            if ( needToUpdateProjectFile )
            {
                // Every remaining profile is marked unsynced when the video path was cleared.
                foreach (DataProfile dataProfile in dataProfileList)
                {
                    dataProfile.Synced = false;
                }
            }
            if ( !template )
            {
                // GPS extents and the reference dalteno profile must be set before gauges are
                // built, since gauges are configured against the loaded profiles.
                InitializeAllGPSData(); // must do this before setting up gauges.
                InitializeAllLapOffsets();
                ProjectManager.Singleton.InitializeProjectSandboxDir( DirName );
                // Gauges are built with complaints enabled so unusable gauge settings are
                // reported. The built gauges are then disposed before GaugeManager copies the
                // sandbox gauges to this project.
                SetupGauges( true );
                ClearGauges();
                GaugeManager.Singleton.CopySandboxGaugesToProject( this );
            }

            // ChartSettings is optional. A file without it gets one chart input for each loaded
            // data profile.
            XPathNavigator chartSettingsNode = XMLTools.GetSingleNode( projectRootNode, CHART_SETTINGS_NODENAME );
            if ( chartSettingsNode != null )
            {
                chartManager.DeSerialize( this, chartSettingsNode, changedDataFilesMap, template );
            }
            else
            {
                if ( dataProfileList.Count > 0 )
                {
                    foreach ( DataProfile dataProfile in dataProfileList )
                    {
                        chartManager.AddInput( dataProfile );
					}
                }
            }
        }

		/// <summary>
		/// Save project definition to a project file.
		/// </summary>
        public void Save( bool template )
        {
            if (projectDirName == null)
            {
                // Save cannot build the target path without a project directory.
                throw new Exception("in CodeProject.Save, no project directory name was specified");
            }

            // The whole file is rebuilt from the fields in the layout Load expects, and the
            // existing file is overwritten.
            XmlDocument doc = new XmlDocument();
            XmlElement ultraGaugeNode = XMLTools.AddSubNode( doc, doc, PROJECT_NODENAME );
            // Writes the version held in projectVersion, which is PROJECT_VERSION for a new
            // project or one loaded fully.
            XMLTools.AddAttribute( doc, ultraGaugeNode, PROJECT_VERSION_ATTRIB, projectVersion );

            XmlElement informationNode = XMLTools.AddSubNode(doc, ultraGaugeNode, INFORMATION_NODENAME);
            XmlElement startTitleNode = XMLTools.AddSubNode( doc, informationNode, START_TITLE_NODENAME );
            startTitle.Serialize( doc, startTitleNode );
            XmlElement endTitleNode = XMLTools.AddSubNode( doc, informationNode, END_TITLE_NODENAME );
            endTitle.Serialize( doc, endTitleNode );

            // InputSettings is written even in template mode, though empty there, because Load
            // fetches it in both modes.
            XmlElement inputNode = XMLTools.AddSubNode( doc, ultraGaugeNode, INPUT_SETTINGS_NODENAME );
            if ( !template )
            {
                XmlElement notesNode = XMLTools.AddSubNode(doc, informationNode, NOTES_NODENAME);
                XMLTools.AddNodeText(doc, notesNode, notes);
                // write datafile node
                XmlElement dataFilesNode = XMLTools.AddSubNode(doc, inputNode, DATA_FILES_NODENAME);
                // Profiles are written in list order. That order becomes the data-file indices
                // that gauge input mappings refer to on the next load.
                foreach (DataProfile dataProfile in dataProfileList)
                {
                    XmlElement dataFileNode = XMLTools.AddSubNode(doc, dataFilesNode, DATA_FILE_NODENAME);
                    dataProfile.SerializeProjectData(doc, dataFileNode);
                }

                // write video file node
                XmlElement videoFilesNode = XMLTools.AddSubNode(doc, inputNode, VIDEO_FILES_NODENAME);
                XmlElement videoFileNode = XMLTools.AddSubNode( doc, videoFilesNode, VIDEO_FILE_NODENAME );
                // An empty video path is written as empty text, and Load accepts it as "no video".
                XMLTools.AddNodeText( doc, videoFileNode, videoInputFile );
                XMLTools.AddAttribute( doc, videoFileNode, TRIM_START_ATTRIB, videoStartTrim );
                XMLTools.AddAttribute( doc, videoFileNode, TRIM_END_ATTRIB, videoEndTrim );
                XMLTools.AddAttribute( doc, videoFileNode, VIDEO_UNIQUE_ID_ATTRIB, videoUniqueID );
            }

            XmlElement outputNode = XMLTools.AddSubNode( doc, ultraGaugeNode, OUTPUT_SETTINGS_NODENAME );
            XmlElement videoNode = XMLTools.AddSubNode( doc, outputNode, VIDEO_NODENAME );
            XmlElement videoProfileNode = XMLTools.AddSubNode(doc, videoNode, VIDEO_PROFILE_NODENAME);
            XMLTools.AddNodeText(doc, videoProfileNode, videoProfileName);
            XmlElement overscanNode = XMLTools.AddSubNode(doc, outputNode, OVERSCAN_SETTINGS_NODENAME);
            XMLTools.AddAttribute(doc, overscanNode, USE_SAFE_AREA_ATTRIB, useSafeArea);
            XMLTools.AddAttribute(doc, overscanNode, SHOW_SAFE_AREA_ATTRIB, showSafeArea);
            XMLTools.AddAttribute(doc, overscanNode, PERCENTAGE_ATTRIB, overscanPercentage);

            XmlElement guageSettingsNode = XMLTools.AddSubNode( doc, ultraGaugeNode, GAUGE_SETTINGS_NODENAME );

            foreach (GaugeSettings gaugeSettings in gaugeSettingsList)
            {
                // write gauge node
                gaugeSettings.Serialize( doc, guageSettingsNode, template );
            }

            // The chart manager writes its own node under the project root.
            this.ChartManager.Serialize( doc, ultraGaugeNode, template );

            // needToSave is cleared only after the write returns; if doc.Save throws, the flag
            // stays set.
            doc.Save(projectDirName + "\\" + PROJECT_FILENAME);
            needToSave = false;
        }

		/// <summary>
		/// Uses provided Gauge Settings to make actual gauge instances
		/// </summary>
		/// <param name="complainAboutMissingGauges"></param>
        public void SetupGauges( bool complainAboutMissingGauges )
        {
            // Existing gauges are disposed first. Then one gauge is added per settings entry that
            // GetConfiguredGauge can build, and an entry that returns null adds no gauge.
            ClearGauges();
            Gauge gauge;
            foreach (GaugeSettings gaugeSettings in gaugeSettingsList)
            {
                gauge = gaugeSettings.GetConfiguredGauge( dataProfileList );
                if (gauge != null)
                {
                    gaugeList.Add( gauge );
                }
                else if ( complainAboutMissingGauges )
                {
                    // Shown only when the caller asks for complaints; otherwise an unusable entry
                    // is skipped silently.
                    MessageBox.Show( "Configuration for gauge '" + gaugeSettings.GaugeName + "' could not be used to configure a running gauge." );
                }
            }
        }

        public void SetupTitles()
        {
            // Configures both titles; the start title is configured before the end title.
            startTitle.Configure();
            endTitle.Configure();
        }

        /// <summary>
        /// call this method any time a gauge is externally changed to propigate
        /// the results to the project.gaugeList.
        /// </summary>
        /// <param name="changedGauge"></param>
        /// <returns>index of the replaced gauge, or -1 if no gauge has that name</returns>
        public int GaugeChanged( Gauge changedGauge )
        {
            // Finds the first gauge whose name matches, ignoring case under the current culture.
            // It configures a clone of the changed gauge with the settings at that same index and
            // puts the clone in the old gauge's slot. For example, gauges "Speed" and "RPM" with a
            // changed gauge named "rpm" return 1.
            int guageIndex = 0;
            foreach (Gauge gauge in gaugeList)
            {
                if (gauge.Name.Equals(changedGauge.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    Gauge gaugeToSave = (Gauge)changedGauge.Clone();
                    gaugeToSave.Configure(gaugeSettingsList[guageIndex], this.DataLoggerList);
                    // The old gauge is disposed before it leaves the list; the clone replaces it
                    // at the same position.
                    gaugeList[guageIndex].Dispose(); // dispose the gauge we werent using
                    gaugeList.RemoveAt( guageIndex );
                    gaugeList.Insert( guageIndex, gaugeToSave );
                    return guageIndex;
                }
                guageIndex++;
            }
            return -1;
        }

        private void TitleRenderHelper( Graphics buffer, int width, int height, double currentTime, double startTimeSecs, double endTimeSecs, TitleData titleData)
        {
            // The title shows only from startTimeSecs to endTimeSecs, both inclusive; outside that
            // window nothing is drawn.
            if ( currentTime < startTimeSecs || currentTime > endTimeSecs )
            {
                return;
            }
            double elapsed = currentTime - startTimeSecs;
            double remaining = endTimeSecs - currentTime;

            // Fade-out is tested before fade-in, so it wins when both apply. Example: window 0 to
            // 5 seconds with a 1 second fade-in and a 2 second fade-out. At 0.5 seconds the
            // opacity is 0.5 from the fade-in, and at 4 seconds it is 0.5 from the fade-out.
            double opacity = 1;
            if ( titleData.FadeOut && remaining <= titleData.FadeOutDurationSecs )
            {
                opacity = remaining / titleData.FadeOutDurationSecs;
            }
            else if ( titleData.FadeIn && elapsed <= titleData.FadeInDurationSecs)
            {
                opacity = elapsed / titleData.FadeInDurationSecs;
            }

            Color backgroundColor = titleData.BackgroundColor.Color;
            // Only the alpha is scaled and the RGB values are kept; an alpha of 200 at opacity 0.5
            // becomes 100.
            Color bg = System.Drawing.Color.FromArgb((int)(backgroundColor.A * opacity), (int)titleData.BackgroundColor.Color.R, (int)titleData.BackgroundColor.Color.G, (int)titleData.BackgroundColor.Color.B);
            Color textColor = titleData.TextSettings.ColorSettings.Color;
            Color fg = System.Drawing.Color.FromArgb((int)(textColor.A * opacity), (int)titleData.TextSettings.ColorSettings.Color.R, (int)titleData.TextSettings.ColorSettings.Color.G, (int)titleData.TextSettings.ColorSettings.Color.B);

            // The background covers the full width and height, not the safe area.
            RectangleF boundsMax = new RectangleF(0, 0, width, height);
            using (Brush backgroundBrush = new SolidBrush(bg))
            {
                buffer.FillRectangle(backgroundBrush, boundsMax);
            }

            int xoff = 0;
            int yoff = 0;
            if (useSafeArea)
            {
                // Worked example: width 720 with overscan 10 gives xoff 36, so the text bounds
                // start at 36 and are 648 wide.
                xoff = (int)((width * (overscanPercentage / 100.0)) / 2);
                yoff = (int)((height * (overscanPercentage / 100.0)) / 2);
            }
            RectangleF bounds = new RectangleF(xoff, yoff, width - (xoff * 2), height - (yoff*2));
            using (Brush foregroundBrush = new SolidBrush(fg))
            {
                // The text wraps and aligns within the inset bounds according to the title's
                // StringFormat.
                buffer.DrawString(titleData.Text, titleData.TextSettings.Font, foregroundBrush, bounds, titleData.TextSettings.StringFormat);
            }
        }

        public void DrawGauges(Graphics buffer, int width, int height, double sampleTime, bool flipY)
        {
            // The inner catch writes any drawing exception to Trace, and the outer finally resets
            // the transform either way. A gauge that throws ends the loop, so the gauges after it
            // and the titles are not drawn in that frame.
            try
            {
                try
                {
                    if (flipY)
                    {
                        // For flipY the origin moves down by height times YAspect, and Y is then
                        // scaled negatively, which mirrors everything drawn afterward vertically.
                        buffer.TranslateTransform(0, (float)(height * RenderVideo.YAspect));
                        buffer.ScaleTransform((float)(RenderVideo.XAspect), (float)(-RenderVideo.YAspect));
                    }
                    else
                    {
                        buffer.ScaleTransform((float)RenderVideo.XAspect, (float)RenderVideo.YAspect);
                    }
                    foreach (Gauge gauge in gaugeList)
                    {
                        // Gauges are drawn in list order, so later gauges paint over earlier ones.
                        gauge.Draw( buffer, 0, 0, dataProfileList, false );
                    }
                    if ( startTitle.Enabled )
                    {
                        // The start title window runs from 0 to the start trim plus its duration.
                        // For example, a trim of 2000 and a duration of 3 give 0 to 5 seconds.
                        // Titles are sized to RenderVideo's source size, not to the width and
                        // height passed in.
                        TitleRenderHelper( buffer, RenderVideo.SourceWidth, RenderVideo.SourceHeight, sampleTime, 0, videoStartTrim/1000.0 + startTitle.DurationSecs, startTitle );
                    }
                    if ( endTitle.Enabled && videoEndTrim >= 0 )
                    {
                        // The end title window runs from the end trim minus its duration to one
                        // second past the end trim. For example, an end trim of 60000 and a
                        // duration of 4 give 56 to 61 seconds, and a fade-out counts down to 61.
                        TitleRenderHelper( buffer, RenderVideo.SourceWidth, RenderVideo.SourceHeight, sampleTime, videoEndTrim/1000.0 - endTitle.DurationSecs, (videoEndTrim + 1000.0) / 1000.0, endTitle );
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Drawing gauges failed: " + ex);
                }
            }
            finally
            {
                // The transform is reset even after an error, so the next caller starts from an
                // identity transform.
                buffer.ResetTransform();
            }
        }

        public bool IsTitleTime( double currentTime )
        {
            // Uses the same window start as DrawGauges but has no lower bound, so any earlier time
            // also counts.
            if ( startTitle.Enabled && currentTime <= videoStartTrim / 1000.0 + startTitle.DurationSecs )
            {
                return true;
            }
            // Unlike DrawGauges, the end title window has no upper bound here; any time from its
            // start on returns true.
            if (endTitle.Enabled && videoEndTrim >= 0 && currentTime >= videoEndTrim / 1000.0 - endTitle.DurationSecs)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Adds the data profile to our list of data profiles.
        /// The DataProfile should be located in the project directory.
        /// </summary>
        /// <param name="newDataProfile"></param>
        public void AddDataProfile(DataProfile newDataProfile, bool forAddActionDo)
        {
            // The profile is always appended. When the flag is false it is only appended, with no
            // dalteno, GPS or lap setup.
            dataProfileList.Add(newDataProfile);
            if ( forAddActionDo )
            {
                if (newDataProfile.IsDalteNoData)
                {
                    // The first dalteno profile becomes the reference and supplies the latitude
                    // and longitude scalars; later ones copy the reference's parameters.
                    if (refDalteNoIndex < 0)
                    {
                        // The new profile is the last entry because it was just appended.
                        refDalteNoIndex = dataProfileList.Count - 1;
                        newDataProfile.GetLatitudeLongitudeScalar( out refDalteNoScalarX, out refDalteNoScalarY );
                    }
                    else
                    {
                        newDataProfile.UseRefDalteNoDataProfileParameters(dataProfileList[refDalteNoIndex], refDalteNoScalarX, refDalteNoScalarY);
                    }
                }
                // GPS extent and lap offsets are set up for the new profile only; the others keep
                // theirs.
                newDataProfile.InitializeGPSExtent();
                newDataProfile.InitializeLapOffsets();
            }
        }

        public void InsertDataProfile(int index, DataProfile dataProfile )
        {
            // Only indices change here; the inserted profile gets no GPS, lap or dalteno setup.
            // For example, inserting at 1 turns mappings 0, 1 and 2 into 0, 2 and 3.
            dataProfileList.Insert(index, dataProfile);
            InputMapping inputMapping;
            foreach (GaugeSettings gaugeSettings in gaugeSettingsList)
            {
                foreach (KeyValuePair<string, InputMapping> pair in gaugeSettings.InputMappings)
                {
                    inputMapping = pair.Value;
                    // Mappings at or past the insertion point shift up by one so they keep naming
                    // the same profile; refDalteNoIndex shifts the same way.
                    if (inputMapping.DataFileIndex >= index)
                    {
                        inputMapping.DataFileIndex += 1;
                    }
                }
            }
            if ( refDalteNoIndex >= index )
            {
                refDalteNoIndex++;
            }
        }

        /// <summary>
        /// Removes the data file from our list of data profiles.
        /// Also frees references to it. The file is not deleted.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveDataProfile( int index, bool forAddActionUndo )
        {
            InputMapping inputMapping;
            foreach (GaugeSettings gaugeSettings in gaugeSettingsList)
            {
                foreach (KeyValuePair<string, InputMapping> pair in gaugeSettings.InputMappings)
                {
                    inputMapping = pair.Value;
                    // Mappings to the removed profile are cleared to index -1 with no column, and
                    // mappings above it move down by one. For example, removing 1 turns mappings
                    // 0, 1 and 2 into 0, -1 and 1.
                    if (inputMapping.DataFileIndex == index)
                    {
                        inputMapping.DataFileIndex = -1;
                        inputMapping.DataColumn = null;
                    }
                    else if (inputMapping.DataFileIndex > index)
                    {
                        inputMapping.DataFileIndex -= 1;
                    }
                }
            }
            // The dalteno reference is only reset for an undo of an add. On other removals of
            // the reference profile, refDalteNoIndex keeps pointing at the same position.
            if ( forAddActionUndo && dataProfileList[index].IsDalteNoData && refDalteNoIndex == index)
            {
                refDalteNoIndex = -1;
                refDalteNoScalarX = refDalteNoScalarY = 1.0;
            }
            // The reference shifts down when a profile before it is removed, so it keeps naming
            // the same profile.
            if ( refDalteNoIndex > index )
            {
                refDalteNoIndex--;
            }
            // The removal comes last so the checks above can still read dataProfileList[index].
            dataProfileList.RemoveAt(index);
        }

        /// <summary>
        /// Determine whether the user clicked on a 'selected' gauge within
        /// this project. This is intended to find clicks for drag operations.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public bool SelectedGaugeClicked(int x, int y)
        {
            // Only selected gauges are tested, against their configured Left, Top, Width and
            // Height with edges included. The first hit returns true.
            foreach (Gauge gauge in gaugeList)
            {
                if ( gauge.Selected )
                {
                    if ( x >= gauge.Left && x <= ( gauge.Left + gauge.Width ) &&
                         y >= gauge.Top && y <= ( gauge.Top + gauge.Height ) )
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// search the gauges for one that contains x, y
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public Gauge FindGauge( float x, float y )
        {
            // The loop does not stop at a match, so the last matching gauge in list order is
            // returned; that is the one DrawGauges paints on top. Returns null when none match.
            Gauge retGauge = null;
            RectangleF selectionBox;

            foreach (Gauge gauge in gaugeList)
            {
                selectionBox = new RectangleF( 0, 0, 0, 0 );
                // The selection box is rebuilt for each gauge from an empty rectangle, so nothing
                // carries over between gauges.
                gauge.GetSelectionBox( 0, 0, true, ref selectionBox );
                if ( selectionBox.Contains( x, y ) )
                {
                    retGauge = gauge;
                }
            }
            return retGauge;
        }

        /// <summary>
        /// search the gauges for ones whose bounding box intercets with selectionRect.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="selectionRect"></param>
        public void FindGauges( ref List<Gauge> list, RectangleF selectionRect )
        {
            RectangleF theGaugesRectangle;
            // Gauges inside or overlapping the rectangle are appended to the caller's list, which
            // is not cleared first.
            foreach (Gauge gauge in gaugeList)
            {
                theGaugesRectangle = new RectangleF( gauge.Left, gauge.Top, gauge.Width, gauge.Height );
                if ( selectionRect.Contains( theGaugesRectangle ) || selectionRect.IntersectsWith( theGaugesRectangle ) )
                {
                    list.Add( gauge );
                }
            }
        }

        /// <summary>
        /// return the bounding box for all the selected gauges. Use it
        /// to update our selection rectangle 'selectionRect'. This takes into
        /// account total height and width of the gauge, not the configured width/height.
        /// </summary>
        /// <param name="selectionRect"></param>
        public void GetSelectionBox(ref RectangleF selectionRect)
        {
            // Builds the union of the selection boxes of all selected gauges. A width of 0 counts
            // as empty, so the first selected box seeds the union. A caller rectangle with a
            // nonzero width is folded into the result.
            foreach (Gauge gauge in gaugeList)
            {
                if ( gauge.Selected )
                {
                    RectangleF gaugeSelectionRect = new RectangleF( 0, 0, 0, 0 );
                    gauge.GetSelectionBox( 0, 0, true, ref gaugeSelectionRect );
                    if ( selectionRect.Width == 0 )
                    {
                        selectionRect.X = gaugeSelectionRect.Left;
                        selectionRect.Y = gaugeSelectionRect.Top;
                        selectionRect.Width = gaugeSelectionRect.Width;
                        selectionRect.Height = gaugeSelectionRect.Height;
                    }
                    else
                    {
                        // Right and bottom are captured before X and Y move, because Right and
                        // Bottom are computed from X and Y. Example: boxes (10,10,20,20) and
                        // (25,5,10,10) combine into X 10, Y 5, width 25, height 25.
                        float theRight = selectionRect.Right;
                        float theBottom = selectionRect.Bottom;
                        selectionRect.X = Math.Min( selectionRect.Left, gaugeSelectionRect.Left );
                        selectionRect.Y = Math.Min( selectionRect.Top, gaugeSelectionRect.Top );
                        selectionRect.Width = Math.Max( theRight, gaugeSelectionRect.Right ) - selectionRect.Left;
                        selectionRect.Height = Math.Max( theBottom, gaugeSelectionRect.Bottom ) - selectionRect.Top;
                    }
                }
            }
        }

        public void InitializeAllGPSData()
        {
            // The reference is cleared first so the first dalteno profile in list order becomes
            // the reference.
            refDalteNoIndex = -1;
            refDalteNoScalarX = refDalteNoScalarY = 1.0;
            int index = 0;
            foreach (DataProfile dataProfile in dataProfileList)
            {
                if (dataProfile.IsDalteNoData)
                {
                    if (refDalteNoIndex < 0)
                    {
                        // index tracks the profile's position, because refDalteNoIndex must be a
                        // list position.
                        refDalteNoIndex = index;
                        dataProfile.GetLatitudeLongitudeScalar( out refDalteNoScalarX, out refDalteNoScalarY );
                    }
                    else
                    {
                        dataProfile.UseRefDalteNoDataProfileParameters(dataProfileList[refDalteNoIndex], refDalteNoScalarX, refDalteNoScalarY);
                    }
                }
                // The GPS extent is set for every profile, after any dalteno parameters are
                // applied to it.
                dataProfile.InitializeGPSExtent();
                index++;
            }
        }

        public void InitializeAllLapOffsets()
        {
            // DataLoggerList is dataProfileList itself, so every loaded profile gets its lap
            // offsets.
            foreach (DataProfile dataProfile in DataLoggerList)
            {
                dataProfile.InitializeLapOffsets();
            }
        }

        public string Name { get { return projectName; } }
        /// <summary>
        /// The Notes, VideoInputFile and VideoProfileName setters mark the project as needing a
        /// save; the trim, title and overscan setters do not.
        /// </summary>
        public string Notes { get { return notes; } set { needToSave = true; notes = value; } }
        public string VideoInputFile { get { return videoInputFile; } set { needToSave = true; videoInputFile = value; } }
        /// <summary>
        /// A null value is stored as an empty string, so Save always writes a string attribute.
        /// </summary>
        public string VideoUniqueID { get { return videoUniqueID; } set { videoUniqueID = value == null ? "" : value; } } // if null set to ""
        public ObservableCollection<DataProfile> DataLoggerList { get { return dataProfileList; } }
        public ObservableCollection<Gauge> Gauges { get { return gaugeList; } }
        public IList<GaugeSettings> GaugeSettingsList { get { return gaugeSettingsList; } }
        public string VideoProfileName { get { return videoProfileName; } set { needToSave = true; videoProfileName = value; } }
        public bool NeedToSave { get { return needToSave; } set { needToSave = value; } }
        /// <summary>
        /// Setting the directory also renames the project to the new directory's last name
        /// component.
        /// </summary>
        public string DirName { get { return projectDirName; } set { projectDirName = value; projectName = new DirectoryInfo(projectDirName).Name; } }
        public double VideoStartTrim { get { return videoStartTrim; } set { videoStartTrim = value; } }
        public double VideoEndTrim { get { return videoEndTrim; } set { videoEndTrim = value; } }
        /// <summary>
        /// The title setters replace a title without disposing the previous one.
        /// </summary>
        public TitleData StartTitle { get { return startTitle; } set { startTitle = value; } }
        public TitleData EndTitle { get { return endTitle; } set { endTitle = value; } }
        public bool UseSafeArea { get {return useSafeArea; } set {useSafeArea = value; } }
        public bool ShowSafeArea { get { return showSafeArea; } set { showSafeArea = value; } }
        public int OverscanPercentage { get { return overscanPercentage; } set { overscanPercentage = value; } }
        public ChartManager ChartManager { get { return chartManager; } }

        #endregion

        #region private fields
        /// <summary>
        /// Returns true if the file exists or the user picks a replacement. Returns false if the
        /// user declines or cancels the dialog. A replacement updates the ref path, records the old
        /// and new paths in the map and sets needToSave. Dictionary.Add throws if the same missing
        /// path was already remapped during this load.
        /// </summary>
        private bool VerifyFilePath( ref string dataFilePath, Dictionary<string, string> changedDataFilesMap )
        {
            FileInfo fi = new FileInfo( dataFilePath );
            if ( !fi.Exists )
            {
                MessageBoxResult result = MessageBox.Show( "Project failed to find target file '" + dataFilePath + "'. Would you like to update the path to this file?", "Missing file " + fi.Name + " - update path?", MessageBoxButton.YesNo );
                if ( result != MessageBoxResult.Yes )
                {
                    return false;
                }
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Title = "Please specify new path to '" + fi.Name + "'";
                dlg.Filter = "CSV files (*.csv)|*csv";
                if ( dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK )
                {
                    return false;
                }
                changedDataFilesMap.Add( dataFilePath, dlg.FileName );
                dataFilePath = dlg.FileName;
                needToSave = true; // save in new location.
            }
            return true;
        }

        private bool VerifyVideoFilePath( ref string videoFilePath )
        {
            // A null or empty video path means no video and needs no check.
            if ( string.IsNullOrEmpty( videoFilePath ) )
            {
                return true;
            }
            FileInfo fi = new FileInfo( videoFilePath );
            if ( !fi.Exists )
            {
                MessageBoxResult result = MessageBox.Show( "Project failed to find video file '" + videoFilePath + "'. Would you like to update the path to this file?", "Missing video " + fi.Name + " - update path?", MessageBoxButton.YesNo );
                if ( result != MessageBoxResult.Yes )
                {
                    return false;
                }
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Title = "Please specify new path to video '" + fi.Name + "'";
                dlg.Filter = "Video files (*.avi;*.wmv;*.mpg;*.mp4)|*.avi;*.wmv;*.mpg;*.mp4";
                if ( dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK )
                {
                    return false;
                }
                // Unlike data files, a relocated video is not recorded in a path map; only the ref
                // path and needToSave change.
                videoFilePath = dlg.FileName;
                needToSave = true; // save in new location.
            }
            return true;
        }
        private bool disposed;
        /// <summary>
        /// Load sets this from the file's version attribute, and Save writes it back.
        /// </summary>
        private int projectVersion;
        private string projectName;
        private string projectDirName;
        private string notes;
        private string videoInputFile;
        private string videoUniqueID;
        /// <summary>
        /// Settings read from the file. SetupGauges builds gaugeList from them, and input mappings
        /// in them refer to dataProfileList indices.
        /// </summary>
        private List<GaugeSettings> gaugeSettingsList;
        private ObservableCollection<Gauge> gaugeList;
        /// <summary>
        /// Order matters: gauge input mappings and refDalteNoIndex hold positions in this list.
        /// </summary>
        private ObservableCollection<DataProfile> dataProfileList;
        private string videoProfileName;
        /// <summary>
        /// Set by the marked property setters and by file relocation; cleared by Save and at the
        /// start of Load.
        /// </summary>
        private bool needToSave;
        private double videoStartTrim;
        /// <summary>
        /// Negative means no end trim and disables the end title.
        /// </summary>
        private double videoEndTrim;
        private TitleData startTitle;
        private TitleData endTitle;
        private bool useSafeArea;
        private bool showSafeArea;
        private int overscanPercentage;
        private ChartManager chartManager;
        /// <summary>
        /// Position in dataProfileList of the reference dalteno profile, or -1 if there is none.
        /// InsertDataProfile and RemoveDataProfile keep it in step with the list.
        /// </summary>
        private int refDalteNoIndex;
        /// <summary>
        /// The latitude and longitude scalars taken from the reference profile and passed to later
        /// dalteno profiles; both are 1.0 when there is no reference.
        /// </summary>
        private double refDalteNoScalarX;
        private double refDalteNoScalarY;


        #endregion
    }
}
