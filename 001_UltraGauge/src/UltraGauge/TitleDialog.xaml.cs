/*
 * Edits a caller's TitleData in place. The constructor takes a deep-copy snapshot and fills the
 * controls while loading is set. After that, each control change, font pick or color pick writes
 * into the live title and calls titleChanged so the caller can redraw. Only OK clears cancelled,
 * so the caller checks Cancelled to decide whether to put OldTitleData back. The window's layout
 * is restored from LayoutSettings on opening and captured again on closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Configuration;
using WF = System.Windows.Forms;

namespace UltraGauge
{
    /// <summary>
    /// Edits the start title or the end credits in place, calling back after every change so the
    /// preview shows it. OldTitleData keeps the title as it was, for cancel and undo.
    /// </summary>
    public partial class TitleDialog : Window, IDisposable
    {
        /// <summary>
        /// Takes no arguments; the callee reads the changes from the TitleData it passed in.
        /// </summary>
        public delegate void TitleChangedDelegate();

        private TitleData titleData;
        private TitleData oldTitleData;
        private TitleChangedDelegate titleChanged;
        /// <summary>
        /// Starts true, so closing the window by any route other than OK counts as a cancel.
        /// </summary>
        private bool cancelled = true;
        private bool loading;

        public TitleDialog(TitleData titleData, bool isStartTitle, TitleChangedDelegate titleChanged)
        {
            InitializeComponent();
            this.titleData = titleData;
            this.titleChanged = titleChanged;
            // The snapshot is taken before any edit, and as a deep copy, so in-place edits never
            // reach it.
            oldTitleData = new TitleData(titleData);
            Title = isStartTitle ? "Start Title" : "End Credits";
            LayoutSettings.Instance().TitleLayout().ApplyToWindow(this);

            // The controls are filled without writing back, so nothing changes until the user
            // does.
            loading = true;
            enabledCheckBox.IsChecked = titleData.Enabled;
            textTextBox.Text = titleData.Text;
            durationTextBox.Text = titleData.DurationSecs.ToString();
            fadeInCheckBox.IsChecked = titleData.FadeIn;
            fadeInTextBox.Text = titleData.FadeInDurationSecs.ToString();
            fadeOutCheckBox.IsChecked = titleData.FadeOut;
            fadeOutTextBox.Text = titleData.FadeOutDurationSecs.ToString();
            loading = false;
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }

        public TitleData OldTitleData
        {
            get { return oldTitleData; }
        }

        public TitleData TitleData
        {
            get { return titleData; }
        }

        public void Dispose()
        {
            // Only the snapshot belongs to the dialog; titleData belongs to the caller and is left
            // undisposed.
            oldTitleData.Dispose();
        }

        /// <summary>
        /// Copies the controls into the title; a number that does not parse keeps its last value.
        /// </summary>
        private void OnSettingChanged(object sender, RoutedEventArgs e)
        {
            if (loading)
                return;
            double value;
            // IsChecked is nullable, and comparing it to true maps null to false.
            titleData.Enabled = enabledCheckBox.IsChecked == true;
            titleData.Text = textTextBox.Text;
            // Every field is copied on every event, so one handler serves all the controls. If the
            // duration box holds "abc", TryParse fails and DurationSecs keeps its value, for
            // example 5.0.
            if (double.TryParse(durationTextBox.Text, out value))
                titleData.DurationSecs = value;
            titleData.FadeIn = fadeInCheckBox.IsChecked == true;
            if (double.TryParse(fadeInTextBox.Text, out value))
                titleData.FadeInDurationSecs = value;
            titleData.FadeOut = fadeOutCheckBox.IsChecked == true;
            if (double.TryParse(fadeOutTextBox.Text, out value))
                titleData.FadeOutDurationSecs = value;
            titleChanged();
        }

        private void OnFontClick(object sender, RoutedEventArgs e)
        {
            GaugeTextSettings textSettings = titleData.TextSettings;
            using (WF.FontDialog dlg = new WF.FontDialog())
            {
                dlg.Font = textSettings.Font;
                // A cancelled font dialog returns before titleChanged, so neither the title nor
                // the preview changes.
                if (dlg.ShowDialog() != WF.DialogResult.OK)
                    return;
                textSettings.Name = dlg.Font.FontFamily.Name;
                // SizeInPoints stores the size in points whatever unit the chosen font uses.
                textSettings.Size = dlg.Font.SizeInPoints;
                textSettings.Bold = dlg.Font.Bold;
                textSettings.Italic = dlg.Font.Italic;
                textSettings.Underline = dlg.Font.Underline;
            }
            titleChanged();
        }

        private void OnTextColorClick(object sender, RoutedEventArgs e)
        {
            ChooseColor(titleData.TextSettings.ColorSettings);
        }

        private void OnBackgroundColorClick(object sender, RoutedEventArgs e)
        {
            ChooseColor(titleData.BackgroundColor);
        }

        private void ChooseColor(ColorSettings colorSettings)
        {
            using (WF.ColorDialog dlg = new WF.ColorDialog())
            {
                dlg.Color = colorSettings.PreColor;
                // A cancelled color dialog returns early, leaving PreColor unchanged and skipping
                // the callback.
                if (dlg.ShowDialog() != WF.DialogResult.OK)
                    return;
                colorSettings.PreColor = dlg.Color;
            }
            titleChanged();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Runs on every close, whether by OK or not, so the layout is always saved back.
            LayoutSettings.Instance().TitleLayout().CaptureFromWindow(this);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            cancelled = false;
            Close();
        }
    }
}
