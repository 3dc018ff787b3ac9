namespace UltraGauge
{
    /// <summary>
    /// Names of the data profiles the program itself relies on.
    /// </summary>
    public static class ProfileNameStrings
    {
        /// <summary>
        /// The profile that reads the sample data shown in gauge previews.
        /// </summary>
        public const string DefaultGaugePreviewProfileName = "Gauge Preview";
    }
}
