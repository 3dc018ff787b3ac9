/*
 * Asks whether to extract data on import, pre-selecting the choice stored in LayoutSettings.
 * Import stores the chosen option and the checkbox state back into settings and closes; Cancel or
 * closing the window leaves Cancelled true. Callers read Cancelled and ExtractData after the
 * dialog closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Configuration;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Interaction logic for ExtractionPromptDialog.xaml
    /// </summary>
    public partial class ExtractionPromptDialog : Window
    {

        bool cancelled;
        bool extractData;

        public bool Cancelled { get { return cancelled; } set { cancelled = value; } }
        public bool ExtractData { get { return extractData; } set { extractData = value; } }

        public ExtractionPromptDialog()
        {
            InitializeComponent();

            // Starts true so that closing the window by any route other than Import reports a
            // cancellation.
            cancelled = true;
            extractData = LayoutSettings.Instance().PromptExtractContourGpsData();

            extractRadioButton.IsChecked = extractData;
            dontExtractRadioButton.IsChecked = !extractData;
        }



        /// <summary>
        /// If the setting read here is already on, the click does nothing; otherwise it turns that
        /// setting on and shows the notice, so the notice appears only on the first switch.
        /// </summary>
        private void alwaysPerformActionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool alwaysExtractData = LayoutSettings.Instance().DebugSettingsEnabled();
            if (alwaysExtractData == true)
            {
                return;
            }

            LayoutSettings.Instance().SetDebugSettingsEnabled(true);
            LanvaVanMessageBox.Show("This preference can be undone from the Preferences dialog", "Permanently Extract Telemetry?");
        }

        private void importButton_Click(object sender, RoutedEventArgs e)
        {
            this.cancelled = false;
            // IsChecked is a nullable bool; Value reads it directly.
            this.extractData = extractRadioButton.IsChecked.Value;

            LayoutSettings.Instance().SetPromptExtractContourGpsData(extractData);
            LayoutSettings.Instance().SetPromptExtractDalteNoData(alwaysPerformActionCheckBox.IsChecked.Value);
                                     
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            cancelled = true;
            Close();
        }
    }
}
