/*
 * Edits one tick settings object as three sub-properties, each bound to its own path under
 * propertyName: for a propertyName of "X" they are "X.Unit", "X.Length" and "X.PenSettings".
 * Reading from a component, writing back and building the panel rows are each passed to the three
 * in the order unit, length, pen.
 */
using System.Windows.Controls;

namespace UltraGauge.Property
{
    /// <summary>
    /// Edits an AnalogTickSettings: the value step between ticks (0 draws none), the tick length
    /// and the tick pen.
    /// </summary>
    public class AnalogTickProperty : Property
    {
        private DoubleProperty unitProperty;
        private FloatProperty lengthProperty;
        private PenProperty penProperty;

        public AnalogTickProperty(string propertyName, string friendlyNamePrefix)
            : base(propertyName, friendlyNamePrefix, null, null)
        {
            // A negative unit would never reach the end of the scale, so the step starts at 0.
            unitProperty = new DoubleProperty(propertyName + ".Unit", friendlyNamePrefix + " unit",
                0, Component.MaxDoubleDataValue, Component.DoubleDataValueSpinChange);
            // Length runs from just above zero to 1000 and spins by 1.
            lengthProperty = new FloatProperty(propertyName + ".Length", friendlyNamePrefix + " length",
                0.000001f, 1000, 1);
            penProperty = new PenProperty(propertyName + ".PenSettings", friendlyNamePrefix);
        }

        public override void InitializeFrom(object component)
        {
            unitProperty.InitializeFrom(component);
            lengthProperty.InitializeFrom(component);
            penProperty.InitializeFrom(component);
        }

        public override void ApplyTo(object component)
        {
            unitProperty.ApplyTo(component);
            lengthProperty.ApplyTo(component);
            penProperty.ApplyTo(component);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            // Kept in the base field as well as handed to each sub-property, so edits in any of
            // the three rows report through the same delegate.
            this.propertyChangedDelegate = propertyChangedDelegate;

            // Rows appear in the panel in this order.
            unitProperty.AddUIControls(stackPanel, propertyChangedDelegate);
            lengthProperty.AddUIControls(stackPanel, propertyChangedDelegate);
            penProperty.AddUIControls(stackPanel, propertyChangedDelegate);
        }
    }
}
