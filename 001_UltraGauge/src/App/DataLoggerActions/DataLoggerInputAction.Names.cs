namespace App.DataLoggerActions
{
    internal partial class DataLoggerInputAction
    {
        private const string TrackLayoutsDirName = UltraGauge.DataProfileManager.TrackLayoutsDirName;

        private const string RemoveDataTag = "RemoveDataLoggerAction"; // don't translate
        private const string RemoveDataPluralTag = "RemoveDataLoggersAction"; // don't translate
    }

    /// <summary>
    /// Texts shown when a data file that the project refers to can no longer be opened.
    /// </summary>
    internal static class DataLoggerListFile
    {
        internal const string BrokenReferenceMessage = ": the data file it refers to could not be opened.\n";
        internal const string BrokenReferenceCaption = " - data file missing";
    }
}
