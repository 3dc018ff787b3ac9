using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Configuration;

namespace UltraGauge.Property
{
    /// <summary>
    /// Edits the colour of a ColorProperty channel by channel. Every change goes to the property at
    /// once, so the gauge shows it while the dialog is open; Cancel puts the first colour back.
    /// </summary>
    public partial class ColorChooser : Window
    {
        private ColorProperty colorProperty;
        private ColorProperty originalValue;

        public ColorChooser(ColorProperty colorProperty)
        {
            InitializeComponent();
            LayoutSettings.Instance().ColorChooserLayout().ApplyToWindow(this);

            this.colorProperty = colorProperty;
            originalValue = new ColorProperty(colorProperty.PropertyName, colorProperty.FriendlyName);
            originalValue.CopyValuesFrom(colorProperty);

            System.Drawing.Color color = colorProperty.Color;
            alphaSlider.Value = color.A;
            redSlider.Value = color.R;
            greenSlider.Value = color.G;
            blueSlider.Value = color.B;
            ShowPreview();

            // Hooked after the sliders are set, so filling them reports no change.
            alphaSlider.ValueChanged += OnSliderValueChanged;
            redSlider.ValueChanged += OnSliderValueChanged;
            greenSlider.ValueChanged += OnSliderValueChanged;
            blueSlider.ValueChanged += OnSliderValueChanged;
        }

        private void ShowPreview()
        {
            preview.Background = new SolidColorBrush(Color.FromArgb((byte)alphaSlider.Value, (byte)redSlider.Value, (byte)greenSlider.Value, (byte)blueSlider.Value));
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            colorProperty.Color = System.Drawing.Color.FromArgb((int)alphaSlider.Value, (int)redSlider.Value, (int)greenSlider.Value, (int)blueSlider.Value);
            ShowPreview();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LayoutSettings.Instance().ColorChooserLayout().CaptureFromWindow(this);

            if (DialogResult != true)
            {
                colorProperty.CopyValuesFrom(originalValue);
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
