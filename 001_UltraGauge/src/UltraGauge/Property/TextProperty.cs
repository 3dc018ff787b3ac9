/*
 * Holds an editable text style (font face, size, bold, italic, underline, line direction, and
 * horizontal and vertical alignment) plus a nested ColorProperty, and moves it between a component
 * and a WPF editor. InitializeFrom reads each value from the component through dotted paths built
 * on PropertyName. ApplyTo writes them back along the same paths, and both pass the component on
 * to the nested color. AddUIControls stores the change delegate and builds a labelled font button
 * followed by the color row. The setters and CopyValuesFrom call that delegate after each change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;

namespace UltraGauge.Property
{
    /// <summary>
    /// TextProperty descrbies all properties such as alignmnet, font, and color in a 
    /// system that is setup for easy data binding
    /// </summary>
    public partial class TextProperty : Property
    {
        string            fontFace;
        float             fontSize;
        bool              bold;
        bool              italic;
        bool              underline;
        /// <summary>
        /// Nullable so a component can hold no direction; InitializeFrom and ApplyTo carry a null
        /// value through as is.
        /// </summary>
        StringFormatFlags? direction;
        StringAlignment   align;
        StringAlignment   vAlign;

        /// <summary>
        /// Nested property for the text color; the matching methods here call its InitializeFrom,
        /// ApplyTo and AddUIControls.
        /// </summary>
        ColorProperty     color;
        Button            fontButton;

        /// <summary>
        /// Creates a new font property of the given name
        /// </summary>
        /// <param name="propertyName">Property name. Used both as the key into the mapping property list</param>
        /// <param name="friendlyNamePrefix">Prefix into the string table to find this properties friendly name</param>
        public TextProperty(string propertyName, string friendlyNamePrefix)
            : this(propertyName, friendlyNamePrefix, null, null)
        {
        }

        /// <summary>
        /// Copies the eight font fields but not the nested color. The delegate call and the caption
        /// refresh run only when a delegate is already set, so copying into a property with no
        /// delegate just changes the fields without notifying.
        /// </summary>
        public void CopyValuesFrom(TextProperty other)
        {
            fontFace  = other.fontFace;
            fontSize  = other.fontSize;
            bold      = other.bold;
            italic    = other.italic;
            underline = other.underline;
            direction = other.direction;
            align     = other.align;
            vAlign    = other.vAlign;

            if (base.propertyChangedDelegate != null)
            {
                base.propertyChangedDelegate();

                if (this.fontButton != null)
                {
                    fontButton.Content = fontFace;
                }
            }
        }

        /// <summary>
        /// Initializes the property based on a value extracted from a component
        /// <param name="component">The component holding this property's value</param>
        /// </summary>
        public override void InitializeFrom(Object component)
        {
            // Each value is read from a sub-member path, e.g. a PropertyName of "TitleFont" gives
            // "TitleFont.Size". The unboxing casts throw InvalidCastException if the stored type
            // differs, such as a double where a float is expected.
            fontFace  = (string) GetNestedPropertyValue(component, PropertyName + ".Name");
            fontSize  = (float)  GetNestedPropertyValue(component, PropertyName + ".Size");
            bold      = (bool)   GetNestedPropertyValue(component, PropertyName + ".Bold");
            italic    = (bool)   GetNestedPropertyValue(component, PropertyName + ".Italic");
            underline = (bool)   GetNestedPropertyValue(component, PropertyName + ".Underline");
            // Casting to the nullable type lets a null value read back as no direction instead of
            // throwing.
            direction = (StringFormatFlags?) GetNestedPropertyValue(component, PropertyName + ".LineStyle");
            align     = (StringAlignment) GetNestedPropertyValue(component, PropertyName +     ".Align");
            vAlign    = (StringAlignment) GetNestedPropertyValue(component, PropertyName +     ".VAlign");

            color.InitializeFrom(component);
        }

        /// <summary>
        /// Moves the property's value from the property object into the data structure
        /// <param name="component">The component to move the property's value to</param>
        /// </summary>
        public override void ApplyTo(Object component)
        {
            // Uses the same paths, in the same order, as InitializeFrom.
            base.SetNestedPropertyValue(component, PropertyName + ".Name",      fontFace);
            base.SetNestedPropertyValue(component, PropertyName + ".Size",      fontSize);
            base.SetNestedPropertyValue(component, PropertyName + ".Bold",      bold);           
            base.SetNestedPropertyValue(component, PropertyName + ".Italic",    italic);
            base.SetNestedPropertyValue(component, PropertyName + ".Underline", underline);
            base.SetNestedPropertyValue(component, PropertyName + ".LineStyle", direction);
            base.SetNestedPropertyValue(component, PropertyName + ".Align",     align);
            base.SetNestedPropertyValue(component, PropertyName + ".VAlign",     vAlign);

            color.ApplyTo(component);
        }

        /// <summary>
        /// The delegate is stored before the controls are built. The same delegate goes to the
        /// nested color, so both rows report changes through one callback.
        /// </summary>
        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = new Grid();
            stackPanel.Children.Add(grid);

            // The auto-width first column joins shared size group "A", so label columns line up
            // across rows that use that group inside a shared-size scope.
            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            column.SharedSizeGroup = "A";
            grid.ColumnDefinitions.Add(column);
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            AddLabel(grid, FriendlyName);

            fontButton = new Button();
            grid.Children.Add(fontButton);
            Grid.SetColumn(fontButton, 1);

            fontButton.Click += OnFontButtonClicked;

            fontButton.VerticalAlignment   = VerticalAlignment.Center;
            fontButton.VerticalContentAlignment = VerticalAlignment.Center;
            fontButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            fontButton.MinWidth = 50;
            // The button caption shows only the face name; size and style are not shown on it.
            fontButton.Content = fontFace;

            // Added after the font grid, so the color row appears directly below it in the stack
            // panel.
            color.AddUIControls(stackPanel, propertyChangedDelegate);
        }

        public void OnFontButtonClicked(Object sender, RoutedEventArgs e)
        {
            // The chooser gets this instance and is shown modally, so the click handler returns
            // only after the dialog closes.
            FontChooser chooser = new FontChooser(this);

            chooser.ShowDialog();
        }

        /// <summary>
        /// Besides notifying, this setter also refreshes the button caption once the button exists.
        /// </summary>
        public string FontFace
        {
            get
            {
                return fontFace;
            }

            set
            {
                fontFace = value;
                if (this.fontButton != null)
                {
                    fontButton.Content = fontFace;
                }

                // The setters call the delegate without a null check, so one must be set (through
                // AddUIControls or the constructor) before any value is assigned.
                propertyChangedDelegate();
            }
        }

        public float FontSize
        {
            get
            {
                return fontSize;
            }

            set
            {
                fontSize = value;

                propertyChangedDelegate();
            }
        }

        public bool Bold
        {
            get
            {
                return bold;
            }

            set
            {
                bold = value;

                propertyChangedDelegate();
            }
        }

        public bool Italic
        {
            get
            {
                return italic;
            }

            set
            {
                italic = value;

                propertyChangedDelegate();
            }
        }

        public bool Underline
        {
            get
            {
                return underline;
            }

            set
            {
                underline = value;

                propertyChangedDelegate();
            }
        }

        public StringFormatFlags? Direction
        {
            get
            {
                return direction;
            }

            set
            {
                direction = value;

                propertyChangedDelegate();
            }
        }

        public StringAlignment Align
        {
            get
            {
                return align;
            }

            set
            {
                align = value;

                propertyChangedDelegate();
            }
        }

        public StringAlignment VAlign
        {
            get
            {
                return vAlign;
            }

            set
            {
                vAlign = value;

                propertyChangedDelegate();
            }
        }
    }
}
