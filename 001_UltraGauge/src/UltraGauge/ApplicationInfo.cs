namespace UltraGauge
{
    /// <summary>
    /// Fixed facts about the application.
    /// </summary>
    public static class ApplicationInfo
    {
        /// <summary>
        /// Name of the trace log written in the projects root.
        /// </summary>
        public const string UltraGaugeTraceFilename = "UltraGaugeTrace.txt";
    }
}
