using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using WindowsMediaLib;
using Forms = System.Windows.Forms; // nezaměňovat s System.Windows

namespace UltraGauge
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>

    public partial class ProgressDialog : Window
    {
        private double m_Duration = 0.0;

        // Method to be called when the Progress Bar is updated.
        public void UpdateProgressBar(double value)
        {
            // Double division: a Duration of 0 gives Infinity or NaN rather than an exception, so
            // Duration must be set above zero before any update. Example: value 45 over Duration
            // 180 gives 0.25.
            double progress = value / m_Duration;

            // The bar's Maximum is 100, so the fraction is scaled to a percentage. Example: 0.25
            // becomes 25. The cast truncates toward zero, so 99.9 shows as 99.
            VideoProgressBar.Value = (long)(progress * 100);
        }

        // Property containing the duration.
        public double Duration
        {
            get
            {
                return m_Duration;
            }
            set
            {
                m_Duration = value;
            }
        }

        // Method to be called when the Progress Bar reaches 100%
        public void Complete()
        {
            // Setting DialogResult closes the window and ends ShowDialog with true; this only
            // works while the window is shown modally.
            this.DialogResult = true;
        }

        // Method to be called when Cancel Button is pressed.
        public void Cancel()
        {
            this.DialogResult = false;
        }

        public ProgressDialog() // ProgressDialog contructor
        {
            InitializeComponent();
        }

        // Handles a click on the Cancel button.
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
    }
}
