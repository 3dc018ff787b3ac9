/*
 * Takes a gauge name in a text box. Every text change runs Validate, which shows the first error
 * from GetNameError and enables OK only when there is none. The constructor also runs Validate
 * once, so OK starts disabled for an empty or clashing initial name. The mode sets the title, and
 * when renaming it lets the unchanged original name pass. GaugeName returns the trimmed text, the
 * same value that was checked.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace UltraGauge {
    /// <summary>
    /// Asks for the name of a new, renamed or cloned gauge. The name is also the gauge's folder
    /// name, so it must be a valid file name and unique among the given gauges.
    /// </summary>
    public partial class GaugeNameDialog : Window {
        public enum DialogMode {
            NewGauge,
            RenameGauge,
            CloneGauge
        }

        /// <summary>
        /// May be null, as with the mode-only constructor, and then no uniqueness check is made.
        /// </summary>
        private IList<Gauge> gauges;
        private DialogMode mode;
        private string originalName;
        private bool cancelled = true;

        public GaugeNameDialog(DialogMode mode)
            : this(null, mode, null) {
        }

        public GaugeNameDialog(IList<Gauge> gauges, DialogMode mode)
            : this(gauges, mode, null) {
        }

        public GaugeNameDialog(IList<Gauge> gauges, DialogMode mode, string gaugeName) {
            InitializeComponent();
            Configuration.LayoutSettings.Instance().GaugeNameLayout().ApplyToWindow(this);

            this.gauges = gauges;
            this.mode = mode;
            this.originalName = gaugeName;

            switch (mode) {
                case DialogMode.NewGauge:
                    Title = "New Gauge";
                    break;
                case DialogMode.RenameGauge:
                    Title = "Rename Gauge";
                    break;
                case DialogMode.CloneGauge:
                    Title = "Clone Gauge";
                    break;
            }

            // A null name shows as empty text. Selecting it all lets typing replace the suggested
            // name outright.
            nameTextBox.Text = gaugeName ?? "";
            nameTextBox.SelectAll();
            nameTextBox.Focus();
            Validate();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            base.OnClosing(e);
            Configuration.LayoutSettings.Instance().GaugeNameLayout().CaptureFromWindow(this);
        }

        public string GaugeName {
            get { return nameTextBox.Text.Trim(); }
        }

        public bool Cancelled {
            get { return cancelled; }
        }

        /// <summary>
        /// Returns why the name cannot be used, or null when it can. When renaming, the gauge's own
        /// name stays allowed.
        /// </summary>
        private string GetNameError(string name) {
            // The name arrives trimmed, so text of only spaces counts as empty. Checks run in
            // order: empty, invalid characters, own name on rename, then a clash with another
            // gauge.
            if (name.Length == 0) {
                return "The gauge name cannot be empty.";
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                return "The gauge name '" + name + "' contains characters that a folder name cannot have.";
            }
            // This runs before the clash loop, which would otherwise find the renamed gauge
            // itself. Because case is ignored, renaming "Speed" to "SPEED" passes.
            if (mode == DialogMode.RenameGauge && name.Equals(originalName, StringComparison.CurrentCultureIgnoreCase)) {
                return null;
            }
            if (gauges != null) {
                foreach (Gauge gauge in gauges) {
                    // Case is ignored, so "rpm" clashes with an existing "RPM".
                    if (name.Equals(gauge.Name, StringComparison.CurrentCultureIgnoreCase)) {
                        return "A gauge named '" + name + "' already exists.";
                    }
                }
            }
            return null;
        }

        private void Validate() {
            string error = GetNameError(GaugeName);
            errorTextBlock.Text = error ?? "";
            okButton.IsEnabled = error == null;
        }

        private void nameTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            Validate();
        }

        private void okButton_Click(object sender, RoutedEventArgs e) {
            cancelled = false;
            DialogResult = true;
        }
    }
}
