namespace OgmConvertorVB
{
    /// <summary>
    /// Names and values shared by the video profile files and the profile dialog.
    /// </summary>
    public static class ProfileSettings
    {
        /// <summary>The output file type of a Windows Media profile, as the profile dialog offers it.</summary>
        public const string CT_WMV = "WMV (Windows Media Video File Format)";

        /// <summary>Attribute holding the profile name; also the property name the bindings watch.</summary>
        public const string CT_PROFILENAME = "ProfileName";

        /// <summary>Attribute holding the output file type.</summary>
        public const string CT_OUTPUTTYPE = "OutputType";

        /// <summary>Attribute holding the Windows Media profile file name.</summary>
        public const string CT_WMVPROFILE = "WMVProfile";

        /// <summary>The name the video profile folders start with.</summary>
        public const string CT_PLUGINNAME = "LanvaVan";
    }
}
