using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace UltraGauge.Property {
  /// <summary>
  /// Manages a single float property.
  /// </summary>
  public class FloatProperty : Property {
    float minValue = -1.0f, maxValue = -1.0f;
    float spinChange = -1.0f;
    float currentValue = -1.0f;
    TextBox valueTextBox;
    bool blockPropertyChangedDelegate;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="propertyName">The property name this object will manage.</param>
    /// <param name="minValue">The minimum allowed value.</param>
    /// <param name="maxValue">The maximum allowed value.</param>
    /// <param name="spinChange">The increment to change when a spin button is pressed.</param>
    public FloatProperty(string propertyName, string friendlyName, float minValue, float maxValue, float spinChange) : this(propertyName, friendlyName, minValue, maxValue, spinChange, null, null) { } 

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="propertyName">The property name this object will manage.</param>
    /// <param name="minValue">The minimum allowed value.</param>
    /// <param name="maxValue">The maximum allowed value.</param>
    /// <param name="spinChange">The increment to change when a spin button is pressed.</param>
    public FloatProperty(string propertyName, string friendlyName, float minValue, float maxValue, float spinChange, object enableDisableObject, string enableDisablePropertyName) : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName) {
      this.minValue = minValue;
      this.maxValue = maxValue;
      this.spinChange = spinChange;
    }

    /// <summary>
    /// A member of the Property pure virtual functions.
    /// </summary>
    /// <param name="component">The component passed to read the property value from.</param>
    public override void InitializeFrom(object component) {
      currentValue = (float)GetNestedPropertyValue(component, PropertyName);
    }

    /// <summary>
    /// A member of the Property pure virtual functions.
    /// </summary>
    public override void ApplyTo(object component) {
      SetNestedPropertyValue(component, PropertyName, currentValue);
    }

    /// <summary>
    /// A member of the Property pure virtual functions.
    /// </summary>
    /// <param name="stackPanel">The stackPanel to add controls for this property.</param>
    /// <param name="propertyChangedDelegate">A delegate to call when the property has been changed.</param>
    public override void AddUIControls(StackPanel stackPanel, Property.PropertyChangedDelegate propertyChangedDelegate) {
      this.propertyChangedDelegate = propertyChangedDelegate;

      Grid grid = new Grid();
      stackPanel.Children.Add(grid);

      ColumnDefinition colImplied = new ColumnDefinition();
      colImplied.Width = GridLength.Auto;
      colImplied.SharedSizeGroup = GroupColumnName;
      grid.ColumnDefinitions.Add(colImplied);
      colImplied = new ColumnDefinition();
      colImplied.Width = GridLength.Auto;
      grid.ColumnDefinitions.Add(colImplied);
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      colImplied = new ColumnDefinition();
      colImplied.Width = GridLength.Auto;
      grid.ColumnDefinitions.Add(colImplied);

      AddLabel(grid, FriendlyName);
      valueTextBox = AddSpinControl(grid, currentValue.ToString(), OnClickDecValue, OnClickIncValue, OnValueChanged);
    }

    /// <summary>
    /// Binds the value TextBox control to a source object value.
    /// </summary>
    /// <param name="sourceObject">The source object to bind to.</param>
    /// <param name="propertyName">The property name to bind on.</param>
    public void BindValueFrom(object sourceObject, string propertyName) {
      System.Windows.Data.Binding valueBinding = new System.Windows.Data.Binding();
      valueBinding.Source = sourceObject;
      valueBinding.Path = new PropertyPath(propertyName);
      valueBinding.Mode = System.Windows.Data.BindingMode.OneWay;
      valueTextBox.SetBinding(TextBox.TextProperty, valueBinding);
    }

    /// <summary>
    /// Verifies a value change is within limits. If not, the value is fixed up.
    /// </summary>
    /// <param name="oldValue">The old value (if a change needs to be made)</param>
    /// <param name="newValue">the new value to check and fix if necessary.</param>
    /// <returns>Returns false if the value is out of limits and the old value already sits at the limit, otherwise true.</returns> 
    bool HandleValueChange(float oldValue, ref float newValue) {
      // A value outside the range is clamped to the limit it crosses once. If the old value
      // already sits at that limit, the change is refused so the text can be reverted.
      if (newValue < minValue) {
        if (oldValue != minValue) {
          newValue = minValue;
          return true;
        }
        return false;
      }
      else if (newValue > maxValue) {
        if (oldValue != maxValue) {
          newValue = maxValue;
          return true;
        }
        return false;
      }

      return true;
    }

    /// <summary>
    /// Handles a value being entered.
    /// </summary>
    public void OnValueChanged(object sender, TextChangedEventArgs e) {
      // When negatives are allowed, a lone "-" typed at the start would fail to parse, so it
      // becomes "-0" with the caret at the end, letting typing continue.
      if(minValue < 0) {
        if(this.valueTextBox.Text.Trim().Equals("-")) {
          this.valueTextBox.SetCurrentValue(TextBox.TextProperty, "-0");
          this.valueTextBox.CaretIndex = this.valueTextBox.Text.Length;
          e.Handled = true;
          return;
        }
      }
      float newValue = -1.0f;
      // Unparsable text, or out-of-range text when the old value is already at the limit, falls
      // through and the text is put back to the last accepted value.
      if (float.TryParse(this.valueTextBox.Text, out newValue)) {
        if (HandleValueChange(currentValue, ref newValue)) {
          // A clamped value is stored and shown in place of what was typed.
          Value = newValue;
          if (newValue != float.Parse(this.valueTextBox.Text))
            this.valueTextBox.SetCurrentValue(TextBox.TextProperty, currentValue.ToString());
          return;
        }
      }

      // Setting Text raises TextChanged again. That call parses currentValue, which is already in
      // range, so the recursion stops there.
      this.valueTextBox.SetCurrentValue(TextBox.TextProperty, currentValue.ToString());
      e.Handled = true;
    }

    /// <summary>
    /// Handles a dec value button being pressed.
    /// </summary>
    public void OnClickDecValue(object sender, RoutedEventArgs e) {
      // This reads the TextBox, not currentValue, so the step starts from what is shown. It throws
      // if the text cannot be parsed.
      float oldValue = float.Parse(this.valueTextBox.Text);
      // For example, a value of 1.0 with spinChange 0.1 and SpinMultiplier 2 gives 0.8.
      float newValue = oldValue - (spinChange * SpinMultiplier);
      if (HandleValueChange(oldValue, ref newValue)) {
        // Writing Text goes through OnValueChanged, which does the range check and store, so the
        // spin buttons never set Value directly.
        this.valueTextBox.SetCurrentValue(TextBox.TextProperty, newValue.ToString());
        ConditionallySpeedUpTimer(sender);
      }
    }

    /// <summary>
    /// Handles a inc value button be pressed.
    /// </summary>
    public void OnClickIncValue(object sender, RoutedEventArgs e) {
      float oldValue = float.Parse(this.valueTextBox.Text);
      float newValue = oldValue + (spinChange * SpinMultiplier);
      if (HandleValueChange(oldValue, ref newValue)) {
        this.valueTextBox.SetCurrentValue(TextBox.TextProperty, newValue.ToString());
        ConditionallySpeedUpTimer(sender);
      }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    public float Value {
      get { return currentValue; }
      set {
        currentValue = value;
        if (!blockPropertyChangedDelegate) {
          // This is only assigned in AddUIControls, so setting Value before the controls are
          // added, while not blocked, calls a delegate that has not been set.
          propertyChangedDelegate();
        }
      }
    }

    /// <summary>
    /// Gets or sets whether the propertyChangedDelegate should be called when the value is changed.
    /// </summary>
    public bool BlockPropertyChangedDelegate {
      get { return blockPropertyChangedDelegate; }
      set { blockPropertyChangedDelegate = value; }
    }
  }
}
