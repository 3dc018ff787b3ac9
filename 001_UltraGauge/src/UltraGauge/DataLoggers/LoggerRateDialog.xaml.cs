using System.Windows;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Asks for the interval between the points of a track whose points carry no time.
    /// </summary>
    public partial class LoggerRateDialog : Window
    {
        private bool cancelled = true;
        private double logInterval;

        public LoggerRateDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!double.TryParse(intervalTextBox.Text, out logInterval) || logInterval <= 0)
            {
                MessageBox.Show("Please enter a number of seconds greater than 0.", "Logging Interval");
                return;
            }
            cancelled = false;
            Close();
        }

        public bool Cancelled { get { return cancelled; } }

        /// <summary>Seconds between two logged points.</summary>
        public double LogInterval { get { return logInterval; } }
    }
}
