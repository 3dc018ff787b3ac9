/*
 * Edits an enum-valued property of a component through a combo box. InitializeFrom reads the
 * current value by property path into the field, AddUIControls adds a label-and-combo row listing
 * the enum's names, and a selection change parses the chosen name back into the field and calls
 * the stored callback. ApplyTo writes the field back. InitializeFrom must run before
 * AddUIControls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace UltraGauge.Property
{
    //--Used for all enumeration-based properties. This class provides basic support for displaying a list of items from which
    //  the user can select. This list of items represents the list of values available in the enumeration.
    public class EnumProperty : Property
    {
        public EnumProperty(string propertyName, string friendlyName) : this(propertyName, friendlyName, null, null) { }
        public EnumProperty(string propertyName, string friendlyName, object enableDisableObject, string enableDisablePropertyName) : 
            base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
        }

        public override void InitializeFrom(object component)
        {
            enumValue = (Enum)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, enumValue);            
        }

		public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
		{
			this.propertyChangedDelegate = propertyChangedDelegate;
			// create a grid	
			Grid grid = new Grid();
			stackPanel.Children.Add(grid);
			ColumnDefinition def = new ColumnDefinition();
			def.Width = GridLength.Auto;
			// Label columns in other rows of the same size scope share one width, so the rows line
			// up.
			def.SharedSizeGroup = "propertyName";
			grid.ColumnDefinitions.Add(def);
			grid.ColumnDefinitions.Add(new ColumnDefinition());

			AddLabel(grid, FriendlyName);

			ComboBox comboBox = new ComboBox();
			grid.Children.Add(comboBox);
			Grid.SetColumn(comboBox, 1);
			comboBox.Style = Application.Current.FindResource("WhiteComboBox") as Style;
			comboBox.VerticalAlignment = VerticalAlignment.Center;

			// Names come from the stored value's runtime type, so the field must already hold a
			// value.
			string value = Enum.GetName(enumValue.GetType(), enumValue);
			string[] names = Enum.GetNames(enumValue.GetType());
			foreach (string name in names)
			{
				comboBox.Items.Add(name);
				if (name.Equals(value))
				{
					comboBox.SelectedIndex = comboBox.Items.Count - 1;
				}
			}
			// A value matching no single name, such as combined flags, leaves nothing selected, so
			// the first name is shown without changing the field.
			if (comboBox.SelectedItem == null )
			{
				comboBox.SelectedIndex = 0;
			}

			// The handler is attached after the initial selection, so that selection does not fire
			// the callback.
			comboBox.SelectionChanged +=new SelectionChangedEventHandler(OnSelectionChanged);
		}

		public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			Value = (Enum)Enum.Parse(enumValue.GetType(), comboBox.SelectedItem as string);
			
		}

		public Enum Value
		{
			get { return enumValue;}
			set 
			{ 
				enumValue = value;
				// The callback is only stored by AddUIControls, so setting Value before then has
				// no delegate to call.
				propertyChangedDelegate();
			}
		}

		Enum enumValue;
	}
}
