/*
 * Holds one string setting of a component. InitializeFrom reads it by property path, ApplyTo
 * writes it back, and AddUIControls adds a labelled text box bound to Value. Setting Value calls
 * the delegate stored by AddUIControls, so that call has to come first.
 */
using System.Windows;
using System.Windows.Controls;

namespace UltraGauge.Property
{
    /// <summary>
    /// Edits a free-text setting in a text box, on one line or, when acceptsReturn is set, on
    /// several.
    /// </summary>
    public class StringProperty : Property
    {
        string strValue;
        bool acceptsReturn;

        public StringProperty(string propertyName, string friendlyName, bool acceptsReturn)
            : base(propertyName, friendlyName, null, null)
        {
            this.acceptsReturn = acceptsReturn;
        }

        public override void InitializeFrom(object component)
        {
            // A null at the path casts to null and stays null here.
            strValue = (string)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, strValue);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = AddLabelledGrid(stackPanel);
            // Binds the text box to Value by name; acceptsReturn decides whether it takes several
            // lines.
            AddTextBox(grid, "Value", acceptsReturn);
        }

        public string Value
        {
            get { return strValue; }
            set
            {
                strValue = value;
                propertyChangedDelegate();
            }
        }
    }
}
