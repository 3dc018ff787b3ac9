namespace NSLocalizer
{
    /// <summary>
    /// Interface texts of the image needle. Value is also the name of its input.
    /// </summary>
    public static class Localized
    {
        public const string Value = "Value";
        public const string GroupName_Configuration = "Configuration";
        public const string GroupName_Appearance = "Appearance";
        public const string GroupName_Data = "Data";
        public const string ImageNeedle_src = "Needle image";
        public const string TestValue_Desc = "Test value";
        public const string String_SelectAFile = "Select a file";
        public const string String_Error = "Error";
        public const string String_LoadingImage = "Loading image";
        public const string String_NoImage = "No image";
        public const string String_Clear = "Clear";
    }
}
