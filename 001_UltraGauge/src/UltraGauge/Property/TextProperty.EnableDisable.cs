namespace UltraGauge.Property
{
    public partial class TextProperty
    {
        /// <summary>
        /// propertyName is a path to a GaugeTextSettings; its colour is edited through the nested
        /// ColorSettings' PreColor.
        /// </summary>
        public TextProperty(string propertyName, string friendlyNamePrefix, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyNamePrefix, enableDisableObject, enableDisablePropertyName)
        {
            color = new ColorProperty(propertyName + ".ColorSettings.PreColor", friendlyNamePrefix + " color",
                enableDisableObject, enableDisablePropertyName);
        }
    }
}
