namespace UltraGauge
{
    /// <summary>
    /// Attribute names shared by the chart settings of the project file. The file name is not
    /// "name", because a line chart's graph node also carries its graph name.
    /// </summary>
    public static class XMLTags
    {
        public const string strType = "type";
        public const string strFileName = "fileName";
        public const string strNumber = "number";
        public const string strName = "name";
    }

    /// <summary>
    /// Names used in the project file by the charts.
    /// </summary>
    public static class ProjectFile
    {
        public const string CHART_TYPE_ATTRIB = "type";
    }
}
