/*
 * Upgrades a saved project XML file to project version 2 and saves the result to a given output
 * path; TRACE is defined so the Trace call for an unparsable logger type is compiled in. Upgrade
 * loads the document and sets the version. Unless only the version is wanted, it also rewrites
 * each DataFile entry: the entry's logger type picks a data profile, CopyProfileFile copies that
 * profile next to the project, the legacy time attributes are folded into a sync offset,
 * start/finish and lap defaults are added, and the lap splits are rebuilt. It then marks each
 * VideoFile and maps legacy gauge input column names to revised ones through two parallel arrays.
 */
#define TRACE

#region Using directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;


using UltraGauge;
using FileVersions;

#endregion

namespace BackupVersionModels
{
    /// <summary>
    /// A FileVersion whose Upgrade override does all the work in one pass over a single document;
    /// the other members are helpers it calls and tables it reads.
    /// </summary>
    class ProjectXmlUpgrader : FileVersion
    {
        #region Constructors and Destructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectXmlUpgrader()
            : base()
        {
        }
        #endregion


        #region Overridden methods
        /// <summary>
        /// The declared order sets each member's integer value from 0 to 4, and that value indexes
        /// _defaultDataProfiles, so the two lists must stay in the same order.
        /// </summary>
        enum DataLoggerType
        {
            G2X,
            Traqmate,
            DL1,
            AiM,
            Other
        }
        /// <summary>
        /// Updates the given project file and saves it to the output file
        /// </summary>
        /// <param name="fileName">The project file to update</param>
        /// <param name="outFile">name of output file</param>
        /// <param name="versionOnly">If true, only the version number is updated</param>
        public override void Upgrade(string fileName, string outFile, bool versionOnly)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external resources that the file refers to.
            doc.XmlResolver = null;
            doc.Load(fileName);
            FileInfo fInfo = new FileInfo(fileName);
            XmlNode projNode = XMLTools.GetFirstChildXmlNode(doc, Names.PROJECT_TAG);

            // set Project Version num
            int versAtIndex = XMLTools.GetAttributeIndex(projNode.Attributes, Names.PROJ_VERSION_TAG);
            if (versAtIndex >= 0)
            {
                // set version number
                XmlAttribute att = projNode.Attributes[versAtIndex];
                // Any earlier value is overwritten with "2", so a file that is already at version
                // 2 keeps that version.
                att.Value = (2).ToString();
            }
            else
            {
                XMLTools.AddAttribute(doc, projNode, Names.PROJ_VERSION_TAG, 2);
            }

