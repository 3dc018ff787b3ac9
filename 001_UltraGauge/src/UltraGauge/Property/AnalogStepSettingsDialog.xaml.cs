using System.ComponentModel;
using System.Windows;
using Configuration;
using UltraGauge.Help;

namespace UltraGauge.Property
{
    /// <summary>
    /// Adds a step to, or changes one step of, the AnalogStepSettings of an AnalogStepProperty. On
    /// OK the property gets new settings with the step placed in ascending value order.
    /// </summary>
    public partial class AnalogStepSettingsDialog : Window
    {
        private AnalogStepProperty analogStepProperty;
        /// <summary>
        /// The step being changed, or -1 when a step is added.
        /// </summary>
        private int stepIndex = -1;

        /// <summary>
        /// Adds a step. The scale's minimum value and angle are the starting values and are shown
        /// beside the fields.
        /// </summary>
        public AnalogStepSettingsDialog(AnalogStepProperty analogStepProperty, string helpTopic, double minValue, float minAngle)
            : this(analogStepProperty, helpTopic)
        {
            valueTextBox.Text = minValue.ToString();
            angleTextBox.Text = minAngle.ToString();
            minValueTextBlock.Text = "Minimum: " + minValue;
            minAngleTextBlock.Text = "Minimum: " + minAngle;
        }

        /// <summary>
        /// Changes the step at stepIndex in the property's Steps.
        /// </summary>
        public AnalogStepSettingsDialog(AnalogStepProperty analogStepProperty, string helpTopic, int stepIndex)
            : this(analogStepProperty, helpTopic)
        {
            this.stepIndex = stepIndex;
            AnalogStepSettings.AnalogStepInfo step = analogStepProperty.AnalogStepSettings.Steps[stepIndex];
            valueTextBox.Text = step.stepValue.ToString();
            angleTextBox.Text = step.stepAngle.ToString();
        }

        private AnalogStepSettingsDialog(AnalogStepProperty analogStepProperty, string helpTopic)
        {
            InitializeComponent();
            LayoutSettings.Instance().AnalogStepLayout().ApplyToWindow(this);

            this.analogStepProperty = analogStepProperty;
            // The property passes no topic when its object has none.
            if (helpTopic != null)
            {
                UltraGaugeHelpProvider.SetHelpKeyword(this, helpTopic);
            }
            valueTextBox.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            double value;
            float angle;
            // The dialog stays open until both fields hold numbers.
            if (!double.TryParse(valueTextBox.Text, out value))
            {
                valueTextBox.Focus();
                return;
            }
            if (!float.TryParse(angleTextBox.Text, out angle))
            {
                angleTextBox.Focus();
                return;
            }

            AnalogStepSettings settings = (AnalogStepSettings)analogStepProperty.AnalogStepSettings.Clone();
            if (stepIndex >= 0)
            {
                settings.Steps.RemoveAt(stepIndex);
            }
            int index = 0;
            while (index < settings.Steps.Count && settings.Steps[index].stepValue < value)
            {
                index++;
            }
            settings.Steps.Insert(index, new AnalogStepSettings.AnalogStepInfo(value, angle));

            // The setter rebinds the property's list and reports the change.
            analogStepProperty.AnalogStepSettings = settings;
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LayoutSettings.Instance().AnalogStepLayout().CaptureFromWindow(this);
        }
    }
}
