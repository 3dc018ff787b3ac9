using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;

namespace UltraGauge.Property
{
    /// <summary>
    /// Manages modification and display of an ARGB color structure
    /// </summary>
    public partial class ColorProperty : Property
    {
        System.Drawing.Color     color;
        Button    colorButton;

        /// <summary>
        /// Creates a new Color property with the given name
        /// </summary>
        /// <param name="propertyName">Property name into the data structure</param>
        /// <param name="propertyChangedDelegate">A callback fired every time the control changes our value indicating the output needs udpating</param>
        public ColorProperty(string propertyName, PropertyChangedDelegate propertyChangedDelegate)
            : this(propertyName, null, null, null)
        {
            // Set after the chained constructor runs, so this delegate is the one that stays in
            // effect.
            this.propertyChangedDelegate = propertyChangedDelegate;
        }

        /// <summary>
        /// Creates a new Color property with the given name
        /// </summary>
        /// <param name="propertyName">The property name into the data structure</param>
        /// <param name="friendlyNamePrefix">Prefix into the string table to find this properties friendly name</param>
        public ColorProperty(string propertyName, string friendlyNamePrefix)
            : this(propertyName, friendlyNamePrefix, null, null)
        {
        }

        /// <summary>
        /// Copies only the colour value. The button is repainted only when a change delegate exists
        /// and the button is visible.
        /// </summary>
        public void CopyValuesFrom(ColorProperty other)
        {
            color = other.color;

            if (base.propertyChangedDelegate != null)
            {
                base.propertyChangedDelegate();

                if (null != this.colorButton && colorButton.IsVisible)
                {
                    // Converts the System.Drawing colour to a WPF brush channel by channel. For
                    // example, ARGB (255, 10, 20, 30) keeps the same four bytes.
                    colorButton.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                }
            }
        }

        /// <summary>
        /// Initializes the property based on a value extracted from a component
        /// <param name="component">The component holding this property's value</param>
        /// </summary>
        public override void InitializeFrom(Object component)
        {
            // This unbox requires the stored value to be a System.Drawing.Color and nothing else.
            color = (System.Drawing.Color) GetNestedPropertyValue(component, PropertyName);   
        }

        /// <summary>
        /// Moves the property's value from the property object into the component
        /// <param name="component">The component to move the property's value to</param>
        /// </summary>
        public override void ApplyTo(Object component)
        {
            SetNestedPropertyValue(component, PropertyName, color);

            // Repaints the swatch so it matches the value just written back. Hidden or
            // not-yet-built buttons are skipped.
            if (null != this.colorButton && colorButton.IsVisible)
            {
                colorButton.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            column.SharedSizeGroup = "A";
            grid.ColumnDefinitions.Add(column);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            AddLabel(grid, FriendlyName);

            colorButton = new Button();
            grid.Children.Add(colorButton);
            Grid.SetColumn(colorButton, 1);

            // Expects an application resource named "SquareButton". FindResource throws if none is
            // found.
            colorButton.Style = (Style) Application.Current.FindResource("SquareButton");

            colorButton.Click += OnClickColorButton;

            colorButton.VerticalAlignment   = VerticalAlignment.Center;
            colorButton.Height              = 22;
            // The swatch shows whatever colour was loaded before the controls were built.
            colorButton.Background          = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));

            // Ties the button's enabled state to the property's enable binding.
            BindEnabledDisabled(colorButton);
        }

        public void OnClickColorButton(object target, RoutedEventArgs e)
        {
            ColorChooser chooser = new ColorChooser(this);

            chooser.ShowDialog();
        }

        public System.Drawing.Color Color
        {
            get
            {
                return color;
            }

            set
            {
                // Setting the colour always fires the change callback; the swatch itself is
                // repainted in ApplyTo.
                color = value;
                propertyChangedDelegate();
            }
        }
    }
}
