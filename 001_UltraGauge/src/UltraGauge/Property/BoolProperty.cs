/*
 * Holds one bool setting of a component between a read and a write. InitializeFrom copies it in by
 * its property path, ApplyTo writes it back, and AddUIControls shows it as a check box bound
 * two-way to Value. AddUIControls must run before Value is set, because the setter calls the
 * delegate it stores.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace UltraGauge.Property
{
    /// <summary>
    /// Edits a bool setting with a check box.
    /// </summary>
    public class BoolProperty : Property
    {
        bool boolValue;

        public BoolProperty(string propertyName, string friendlyName)
            : base(propertyName, friendlyName, null, null)
        {
        }

        public override void InitializeFrom(object component)
        {
            // The unboxing cast expects a bool at the path; null or any other type throws.
            boolValue = (bool)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, boolValue);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = AddLabelledGrid(stackPanel);

            CheckBox checkBox = new CheckBox();
            grid.Children.Add(checkBox);
            Grid.SetColumn(checkBox, 1);
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            checkBox.Margin = new Thickness(4);
            BindEnabledDisabled(checkBox);

            Binding binding = new Binding();
            binding.Source = this;
            // The path names the Value property below, so each check box click goes through its
            // setter and reports the change.
            binding.Path = new PropertyPath("Value");
            binding.Mode = BindingMode.TwoWay;
            checkBox.SetBinding(CheckBox.IsCheckedProperty, binding);
        }

        public bool Value
        {
            get { return boolValue; }
            set
            {
                boolValue = value;
                propertyChangedDelegate();
            }
        }
    }
}
