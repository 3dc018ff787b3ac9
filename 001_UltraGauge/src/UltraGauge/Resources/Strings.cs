namespace UltraGauge.Resources
{
    /// <summary>
    /// Short interface texts, and the chart and column names that Get looks up by key in the
    /// program's string resources.
    /// </summary>
    public static class Strings
    {
        public const string LeftTripleArrow = "<<<";
        public const string RightTripleArrow = ">>>";
        public const string ChangeStartTitle = "Change Start Title";
        public const string ChangeEndTitle = "Change End Title";

        public static string Get(string key)
        {
            return ResourceTranslator.Translate(key);
        }
    }
}
