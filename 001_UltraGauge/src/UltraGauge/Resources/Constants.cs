namespace UltraGauge.Resources
{
    /// <summary>
    /// Names and labels of the lap analysis window. The data-type names are those of the data-type
    /// catalogue; the time parts build "-m:ss.sss".
    /// </summary>
    public static class Constants
    {
        public const string TRACK_DATA_TYPE_NAME = "Track Data";
        public const string G_METER_DATA_TYPE_NAME = "G-Meter";
        public const string BRAKE_DATA_TYPE_NAME = "Brake";
        public const string DISTANCE_DATA_TYPE_NAME = "Distance From Start";
        public const string ALL_LAPS_CHKBOX_LABEL = "All Laps";
        public const string FASTEST_LAP_CHKBOX_LABEL = "Fastest Lap";
        public const string LAP_CHKBOX_LABEL = "Lap ";
        public const string NEGATIVE_TIME_SIGN = "-";
        public const string TIME_SEPARATOR = ":";
        public const string TIME_FORMAT = "{0:00.000}";
    }
}
