namespace UltraGauge.Resources
{
    /// <summary>
    /// Turns a StringResources key into its text from the program's string resources.
    /// </summary>
    public static class ResourceTranslator
    {
        public static string Translate(string key)
        {
            return global::UltraGauge.Properties.Resources.ResourceManager.GetString(key, global::UltraGauge.Properties.Resources.Culture);
        }
    }
}