            // When versionOnly is true, the block below is skipped, and the saved file differs
            // from the input only in the version attribute.
            if (!versionOnly)
            {
                // for each data file, update the track profile
                XmlNode inputNode = XMLTools.GetFirstChildXmlNode(projNode,Names.PROJECT_INPUT_TAG);
                            
                XmlNode dataFileParent = XMLTools.GetFirstChildXmlNode(inputNode, Names.PROJECT_INPUT_DATAFILES_TAG);
                foreach (XmlNode child in dataFileParent.ChildNodes)
                {
                    if (child.Name.Equals(Names.PROJECT_INPUT_DATAFILE_TAG))
                    {
                        // Other is the fallback when the type attribute is missing or cannot be
                        // parsed, and it selects the GENERIC profile.
                        DataLoggerType dft = DataLoggerType.Other;
                        int dftTypeIndex = XMLTools.GetAttributeIndex(child.Attributes, "type");
                        if (dftTypeIndex >= 0)
                        {
                            XmlAttribute att = child.Attributes[dftTypeIndex];
                            string val = att.Value;
                            // The type attribute is removed before parsing, so it is dropped from
                            // the output even when its value fails to parse.
                            child.Attributes.RemoveAt(dftTypeIndex);

                            try
                            {
                                // Enum.Parse is case-sensitive in this overload, so a value such
                                // as "dl1" throws and ends up as Other.
                                dft = (DataLoggerType)Enum.Parse(typeof(DataLoggerType), val);
                            }
                            catch
                            {
                                Trace.WriteLine("Enum value for: " + val + " could not be parsed in project file: " + fileName + ", using 'Other' in its place.");
                            }
                        }

                        // look in old project file format for track; set up profile accordingly
                        string prof = _defaultDataProfiles[((int) dft)];
                        // The profile object is kept here only to supply
                        // StartFinishDistanceThreshold further down.
                        DataProfile profile = UltraGauge.DataProfileManager.Singleton.GetProfile(prof);

                        // now take a look in the project file for legacy settings created 
                        // before data profiles were put into place
                        string profileFile = CopyProfileFile(fInfo.Directory.FullName, prof);
                        // Stays 0 unless both the current-time and sync-offset attributes are
                        // present.
                        double dataTimeOffset = 0;

                        // set the offset, if necessary

                        int currentTimeIndex = XMLTools.GetAttributeIndex(child.Attributes, Names.PROJ_USER_CURRENT_TIME_ATTR);
                        int syncOffsetIndex = XMLTools.GetAttributeIndex(child.Attributes, Names.PROJ_SYNC_OFFSET_ATTR);
                        
                        if ((currentTimeIndex >= 0) && (syncOffsetIndex >= 0))
                        {
                            double currentTime = double.Parse(child.Attributes[currentTimeIndex].Value);
                            double syncOffset = double.Parse(child.Attributes[syncOffsetIndex].Value);                       
                            // For example, currentTime 12.5 and syncOffset 2.0 give a
                            // dataTimeOffset of 10.5.
                            dataTimeOffset = currentTime - syncOffset;

                            // destroy the current time and sync offset
                            if (currentTimeIndex > syncOffsetIndex)
                            {
                                child.Attributes.RemoveAt(currentTimeIndex);
                                child.Attributes.RemoveAt(syncOffsetIndex);
                            }
                            else
                            {
                                child.Attributes.RemoveAt(syncOffsetIndex);
                                child.Attributes.RemoveAt(currentTimeIndex);
                            }
                        }

                        // These four are added only when absent, so existing trigger values
                        // survive. The attributes written below are added unconditionally.
                        AddAttributeIfMissing(doc, child, Names.PROJ_USER_DATA_TRIGGER_TIME, 0);
                        AddAttributeIfMissing(doc, child, Names.PROJ_USER_MEDIA_TRIGGER_TIME, 0);

                        AddAttributeIfMissing(doc, child, Names.PROJ_SYNC_DATA_TRIGGER_TIME_OFFSET, 0);
                        AddAttributeIfMissing(doc, child, Names.PROJ_SYNC_MEDIA_TRIGGER_TIME_OFFSET, 0);

                        // set up profile, offset
                        XMLTools.AddAttribute(doc, child, PROFILE_FILE_DATAFILE_ATTR, profileFile);
                        // The current time is written as 0, and the sync offset receives the
                        // difference computed above, or 0 when it could not be computed.
                        XMLTools.AddAttribute(doc, child, Names.PROJ_USER_CURRENT_TIME_ATTR, 0);
                        XMLTools.AddAttribute(doc, child, Names.PROJ_SYNC_OFFSET_ATTR, dataTimeOffset);

                        XMLTools.AddAttribute(doc, child, Names.PROJ_CLOSED_COURSE_ATTR, true);

                        // A version-1 file places no start/finish, so none is written: it is
                        // put at the start of the track as for a newly added file. The distance
                        // threshold is the chosen profile's.
                        XMLTools.AddAttribute(doc, child, RELATIVEDISTANCETHRESHOLD_ATTR, profile.StartFinishDistanceThreshold);

                        XMLTools.AddAttribute(doc, child, Names.PROJ_RELATIVE_DISTANCE_THRESHOLD_ENABLED, true);

                        XMLTools.AddAttribute(doc, child, Names.PROJ_RELATIVE_DISTANCE_THRESHOLD_IGNORE_FIRST_LAP, false);

                        XMLTools.AddAttribute(doc, child, Names.PROJ_RELATIVE_DISTANCE_THRESHOLD_IGNORE_LAST_LAP, false);

                        XMLTools.AddAttribute(doc, child, Names.PROJ_CONSTANT_LAP_FACTORY_HOLD_TIME, 0);

                        


                        // now update the Lap Splits, which are all subnodes of the dataFile node
                        List<LapSplitEntry> splits = new List<LapSplitEntry>();
                        // A data file may have no split descriptor node, in which case splitParent
                        // is null and no splits are collected.
                        XmlNode splitParent = XMLTools.GetFirstChildXmlNode(child, Names.PROJ_SPLIT_DESCRIPTORS_TAG);
                        if (splitParent != null)
                        {
                            foreach (XmlNode splitNode in splitParent.ChildNodes)
                            {
                                if (splitNode.Name.Equals(Names.PROJ_SPLIT_TAG))
                                {
                                    LapSplitEntry lps = new LapSplitEntry();
                                    // Each value is copied as a raw string with "" for a missing
                                    // attribute, so nothing is parsed and no number changes
                                    // format.
                                    lps.Name = GetXMLAttribute(splitNode, Names.PROJ_SPLIT_NAME_TAG, "");
                                    lps.Number = GetXMLAttribute(splitNode, Names.PROJ_SPLIT_NUMBER_TAG, "");
                                    lps.X = GetXMLAttribute(splitNode, Names.PROJ_SPLIT_X_TAG, "");
                                    lps.Y= GetXMLAttribute(splitNode, Names.PROJ_SPLIT_Y_TAG, "");
                                    splits.Add(lps);
                                }
                            }
                        }

                        // now delete current splitParentNode and replace with new one
                        if (splitParent != null)
                        {
                            // XmlNode.RemoveAll clears the children and attributes of the
                            // descriptor node but keeps the node itself in place, so it can be
                            // refilled below.
                            splitParent.RemoveAll();
                        }
                        // When splitParent is null the list is empty and this loop never runs, so
                        // AddSubNode is never given a null parent. Each rebuilt split has exactly
                        // the name, number, x and y attributes, in that order.
                        foreach (LapSplitEntry lps in splits)
                        {
                            XmlNode splitNode = XMLTools.AddSubNode(doc, splitParent, Names.PROJ_SPLIT_TAG);
                            XMLTools.AddAttribute(doc, splitNode, Names.PROJ_SPLIT_NAME_TAG, lps.Name);
                            XMLTools.AddAttribute(doc, splitNode, Names.PROJ_SPLIT_NUMBER_TAG, lps.Number);
                            XMLTools.AddAttribute(doc, splitNode, Names.PROJ_SPLIT_X_TAG, lps.X);
                            XMLTools.AddAttribute(doc, splitNode, Names.PROJ_SPLIT_Y_TAG, lps.Y);
                        }
                    }
                }

                // for each media file, update which id is FastestLapSamePos
                XmlNode mediaFileParent = XMLTools.GetFirstChildXmlNode(inputNode, Names.PROJECT_INPUT_VIDEOFILES_TAG);
                foreach (XmlNode child in mediaFileParent.ChildNodes)
                {
                    if (child.Name.Equals(Names.PROJECT_INPUT_VIDEOFILE_TAG))
                    {
                        // Every VideoFile gets this attribute with an empty value.
                        XMLTools.AddAttribute(doc, child, Names.PROJ_VIDEO_FASTEST_LAP_RELATION_ENABLED_ATTR, "");
                    }
                }

                
                // for each GaugeSetting, update the mapping parameters
                XmlNode gaugeSettingsParent = XMLTools.GetFirstChildXmlNode(projNode, Names.PROJECT_GAUGESETTINGS_TAG);
                {
                    foreach (XmlNode gsChild in gaugeSettingsParent.ChildNodes)
                    {
                        if (gsChild.Name.Equals(Names.PROJECT_GAUGESETTINGS_GAUGE_TAG))
                        {
                            foreach (XmlNode mpChild in gsChild.ChildNodes)
                            {
                                if (mpChild.Name.Equals(Names.GAUGESETTINGS_INPUTMAPPING_TAG))
                                {
                                    int valAtIndex = XMLTools.GetAttributeIndex(mpChild.Attributes, Names.INPUTMAPPING_COLUMN_TAG);
                                    if (valAtIndex >= 0)
                                    {
                                        // The value is trimmed before matching, so surrounding
                                        // whitespace does not stop a legacy name from being found,
                                        // and the trimmed form is what gets written back.
                                        string colValue = mpChild.Attributes[valAtIndex].Value.Trim();
                                        mpChild.Attributes.RemoveAt(valAtIndex);
                                        String newColumnName = null;
                                        bool invert = false;
                                        // A linear search over the legacy table. The first equal
                                        // entry decides the result, taken from the same index in
                                        // the revised table.
                                        for (int i = 0; i < _legacyFastestLapOnSamePosColumnNames.Length; i++)
                                        {
                                            if (_legacyFastestLapOnSamePosColumnNames[i].Equals(colValue))
                                            {
                                                newColumnName = _revisedFastestLapOnSamePosColumnNames[i];
                                                break;
                                            }
                                        }

                                        if (newColumnName == null)
                                        {
                                            // This branch handles prefixed names that are not in
                                            // the table. For example, "<Fast Lap, Same Pos -
                                            // Speed>" has the prefix and the one-character suffix
                                            // removed, which yields "Speed" with invert set to
                                            // true.
                                            if (colValue.StartsWith(ERROR_TENTATIVE_PREFIX))
                                            {
                                                invert = true;
                                                newColumnName = colValue.Substring(ERROR_TENTATIVE_PREFIX.Length, colValue.Length - ERROR_TENTATIVE_PREFIX.Length - ERROR_TENTATIVE_SUFFIX.Length);
                                            }
                                            else
                                            {
                                                // Any other column name is kept unchanged apart from
                                                // the trim.
                                                newColumnName = colValue;
                                            }
                                        }
                                        // The column attribute was removed above and is written
                                        // again here. The invert flag is always written as well,
                                        // and it is false unless the prefix branch ran.
                                        XMLTools.AddAttribute(doc, mpChild, Names.INPUTMAPPING_COLUMN_TAG, newColumnName);
                                        XMLTools.AddAttribute(doc, mpChild, Names.INPUTMAPPING_INVERT_TAG, invert);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The whole document is held in memory after Load, so outFile may name the same file
            // as fileName.
            doc.Save(outFile);
        }

        /// <summary>
        /// Adds the attribute with defaultValue.ToString() only when it is absent. An existing
        /// value, even an empty one, is left unchanged.
        /// </summary>
        void AddAttributeIfMissing(XmlDocument doc, XmlNode dataFileNode, string attributeName, object defaultValue)
        {
            int attributeIndex = XMLTools.GetAttributeIndex(dataFileNode.Attributes, attributeName);
            // Only an index below zero counts as absent, so an attribute that exists with an empty
            // value is left unchanged.
            if (attributeIndex < 0)
            {
                XMLTools.AddAttribute(doc, dataFileNode, attributeName, defaultValue.ToString());
            }
        }

        /// <summary>
        /// Returns the attribute's value, or defaultValue when the node has no such attribute.
        /// </summary>
        string GetXMLAttribute(XmlNode splitNode, string key, string defaultValue)
        {
            int attrInd = XMLTools.GetAttributeIndex(splitNode.Attributes, key);
            if (attrInd >= 0)
            {
                return splitNode.Attributes[attrInd].Value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Renames an attribute: its value is read, the old attribute is removed, and the same
        /// value is added under toAtName. If the node has no attribute named atName, nothing
        /// changes.
        /// </summary>
        void SaveXMLAttribute(XmlDocument doc, XmlNode parent, string atName, string toAtName)
        {
            int attrIndex = XMLTools.GetAttributeIndex(parent.Attributes, atName);
            if (attrIndex >= 0)
            {
                string val = parent.Attributes[attrIndex].Value;
                parent.Attributes.RemoveAt(attrIndex);
                XMLTools.AddAttribute(doc, parent, toAtName, val);
            }
        }

        /// <summary>
        /// Copies the named profile from the program's profile folder into the project's profile
        /// folder, creating that folder if needed, and returns the base name used for the copy.
        /// </summary>
        string CopyProfileFile(string projectDir, string profileName)
        {
            // Profile copies go into a folder inside the project's directory, named by
            // DataProfileManager.TrackLayoutsDirName.
            string transformDir = Path.Combine(projectDir, DataProfileManager.TrackLayoutsDirName);
            if (!Directory.Exists(transformDir))
            {
                Directory.CreateDirectory(transformDir);
            }

            string toFile = Path.Combine(transformDir, profileName + CONFIG_SUFFIX);
            String firstOutFileName = profileName;
            int numFiles = 0;
            // Picks the first free name so an existing profile file is never overwritten. If
            // profileName and profileName(1) both exist, the copy is named profileName(2).
            while (File.Exists(toFile))
            {
                firstOutFileName = profileName + "(" + ++numFiles + ")";
                toFile = Path.Combine(transformDir, firstOutFileName + CONFIG_SUFFIX);
                
            }
            // The source is always the unsuffixed profile file under the resources folder of the
            // layout root directory. Only the destination name changes.
            File.Copy(Path.Combine(Path.Combine(Configuration.LayoutSettings.Instance().RootDirectory(), RESOURCES_ROOT_DIR), profileName + CONFIG_SUFFIX), toFile);

            // Returns the base name without CONFIG_SUFFIX. Upgrade stores it in the data file's
            // name attribute.
            return firstOutFileName;
        }
        #endregion

        

        #region Constants
        /// <summary>
        /// Index-aligned with DataLoggerType: G2X maps to G2X3Hz, Traqmate to Traqmate, DL1 to DL1,
        /// AiM to AiMBlueTooth and Other to GENERIC.
        /// </summary>
        private string[] _defaultDataProfiles = { DataProfileManager.G2X3Hz, DataProfileManager.Traqmate, DataProfileManager.DL1, 
                                                  DataProfileManager.AiMBlueTooth, DataProfileManager.GENERIC};
        /// <summary>
        /// Parallel to _revisedFastestLapOnSamePosColumnNames, with 11 entries each. Entry i here
        /// becomes entry i there.
        /// </summary>
        static private string[] _legacyFastestLapOnSamePosColumnNames = {"<Fast Lap, Same Pos - 5 m", "<Fast Lap, Same Pos - 10 m", "<Fast Lap, Same Pos - 15 m", 
                                                                  "<Fast Lap, Same Pos - 20 m", "<Fast Lap, Same Pos - 25 m", "<Fast Lap, Same Pos - 30 m", 
                                                                  "<Fast Lap, Same Pos - 35 m", "<Fast Lap, Same Pos - 40 m", "<Fast Lap, Same Pos - 45 m", 
                                                                  "<Fast Lap, Same Pos - 50 m", ">Fast Lap, Same Pos - 50 m"};
        /// <summary>
        /// The last two entries are the same, so both the "&lt;" and "&gt;" 50 m legacy names map
        /// to FastestLapSamePos50m.
        /// </summary>
        static private string[] _revisedFastestLapOnSamePosColumnNames = {"FastestLapSamePos5m", "FastestLapSamePos10m", "FastestLapSamePos15m",
                                                                          "FastestLapSamePos20m", "FastestLapSamePos25m", "FastestLapSamePos30m",
                                                                          "FastestLapSamePos35m", "FastestLapSamePos40m", "FastestLapSamePos45m", 
                                                                          "FastestLapSamePos50m", "FastestLapSamePos50m"};
                                                                  
        /// <summary>
        /// Matches the start of the legacy names. Upgrade strips it from prefixed names that are
        /// not in the legacy table.
        /// </summary>
        private const string ERROR_TENTATIVE_PREFIX = "<Fast Lap, Same Pos - ";
        /// <summary>
        /// Only its length of one matters to Upgrade, which removes that many trailing characters
        /// without checking what they are.
        /// </summary>
        private const string ERROR_TENTATIVE_SUFFIX = ">";

        private const int MAPPING_COLUMN_AND_INVERT = 1;
        private const int MAPPING_COLUMN_ONLY = 2;

        /// <summary>
        /// String names of tags and attributes in the project format. Upgrade reads
        /// PROFILE_FILE_DATAFILE_ATTR and RELATIVEDISTANCETHRESHOLD_ATTR from this block and takes
        /// the other names it uses from Names.
        /// </summary>
        private const string PROJECT_VERSION_TAG = "version";
        private const string PROJECT_TAG = "Project";
        private const string PROJECT_INPUT_TAG = "InputSettings";
        private const string PROJECT_INPUT_DATAFILES_TAG = "DataFiles";
        private const string PROJECT_INPUT_DATAFILE_TAG = "DataFile";
        private const string DATAFILE_TYPE_ATTR = "type";
        private const string DATAFILE_DATA_TIME_ATTR = "dataSyncTime";
        private const string DATAFILE_VIDEO_TIME_ATTR = "mediaSyncTime";
        private const string PROJECT_INPUT_SPLITS_TAG = "LapSplits";
        private const string PROJECT_INPUT_SPLITNODE_TAG = "SplitNode";
        private const string PROJECT_INPUT_SPLITNODE_NAME_ATTR = "Name";
        private const string PROJECT_INPUT_SPLITNODE_NUMBER_ATTR = "Number";
        private const string PROJECT_INPUT_SPLITNODE_X_ATTR = "X";
        private const string PROJECT_INPUT_SPLITNODE_Y_ATTR = "Y";
        private const string PROJECT_INPUT_VIDEOFILES_TAG = "VideoFiles";
        private const string PROJECT_INPUT_VIDEOFILE_TAG = "VideoFile";
        private const string PROJECT_GAUGESETTINGS_TAG = "GaugeSettings";
        private const string PROJECT_GAUGESETTINGS_GAUGE_TAG = "Gauge";
        private const string GAUGESETTINGS_INPUTMAPPING_TAG = "InputMapping";
        private const string INPUTMAPPING_COLUMN_TAG = "dataColumn";
        private const string PROFILE_FILE_DATAFILE_ATTR = "name";
        private const string DATAFILE_DATA_CURRENTTIME_ATTR = "currentTime";
        private const string DATAFILE_DATA_SYNCOFFSET_ATTR = "syncOffset";
        private const string DATAFILE_CLOSEDCOURSE_ATTR = "closedCourse";
        private const string LAPSTARTX_ATTR = "lapStartX";
        private const string LAPSTARTY_ATTR = "lapStartY";
        private const string LAPENDX_ATTR = "lapEndX";
        private const string LAPENDY_ATTR = "lapEndY";
        private const string LAPTODRAW_ATTR = "lapToDraw";
        private const string RELATIVEDISTANCETHRESHOLD_ATTR = "startFinishDistanceThreshold";
        private const string RELATIVEDISTANCETHRESHOLD_SHOWAREA_ATTR = "showDistanceThreshold";
        private const string RELATIVEDISTANCETHRESHOLD_IGNOREFIRSTLAP_ATTR = "ignoreFirstLap";
        private const string RELATIVEDISTANCETHRESHOLD_IGNORELASTLAP_ATTR = "ignoreLastLap";
        private const string CONSTANTLAPFACTORY_ATTR = "lapTimeHoldSecs";

        private const string PROJECT_INPUT_SPLIT_TAG = "LapSplit";
        private const string SPLITNODE_NAME_TAG = "name";
        private const string SPLITNODE_NUMBER_TAG = "number";
        private const string SPLITNODE_X_TAG = "x";
        private const string SPLITNODE_Y_TAG = "y";

        private const string VIDEOFILE_FASTEST_LAP_DECISION_TAG = "videoUniqueID";
        private const string PROJECT_VIDEOFILE_FASTESTLAPSAMEPOS_STRING = "fromFastestLapSamePos";
        #endregion

        #region Private members
        /// <summary>
        /// Holds one split's four attribute values while the descriptor node is cleared and
        /// rebuilt.
        /// </summary>
        private class LapSplitEntry
        {
            public string Name;
            public string Number;
            public string X;
            public string Y;
        }
        #endregion
    }
}
