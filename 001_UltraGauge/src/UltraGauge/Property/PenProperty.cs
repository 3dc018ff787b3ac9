/*
 * Edits a pen as two nested properties, a width and a color, by forwarding each call to both of
 * them in turn. The width's controls are added first, so they appear above the color's controls in
 * the panel.
 */
#region Using Directives


#endregion

namespace UltraGauge.Property
{
    public partial class PenProperty : Property
    {
        private FloatProperty widthProperty;
        private ColorProperty colorProperty;

        public PenProperty(string propertyName, string friendlyNamePrefix) :
            this(propertyName, friendlyNamePrefix, null, null)
		{
		}

        public override void InitializeFrom(object component)
        {
            widthProperty.InitializeFrom(component);
            colorProperty.InitializeFrom(component);
        }

        public override void ApplyTo(object component)
        {
            widthProperty.ApplyTo(component);
            colorProperty.ApplyTo(component);
        }

        public override void AddUIControls(System.Windows.Controls.StackPanel stackPanel,
            PropertyChangedDelegate propertyChangedDelegate)
        {
            // Kept here as well as passed on, so this property and both nested ones report changes
            // through the same delegate.
            this.propertyChangedDelegate = propertyChangedDelegate;

            widthProperty.AddUIControls(stackPanel, propertyChangedDelegate);
            colorProperty.AddUIControls(stackPanel, propertyChangedDelegate);
        }
    }
}
