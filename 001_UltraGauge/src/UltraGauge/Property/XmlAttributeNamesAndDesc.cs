namespace UltraGauge.Property
{
    /// <summary>
    /// Names of the image needle settings that its property editors read and write by reflection,
    /// so each one is the C# property name.
    /// </summary>
    public static class XmlAttributeNamesAndDesc
    {
        public static readonly string syncValueRangeWithParent = "SyncValueRangeWithParent";
        public static readonly string syncAngleRangeWithParent = "SyncAngleRangeWithParent";
        public static readonly string minValue = "MinValue";
        public static readonly string maxValue = "MaxValue";
        public static readonly string minAngle = "MinAngle";
        public static readonly string maxAngle = "MaxAngle";
        public static readonly string src = "ImageFile";
        public static readonly string testValue = "TestValue";
    }
}
