namespace UltraGauge
{
    /// <summary>
    /// Texts used in exception messages.
    /// </summary>
    public static class Exceptions
    {
        /// <summary>
        /// Closes a message that ends with a quoted value from a file.
        /// </summary>
        public const string Variable_Unexpected_End_Tag = " (unexpected value).";
    }
}
