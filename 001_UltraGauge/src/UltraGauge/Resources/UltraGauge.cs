/*
 * Holds compile-time constant texts for the main window's prompts, captions, error prefixes and
 * file dialog settings. Several messages are split into numbered parts or a prefix and a suffix,
 * so callers join them around their own text, such as a file name or an exception message.
 */
namespace UltraGauge.Resources
{
    /// <summary>
    /// Texts of the main window's messages. ProjectManager_TemplatesEnumerable is the binding path
    /// of the template list.
    /// </summary>
    public static class UltraGauge
    {
        /// <summary>
        /// Const values are copied into every caller when it is compiled, so a changed value only
        /// takes effect once the code that uses it is rebuilt.
        /// </summary>
        public const string ProjectManager_TemplatesEnumerable = "TemplateCache";

        /// <summary>
        /// In each numbered pair, part 1 is a full question and part 2 is a short heading.
        /// </summary>
        public const string Msg_ContourGPSExtract1 = "This video holds GPS data. Extract it into a data file?";
        public const string Msg_ContourGPSExtract2 = "GPS Data";
        public const string Msg_VideoOnRemovableDrive1 = "The video is on a removable drive. Copy it into the project folder?";
        public const string Msg_VideoOnRemovableDrive2 = "Removable Drive";

        public const string Window_ErrorFile = "File Error";
        public const string Window_ErroGPSFile = "GPS File Error";

        /// <summary>
        /// The prefix ends in ": " and the suffix is only a newline, so prefix + "x" + suffix gives
        /// "Error changing the selected gauges: x\n".
        /// </summary>
        public const string Window_Main_ErrChangingSelectedGaugesPrefix = "Error changing the selected gauges: ";
        public const string Window_Main_ErrChangingSelectedGaugesSuffix = "\n";
        public const string Window_Main_ErrDeselectAll = "Error deselecting all gauges: ";
        public const string Window_Main_ErrLoadDataFailed = "Loading the data failed: ";
        public const string Window_Main_ErrLoadFile = "Error loading the file: ";
        /// <summary>
        /// These constants hold the same text as Window_Main_ErrLoadFile, so editing one leaves the
        /// others unchanged.
        /// </summary>
        public const string Window_Main_ErrLoadFile2 = "Error loading the file: ";
        public const string Window_Main_ErrLoadFileDebug = "Error loading the file: ";
        public const string Window_Main_ErrLoadFileDebug2 = "Error loading the file: ";
        public const string Window_Main_ErrLoadFileFailed = "Loading the file failed: ";
        public const string Window_Main_ErrLoadGPSFile = "Error loading the GPS file: ";
        public const string Window_Main_ErrLoadGPSFileDebug = "Error loading the GPS file: ";
        public const string Window_Main_ErrSelectAll = "Error selecting all gauges: ";
        public const string Window_Main_ErrSettingTitle = "Error setting the title: ";
        public const string Window_Main_ErrShowingEndTitleDialog1 = "Error showing the end title dialog: ";
        public const string Window_Main_ErrShowingEndTitleDialog2 = "\n";
        public const string Window_Main_ErrShowingStartTitleDialog1 = "Error showing the start title dialog: ";
        public const string Window_Main_ErrShowingStartTitleDialog2 = "\n";
        public const string Window_Main_ErrUnloadingDataFile = "Error unloading the data file: ";
        public const string Window_Main_ErrUnloadingDataFileDebug = "Error unloading the data file: ";
        /// <summary>
        /// This text ends in a space with no colon, so whatever is appended follows straight after
        /// "saving".
        /// </summary>
        public const string Window_Main_ErrorSaving = "Error saving ";
        /// <summary>
        /// Both parts are joined around a file name, so "a.csv" gives "The file a.csv is already in
        /// the project. Replace it?".
        /// </summary>
        public const string Window_Main_FileExistsInProject1 = "The file ";
        public const string Window_Main_FileExistsInProject2 = " is already in the project. Replace it?";
        public const string Window_Main_FileExistsInProjectTitle = "File Exists";
        /// <summary>
        /// The filter is a description|pattern pair, and "*.*" matches any file name.
        /// </summary>
        public const string Window_Main_OpenMultDataFilesFilter = "Data files (*.*)|*.*";
        public const string Window_Main_OpenMultDataFilesTitle = "Open Data Files";
        public const string Window_Main_ReplaceFileExistsInProjectTitle = "Save File As";
        public const string Window_Main_SaveChanges1 = "Save the changes to the project?";
        public const string Window_Main_SaveChanges2 = "Save Changes";
        public const string Window_Main_SaveChangesOnClose1 = "Save the changes to the project before closing?";
        public const string Window_Main_SaveChangesOnClose2 = "Save Changes";
        public const string Window_Main_Title_DefaultName = "UltraGauge";
    }
}
