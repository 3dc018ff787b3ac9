/*
 * Edits the lap settings of one data profile. A threshold change writes the threshold and the
 * check box's display flag to the profile at once, which recomputes the laps, and then calls the
 * delegate. OnClosed puts the original threshold and display flag back and calls the delegate
 * again, whether or not OK was pressed. The caller reads Cancelled and the properties and applies
 * the values itself.
 */
using System;
using System.Windows;

namespace UltraGauge
{
    /// <summary>
    /// Edits a logger's lap settings. The threshold and its display are tried on the profile while
    /// the dialog is open (the delegate redraws the map) and put back when it closes; the caller
    /// applies the dialog's values.
    /// </summary>
    public partial class DataSettingsDialog : Window
    {
        public delegate void DistanceThresholdChangedDelegate();

        private DataProfile profile;
        private DistanceThresholdChangedDelegate thresholdChanged;
        /// <summary>
        /// The values at opening, put back by OnClosed.
        /// </summary>
        private double originalThreshold;
        private bool originalShowThreshold;
        /// <summary>
        /// Stays true unless OK passes validation, so closing any other way counts as cancelled.
        /// </summary>
        private bool cancelled = true;
        /// <summary>
        /// Set last in the constructor: filling the boxes there can raise Threshold_Changed, which
        /// must not write to the profile yet.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Filled only by a valid OK; otherwise it stays 0.
        /// </summary>
        private double startFinishDistanceThreshold;
        private double lapTimeHoldSecs;

        /// <param name="readOnly">Show the settings without letting them change.</param>
        public DataSettingsDialog(bool readOnly, DataProfile profile, DistanceThresholdChangedDelegate thresholdChanged)
        {
            InitializeComponent();
            Configuration.LayoutSettings.Instance().DataSettingsLayout().ApplyToWindow(this);
            this.profile = profile;
            this.thresholdChanged = thresholdChanged;
            originalThreshold = profile.StartFinishDistanceThreshold;
            originalShowThreshold = profile.ShowDistanceThreshold;

            // Shown with ToString and read back with double.TryParse, both using the current
            // culture.
            thresholdTextBox.Text = profile.StartFinishDistanceThreshold.ToString();
            showThresholdCheckBox.IsChecked = profile.ShowDistanceThreshold;
            ignoreFirstLapCheckBox.IsChecked = profile.IgnoreFirstLap;
            ignoreLastLapCheckBox.IsChecked = profile.IgnoreLastLap;
            lapTimeHoldTextBox.Text = profile.LapTimeHoldSecs.ToString();
            settingsPanel.IsEnabled = !readOnly;
            initialized = true;
        }

        private void Threshold_Changed(object sender, RoutedEventArgs e)
        {
            double threshold;
            // Text that does not parse, or is not positive, is ignored, so the profile keeps the
            // last valid preview.
            if (!initialized || !double.TryParse(thresholdTextBox.Text, out threshold) || threshold <= 0)
                return;
            // The setter recomputes the laps when rows are loaded.
            profile.StartFinishDistanceThreshold = threshold;
            profile.ShowDistanceThreshold = showThresholdCheckBox.IsChecked == true;
            thresholdChanged();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The threshold must exceed 0 and the hold time must be at least 0. For example, a
            // hold of 0 is accepted but a threshold of 0 is not.
            if (!double.TryParse(thresholdTextBox.Text, out startFinishDistanceThreshold) || startFinishDistanceThreshold <= 0 ||
                !double.TryParse(lapTimeHoldTextBox.Text, out lapTimeHoldSecs) || lapTimeHoldSecs < 0)
            {
                MessageBox.Show("Please enter a threshold greater than 0 and a hold time of 0 or more seconds.", "Lap Settings");
                return;
            }
            cancelled = false;
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            Configuration.LayoutSettings.Instance().DataSettingsLayout().CaptureFromWindow(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs on every close, OK included, undoing the previewed values; the caller applies
            // the dialog's results.
            profile.StartFinishDistanceThreshold = originalThreshold;
            profile.ShowDistanceThreshold = originalShowThreshold;
            thresholdChanged();
        }

        public bool Cancelled { get { return cancelled; } }
        public double StartFinishDistanceThreshold { get { return startFinishDistanceThreshold; } }
        /// <summary>
        /// These read the controls directly, unlike the two values parsed on OK.
        /// </summary>
        public bool ShowDistanceThreshold { get { return showThresholdCheckBox.IsChecked == true; } }
        public bool IgnoreFirstLap { get { return ignoreFirstLapCheckBox.IsChecked == true; } }
        public bool IgnoreLastLap { get { return ignoreLastLapCheckBox.IsChecked == true; } }
        public double LapTimeHoldSecs { get { return lapTimeHoldSecs; } }
    }
}
