/*
 * Holds the element and attribute names of the project file as string constants, shared by the
 * code that reads, writes and upgrades it. Being const, each value is compiled into every place
 * that uses it. XML names match case-sensitively, so a changed value no longer finds nodes written
 * under the old one.
 */
namespace FileVersions
{
    /// <summary>
    /// Element and attribute names of the project file, as Project, DataProfile and GaugeSettings
    /// read and write them; the upgraders use them.
    /// </summary>
    public static class Names
    {
        public const string PROJECT_TAG = "Project";
        public const string PROJ_VERSION_TAG = "version";
        public const string PROJECT_INPUT_TAG = "InputSettings";
        public const string PROJECT_INPUT_DATAFILES_TAG = "DataFiles";
        public const string PROJECT_INPUT_DATAFILE_TAG = "DataFile";
        public const string PROJ_USER_CURRENT_TIME_ATTR = "currentTime";
        public const string PROJ_SYNC_OFFSET_ATTR = "syncOffset";
        public const string PROJ_USER_DATA_TRIGGER_TIME = "dataSyncTime";
        public const string PROJ_USER_MEDIA_TRIGGER_TIME = "mediaSyncTime";
        public const string PROJ_SYNC_DATA_TRIGGER_TIME_OFFSET = "dataSyncTimeOffset";
        public const string PROJ_SYNC_MEDIA_TRIGGER_TIME_OFFSET = "mediaSyncTimeOffset";
        public const string PROJ_CLOSED_COURSE_ATTR = "closedCourse";
        public const string PROJ_RELATIVE_DISTANCE_THRESHOLD_ENABLED = "showDistanceThreshold";
        public const string PROJ_RELATIVE_DISTANCE_THRESHOLD_IGNORE_FIRST_LAP = "ignoreFirstLap";
        public const string PROJ_RELATIVE_DISTANCE_THRESHOLD_IGNORE_LAST_LAP = "ignoreLastLap";
        public const string PROJ_CONSTANT_LAP_FACTORY_HOLD_TIME = "lapTimeHoldSecs";
        public const string PROJ_SPLIT_DESCRIPTORS_TAG = "LapSplits";
        public const string PROJ_SPLIT_TAG = "LapSplit";
        public const string PROJ_SPLIT_NAME_TAG = "name";
        public const string PROJ_SPLIT_NUMBER_TAG = "number";
        public const string PROJ_SPLIT_X_TAG = "x";
        public const string PROJ_SPLIT_Y_TAG = "y";
        public const string PROJECT_INPUT_VIDEOFILES_TAG = "VideoFiles";
        public const string PROJECT_INPUT_VIDEOFILE_TAG = "VideoFile";
        /// <summary>
        /// The constant's name and its string differ; the string is what appears in the file.
        /// </summary>
        public const string PROJ_VIDEO_FASTEST_LAP_RELATION_ENABLED_ATTR = "videoUniqueID";
        public const string PROJECT_GAUGESETTINGS_TAG = "GaugeSettings";
        public const string PROJECT_GAUGESETTINGS_GAUGE_TAG = "Gauge";
        public const string GAUGESETTINGS_INPUTMAPPING_TAG = "InputMapping";
        public const string INPUTMAPPING_COLUMN_TAG = "dataColumn";
        /// <summary>
        /// As above, the string stored in the file is the one given here, not the constant's name.
        /// </summary>
        public const string INPUTMAPPING_INVERT_TAG = "fromFastestLapSamePos";
    }
}
