/*
 * Lets the user assign each slot of a gauge component's input list to one of the owner gauge's
 * inputs, chosen from a combo box. InitializeFrom must run first, because AddUIControls and
 * ApplyTo both read the state it sets up: cloned working copies of the inputs, the slot labels and
 * the gauge's input list. Each combo box two-way binds its selection to the Name of its working
 * copy. The selection handler then copies the matching gauge input's type onto that copy, and
 * ApplyTo writes clones of the copies back slot by slot.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using UltraGauge;
using UltraGauge.Property;

#endregion

namespace InputProperties
{
    class InputListProperty : Property
    {
        /// <summary>
        /// Working copies that the UI edits, kept apart from the component so changes reach it only
        /// through ApplyTo.
        /// </summary>
        private IList<Input> inputsProperty;
        private IList<string> inputNames;
        /// <summary>
        /// The owner gauge's input list, held by reference; its names fill each combo box and its
        /// types are copied when a name is selected.
        /// </summary>
        private IList<Input> refInputsProperty;

        public InputListProperty(string propertyName, string friendlyNamePrefix) :
            this(propertyName, friendlyNamePrefix, null, null)
        {
        }

        public InputListProperty(string propertyName, string friendlyNamePrefix,
            object defaultComponent, string defaultPropertyName) :
            base(propertyName, friendlyNamePrefix, defaultComponent, defaultPropertyName)
		{
        }

        public override void InitializeFrom(object component)
        {
            IList<Input> inputList = (IList<Input>)GetNestedPropertyValue(component, PropertyName);
            inputNames = (IList<string>)GetNestedPropertyValue(component, "InputNames");
            inputsProperty = new Input[inputList.Count];
            for (int i = 0; i < inputList.Count; i++)
            {
                inputsProperty[i] = (Input)inputList[i].Clone();
            }

            refInputsProperty = ((Component)component).OwnerGauge.Inputs;
        }

        public override void ApplyTo(object component)
        {
            IList<Input> inputList = (IList<Input>)GetNestedPropertyValue(component, PropertyName);
            // Indexes the working copies by the component list's positions, so the component's
            // list must still have the count it had when InitializeFrom ran.
            for (int i = 0; i < inputList.Count; i++)
            {
                // Cloned again so the component never shares an Input object with the working
                // copies, which stay bound to the combo boxes.
                inputList[i] = (Input)inputsProperty[i].Clone();
            }
        }

        public override void AddUIControls(StackPanel stackPanel,
            PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            int slotIndex = 0;

            foreach (Input input in inputsProperty)
            {
                Grid grid = new Grid();
                stackPanel.Children.Add(grid);

                ColumnDefinition column = new ColumnDefinition();
                column.Width = GridLength.Auto;
                // The shared size group keeps the label column the same width across every row,
                // even though each row is its own grid.
                column.SharedSizeGroup = "PropertyNames";
                grid.ColumnDefinitions.Add(column);

                column = new ColumnDefinition();
                grid.ColumnDefinitions.Add(column);

                AddLabel(grid, inputNames[slotIndex] + ": ");

                ComboBox inputComboBox = new ComboBox();
                grid.Children.Add(inputComboBox);
                Grid.SetColumn(inputComboBox, 1);
                // The slot index travels in Tag so that OnSelectionChanged can find the matching
                // working copy.
                inputComboBox.Tag = slotIndex;
                inputComboBox.Style = (Style)Application.Current.FindResource("EditPropertyStyle");
                inputComboBox.VerticalAlignment = VerticalAlignment.Center;
                foreach (Input refInput in refInputsProperty)
                {
                    inputComboBox.Items.Add(refInput.Name);
                    if (input.Name != null &&
                        input.Name.Equals(refInput.Name))
                    {
                        // Selects the item just added when its name matches; an input whose name
                        // is null or matches no gauge input leaves the box with no selection.
                        inputComboBox.SelectedIndex = inputComboBox.Items.Count - 1;
                    }
                }

                Binding binding = new Binding();
                binding.Source = input;
                binding.Path = new PropertyPath("Name");
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                binding.Mode = BindingMode.TwoWay;
                inputComboBox.SetBinding(ComboBox.SelectedItemProperty, binding);
                // Attached only after the initial selection and binding are in place, so building
                // the controls does not fire the change callback.
                inputComboBox.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);
                slotIndex++;
            }
        }

        public void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox inputComboBox = sender as ComboBox;
            Input input = inputsProperty[(int)inputComboBox.Tag];
            if (input.Name != null)
            {
                foreach (Input refInput in refInputsProperty)
                {
                    // Only the first gauge input with the selected name supplies the type, because
                    // the loop stops there.
                    if (input.Name.Equals(refInput.Name))
                    {
                        input.Type.Category = refInput.Type.Category;
                        input.Type.Name = refInput.Type.Name;
                        break;
                    }
                }
            }
            // Notifies the owner even when the name is null and no type was copied.
            propertyChangedDelegate.Invoke();
        }
    }
}
