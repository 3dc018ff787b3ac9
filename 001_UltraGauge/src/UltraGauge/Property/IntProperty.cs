/*
 * Edits one integer setting of a component through a labelled spin box whose value is clamped to a
 * minimum and maximum. InitializeFrom reads the value by property path and ApplyTo writes it back.
 * AddUIControls must run before BindValueFrom or the spin handlers, because it creates the text
 * box and stores the change delegate. Typed text and spin clicks both pass through OnValueChanged,
 * which parses and clamps the text before assigning Value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace UltraGauge.Property
{
   public class IntProperty : Property
   {
       int minValue = -1;
       int maxValue = -1;
       int spinChange = -1;
       int value = -1;
       TextBox intTextBox;
       bool blockPropertyChangedDelegate;

       public IntProperty(string propertyName, string friendlyName, int minValue, int maxValue, int spinChange) :
           this(propertyName, friendlyName, minValue, maxValue, spinChange, null, null)
       {
       }

       public IntProperty(string propertyName, string friendlyName, int minValue, int maxValue, int spinChange,
           object enableDisableObject, string enableDisablePropertyName)
           : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
       {
           this.minValue = minValue;
           this.maxValue = maxValue;
           this.spinChange = spinChange;

       }

       public override void InitializeFrom(object component)
       {
           // The value found at the property path is unboxed to int, so a value of any other type
           // throws InvalidCastException.
           value = (int)GetNestedPropertyValue(component, this.PropertyName);
       }

       public override void ApplyTo(object component)
       {
           SetNestedPropertyValue(component, this.PropertyName, value);
       }

       public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
       {
           this.propertyChangedDelegate = propertyChangedDelegate;

           // The first column joins the shared size group "property", so the label column gets the
           // same width in every grid of this panel that uses that group.
           Grid.SetIsSharedSizeScope(stackPanel, true);
           Grid grid = new Grid();
           stackPanel.Children.Add(grid);


           ColumnDefinition c0 = new ColumnDefinition();
           c0.Width = GridLength.Auto;
           c0.SharedSizeGroup = "property";
           grid.ColumnDefinitions.Add(c0);

           c0 = new ColumnDefinition();
           c0.Width = GridLength.Auto;
           grid.ColumnDefinitions.Add(c0);

           grid.ColumnDefinitions.Add(new ColumnDefinition());

           c0 = new ColumnDefinition();
           c0.Width = GridLength.Auto;
           grid.ColumnDefinitions.Add(c0);


           AddLabel(grid, this.FriendlyName);


           intTextBox = AddSpinControl(grid, this.value.ToString(), new RoutedEventHandler(OnClickDecValue), new RoutedEventHandler(OnClickIncValue), new TextChangedEventHandler(OnValueChanged));
       }

       /// <summary>
       /// The one-way binding pushes the source property into the text, so each source change goes
       /// through OnValueChanged and its clamping.
       /// </summary>
       public void BindValueFrom(object sourceObject, string propertyName)
       {
           Binding binding = new Binding();
           binding.Source = sourceObject;
           binding.Path = new PropertyPath(propertyName);
           binding.Mode = BindingMode.OneWay;

           intTextBox.SetBinding(TextBox.TextProperty, binding);
       }

       /// <summary>
       /// Returns true when valueRef is in range or has just been clamped to the limit it crossed.
       /// Returns false when it crossed a limit that the current value already sits on. With range
       /// 0 to 100, current 40 and new 120 gives 100 and true, while current 100 and new 120 gives
       /// false.
       /// </summary>
       private bool CheckNumericValue(int currentValue, ref int valueRef)
       {
           if (valueRef < minValue)
           {
               if (currentValue != minValue)
               {
                   valueRef = minValue;
                   return true;
               }

               return false;
           }
           else if (valueRef > maxValue)
           {
               if (currentValue != maxValue)
               {
                   valueRef = maxValue;
                   return true;
               }

               return false;
           }

           return true;
       }
        public void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes made while the box is not visible leave Value untouched.
            if (!intTextBox.IsVisible)
            {
                return;
            }

            // A lone minus sign would not parse, so when negatives are allowed it becomes -0 with
            // the caret at the end, letting the user go on typing digits.
            bool minusNumber = ((minValue < 0) && (intTextBox.Text.Trim().Equals("-")));

            if (minusNumber)
            {
                intTextBox.SetCurrentValue(TextBox.TextProperty, "-0");
                intTextBox.CaretIndex = intTextBox.Text.Length;
                e.Handled = true;
            }
            else
            {
                int valueRef = -1;
                if (Int32.TryParse(intTextBox.Text, out valueRef) && CheckNumericValue(value, ref valueRef))
                {
                    if (valueRef != Int32.Parse(intTextBox.Text))
                    {
                        // The clamped text re-enters this handler, which then updates Value.
                        intTextBox.SetCurrentValue(TextBox.TextProperty, valueRef.ToString());
                    }
                    else
                    {
                        Value = valueRef;
                    }
                }
                else
                {
                    // Unparsable text, or text beyond a limit the value already holds, is replaced
                    // with the stored value.
                    intTextBox.SetCurrentValue(TextBox.TextProperty, value.ToString());
                    e.Handled = true;
                }
            }
        }

        public void OnClickDecValue(object sender, RoutedEventArgs e)
        {
            int currValue = Int32.Parse(intTextBox.Text);
            // The step is spinChange times SpinMultiplier; with a step of 5 and a multiplier of 2,
            // 30 becomes 20. Setting the text then runs OnValueChanged, which updates Value.
            int newValue = currValue - (spinChange * SpinMultiplier);
            if (CheckNumericValue(currValue, ref newValue))
            {
                intTextBox.SetCurrentValue(TextBox.TextProperty, newValue.ToString());

                ConditionallySpeedUpTimer(sender);
            }
        }

        public void OnClickIncValue(object sender, RoutedEventArgs e)
        {
            int currValue = Int32.Parse(intTextBox.Text);
            // This mirrors the decrement: a step past maxValue is clamped to it, and nothing
            // changes once the text already equals maxValue.
            int newValue = currValue + (spinChange * SpinMultiplier);
            if (CheckNumericValue(currValue, ref newValue))
            {
                intTextBox.SetCurrentValue(TextBox.TextProperty, newValue.ToString());

                ConditionallySpeedUpTimer(sender);
            }
        }

       public int Value
       {
           get { return value; }
           set 
           {
               this.value = value;

               // While BlockPropertyChangedDelegate is set, the value is stored without calling
               // the delegate.
               if (!blockPropertyChangedDelegate)
               {
                   propertyChangedDelegate();
               }

           }
       }

       public bool BlockPropertyChangedDelegate
       {
           get { return blockPropertyChangedDelegate; }
           set 
           {
               blockPropertyChangedDelegate = value;
           }
       }
   }
}
