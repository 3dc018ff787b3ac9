namespace UltraGauge.Property
{
    public partial class ColorProperty
    {
        /// <summary>
        /// propertyName is a path to a System.Drawing.Color, such as "Pen.ColorSettings.PreColor".
        /// </summary>
        public ColorProperty(string propertyName, string friendlyName, object enableDisableObject, string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
        }
    }
}
