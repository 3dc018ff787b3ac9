namespace UltraGauge.Property
{
    public partial class PenProperty
    {
        /// <summary>
        /// propertyName is a path to a PenSettings; its width and its colour before transparency
        /// are edited.
        /// </summary>
        public PenProperty(string propertyName, string friendlyNamePrefix, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyNamePrefix, enableDisableObject, enableDisablePropertyName)
        {
            widthProperty = new FloatProperty(propertyName + ".Width", friendlyNamePrefix + " width",
                Component.MinPenSize, Component.MaxPenSize, Component.PenSpinChange, enableDisableObject, enableDisablePropertyName);
            colorProperty = new ColorProperty(propertyName + ".ColorSettings.PreColor", friendlyNamePrefix + " color",
                enableDisableObject, enableDisablePropertyName);
        }
    }
}
