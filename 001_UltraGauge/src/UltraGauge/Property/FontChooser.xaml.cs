using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Configuration;

namespace UltraGauge.Property
{
    /// <summary>
    /// Edits the font settings of a TextProperty (its colour has a row of its own). Every change
    /// goes to the property at once, so the gauge shows it while the dialog is open; Cancel puts
    /// the first settings back.
    /// </summary>
    public partial class FontChooser : Window
    {
        /// <summary>
        /// The line directions offered, in the order of the direction combo box items.
        /// </summary>
        private static readonly StringFormatFlags?[] Directions = { null, StringFormatFlags.DirectionVertical, StringFormatFlags.DirectionRightToLeft };

        private TextProperty textProperty;
        private TextProperty originalValue;
        private bool initialized;

        public FontChooser(TextProperty textProperty)
        {
            InitializeComponent();
            LayoutSettings.Instance().FontChooserLayout().ApplyToWindow(this);

            this.textProperty = textProperty;
            originalValue = new TextProperty(textProperty.PropertyName, textProperty.FriendlyName);
            originalValue.CopyValuesFrom(textProperty);

            // The gauges draw with GDI+, so the faces offered are the GDI+ ones.
            fontListBox.ItemsSource = System.Drawing.FontFamily.Families.Select(family => family.Name).ToList();
            fontListBox.SelectedItem = textProperty.FontFace;
            if (fontListBox.SelectedItem != null)
            {
                fontListBox.ScrollIntoView(fontListBox.SelectedItem);
            }
            sizeTextBox.Text = textProperty.FontSize.ToString();
            boldCheckBox.IsChecked = textProperty.Bold;
            italicCheckBox.IsChecked = textProperty.Italic;
            underlineCheckBox.IsChecked = textProperty.Underline;
            directionComboBox.SelectedIndex = Array.IndexOf(Directions, textProperty.Direction);
            alignComboBox.ItemsSource = Enum.GetValues(typeof(StringAlignment));
            alignComboBox.SelectedItem = textProperty.Align;
            vAlignComboBox.ItemsSource = Enum.GetValues(typeof(StringAlignment));
            vAlignComboBox.SelectedItem = textProperty.VAlign;

            initialized = true;
        }

        private void fontListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized && fontListBox.SelectedItem != null)
            {
                textProperty.FontFace = (string)fontListBox.SelectedItem;
            }
        }

        /// <summary>
        /// Only a number within the component font size limits is taken; other text is left for
        /// the user to finish.
        /// </summary>
        private void sizeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            float size;
            if (initialized && float.TryParse(sizeTextBox.Text, out size) && size >= Component.MinFontSize && size <= Component.MaxFontSize)
            {
                textProperty.FontSize = size;
            }
        }

        private void styleCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender == boldCheckBox)
            {
                textProperty.Bold = boldCheckBox.IsChecked == true;
            }
            else if (sender == italicCheckBox)
            {
                textProperty.Italic = italicCheckBox.IsChecked == true;
            }
            else
            {
                textProperty.Underline = underlineCheckBox.IsChecked == true;
            }
        }

        private void directionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized && directionComboBox.SelectedIndex >= 0)
            {
                textProperty.Direction = Directions[directionComboBox.SelectedIndex];
            }
        }

        private void alignComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
            {
                textProperty.Align = (StringAlignment)alignComboBox.SelectedItem;
            }
        }

        private void vAlignComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
            {
                textProperty.VAlign = (StringAlignment)vAlignComboBox.SelectedItem;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LayoutSettings.Instance().FontChooserLayout().CaptureFromWindow(this);

            if (DialogResult != true)
            {
                textProperty.CopyValuesFrom(originalValue);
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
