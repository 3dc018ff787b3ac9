/*
 * Presents one double setting, limited to powers of ten, as a combo-box row in a property panel.
 * InitializeFrom reads the value from a target object under PropertyName and ApplyTo writes it
 * back. AddUIControls lists the decades and preselects the stored one. Each later user pick goes
 * through SetValue, which stores the value and calls the delegate saved by AddUIControls.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;

using UltraGauge.Property;

namespace DecadeProperties
{
	class DecadeScaleProperty : Property
	{
		double value;

		public DecadeScaleProperty(string category, string name) : this(category, name, null, null)
		{
		}

		public DecadeScaleProperty(string category, string name, object defaultComponent, string defaultName) :
			base(category, name, defaultComponent, defaultName)
		{
			// Holds 1 until InitializeFrom loads the real value.
			value = 1;
		}

		public override void InitializeFrom(object o)
		{
			value = (double)GetNestedPropertyValue(o, PropertyName);
		}
		public override void ApplyTo(object o)
		{
			SetNestedPropertyValue(o, PropertyName, value);
		}

		public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
		{
			this.propertyChangedDelegate = propertyChangedDelegate;

			Grid grid = new Grid();
			stackPanel.Children.Add(grid);

			ColumnDefinition cd0 = new ColumnDefinition();
			cd0.Width = GridLength.Auto;
			// The shared size group gives the label column of each property row one common width,
			// so the editors line up.
			cd0.SharedSizeGroup = "PropLabel";
			grid.ColumnDefinitions.Add(cd0);
			grid.ColumnDefinitions.Add(new ColumnDefinition());

			AddLabel(grid, FriendlyName);

			ComboBox comboBox = new ComboBox();
			grid.Children.Add(comboBox);
			Grid.SetColumn(comboBox, 1);
			comboBox.Style = (Style)Application.Current.FindResource("CR36rA3W7SfJmCUSn5Cv");
			comboBox.VerticalAlignment = VerticalAlignment.Center;
			// Repeated multiplication by ten drifts in floating point, so after a few steps d is
			// not exactly 1, 10 and so on, and the equality test below compares against the exact
			// power of ten that d stands for.
			for (double d = 0.0000001; d <= 1000000; d *= 10)
			{
				comboBox.Items.Add(String.Format("{0:0.######}", d));
				// For example, a stored 1000 still matches when drift leaves d slightly above
				// 1000, since Log10 of d rounds to 3.
				if (value == d || value == Math.Pow(10, Math.Round(Math.Log10(d))))
				{
					comboBox.SelectedIndex = comboBox.Items.Count - 1;
				}
			}
			if (comboBox.SelectedItem == null)
			{
				comboBox.SelectedItem = (double)1;
			}

			// The handler is subscribed only after the initial selection, so preselecting an item
			// neither calls SetValue nor fires the change delegate.
			comboBox.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
		}

		public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			// The items are the formatted strings, so the selected text is parsed back into a
			// double.
			SetValue(Double.Parse((string)comboBox.SelectedItem));
		}

		public double GetValue()
		{
			return value;
		}

		public void SetValue(double newValue)
		{
			value = newValue;
			propertyChangedDelegate();
		}
	}
}
