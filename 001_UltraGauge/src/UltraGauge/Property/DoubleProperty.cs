/*
 * Edits one double-valued setting of a component. InitializeFrom reads the value through a nested
 * property path, AddUIControls builds a grid row with a label and a spin control, and ApplyTo
 * writes the value back. Typing and the two spin buttons both go through the text box: the buttons
 * only rewrite its text, and OnValueChanged parses it, clamps it to the min/max range with IsValid
 * and stores it through Value. AddUIControls must run before BindValueFrom or any handler, because
 * they use the text box and callback it stores.
 */
namespace UltraGauge.Property
{
    //------------------------------------------------------------------------------------
    //		DoubleProperty
    //------------------------------------------------------------------------------------
    // PURPOSE:
    //		Used for editing double properties.
    //------------------------------------------------------------------------------------

    using System;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;

    // DoubleProperty
    //--------------------------------------------------------------------------
    public class DoubleProperty : Property
    {
        /// <summary>
        /// These -1 defaults are replaced by the constructor for the range and step, and by
        /// InitializeFrom for the value.
        /// </summary>
        private double minValue = -1;
        private double maxValue = -1;
        private double spinChange = -1;
        private double value = -1;
        private TextBox valueTextBox = null;
        /// <summary>
        /// When true, the Value setter stores the new number without calling the change callback.
        /// </summary>
        private bool blockPropertyChangedDelegate = false;

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DoubleProperty(
            string propertyName,
            string friendlyName,
            double minValue,
            double maxValue,
            double spinChange)
            : this(propertyName, friendlyName, minValue, maxValue, spinChange, null, null)
        {
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DoubleProperty(
            string propertyName,
            string friendlyName,
            double minValue,
            double maxValue,
            double spinChange,
            object enableDisableObject,
            string enableDisablePropertyName)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            // The range is inclusive and is enforced only in IsValid, for both typed text and spin
            // steps.
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.spinChange = spinChange;
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void InitializeFrom(object component)
        {
            // The value found at the nested path is cast to double and held locally until ApplyTo
            // writes it back.
            value = (double)GetNestedPropertyValue(component, PropertyName);
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, value);
        }

        // Value
        //----------------------------------------------------------------------
        public double Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.value = value;

                // The callback is the one stored by AddUIControls.
                if (!blockPropertyChangedDelegate)
                    propertyChangedDelegate();
            }
        }

        // BlockPropertyChangedDelegate
        //----------------------------------------------------------------------
        public bool BlockPropertyChangedDelegate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return blockPropertyChangedDelegate;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                blockPropertyChangedDelegate = value;
            }
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AddUIControls(
            StackPanel stackPanel,
            PropertyChangedDelegate propertyChangedDelegate)
        {
            // Kept so later edits through Value can report the change.
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = System.Windows.GridLength.Auto;
            // The shared size group gives this first column the same width as matching columns in
            // other rows inside a shared size scope, so the rows line up.
            columnDefinition.SharedSizeGroup = "EnableDisablePropertySharedSizeScope";
            grid.ColumnDefinitions.Add(columnDefinition);

            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = System.Windows.GridLength.Auto;
            grid.ColumnDefinitions.Add(columnDefinition);

            // A default ColumnDefinition is star-sized, so this column takes whatever width the
            // auto columns leave.
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = System.Windows.GridLength.Auto;
            grid.ColumnDefinitions.Add(columnDefinition);

            AddLabel(grid, FriendlyName);

            // The text starts as the current value and is the working copy that every handler
            // below reads and rewrites.
            valueTextBox = AddSpinControl(grid, value.ToString(), 
                new System.Windows.RoutedEventHandler(OnClickDecValue), 
                new System.Windows.RoutedEventHandler(OnClickIncValue), 
                new TextChangedEventHandler(OnValueChanged));
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BindValueFrom(object sourceObject, string propertyName)
        {
            // One-way binding pushes source changes into the text, which raises TextChanged, so
            // bound values pass through the same parsing and clamping as typed ones.
            Binding binding = new Binding();
            binding.Source = sourceObject;
            binding.Path = new System.Windows.PropertyPath(propertyName);
            binding.Mode = BindingMode.OneWay;
            valueTextBox.SetBinding(TextBox.TextProperty, binding);
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsValid(double oldValue, ref double value)
        {
            // Clamps an out-of-range value to the bound it crossed, but rejects it when the old
            // value already sits on that bound. With range 0 to 10: old 8, new 12 gives 10 and
            // true; old 10, new 12 gives false.
            if (value < minValue)
            {
                if (oldValue != minValue)
                {
                    value = minValue;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (value > maxValue)
            {
                if (oldValue != maxValue)
                {
                    value = maxValue;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            // A lone minus sign is the start of a negative number, so it becomes "-1" with the
            // caret at the end and typing can continue. Setting the text raises this handler
            // again, which then parses -1 normally.
            if (minValue < 0 && valueTextBox.Text.Trim().Equals("-"))
            {
                // SetCurrentValue changes the text without clearing a binding set by
                // BindValueFrom.
                valueTextBox.SetCurrentValue(TextBox.TextProperty, "-1");
                valueTextBox.CaretIndex = valueTextBox.Text.Length;
                e.Handled = true;
            }
            else
            {
                double newValue = -1;
                // The clamp compares against the stored value, not the previous text.
                if (double.TryParse(valueTextBox.Text, out newValue) && IsValid(value, ref newValue))
                {
                    Value = newValue;
                    // A clamped result differs from the typed number, so the text is rewritten.
                    // With range 0 to 10 and stored 3, typing 15 stores 10 and shows "10". The
                    // re-entrant call then parses 10, which is in range, and does not rewrite
                    // again.
                    if (newValue != double.Parse(valueTextBox.Text))
                        valueTextBox.SetCurrentValue(TextBox.TextProperty, value.ToString());
                }
                else
                {
                    // Unparseable text, or a push past a bound the value already holds, restores
                    // the stored value. For example, stored 10 with max 10 and typed 12 shows "10"
                    // again.
                    valueTextBox.SetCurrentValue(TextBox.TextProperty, value.ToString());
                    e.Handled = true;
                }
            }
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClickDecValue(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each step is spinChange times the inherited SpinMultiplier. For example, with text
            // 2, step 0.5 and multiplier 1, the result is 1.5.
            double oldValue = double.Parse(valueTextBox.Text);
            double value = oldValue - spinChange * SpinMultiplier;
            if (IsValid(oldValue, ref value))
            {
                // Only the text is set here, and OnValueChanged stores it.
                // ConditionallySpeedUpTimer is called only after an accepted step.
                valueTextBox.SetCurrentValue(TextBox.TextProperty, value.ToString());
                ConditionallySpeedUpTimer(sender);
            }
        }

        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnClickIncValue(object sender, System.Windows.RoutedEventArgs e)
        {
            // This mirrors the decrement. Once the text holds the maximum, IsValid returns false
            // and the button has no effect.
            double oldValue = double.Parse(valueTextBox.Text);
            double value = oldValue + spinChange * SpinMultiplier;
            if (IsValid(oldValue, ref value))
            {
                valueTextBox.SetCurrentValue(TextBox.TextProperty, value.ToString());
                ConditionallySpeedUpTimer(sender);
            }
        }
    }

}
