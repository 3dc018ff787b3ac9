/*
 * Shows a WPF window in which the user either starts a trial or activates a full license. While a
 * trial is running, a one-second timer refreshes the remaining trial time from the license
 * manager. Each button handler sets the outcome fields before closing the window, and the caller
 * reads Cancelled, TrialMode, FullyActivated and the registration properties afterwards.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using System.Diagnostics;

namespace UltraGauge
{
    public partial class ActivationDialog : Window
    {
        /// <summary>
        /// Created only when the dialog opens with trialStarted set; it runs TrialUpdateTick once
        /// per second.
        /// </summary>
        private WinForms.Timer trialUpdateTimer;

        private bool cancelled;
        private string regName;
        private string organization;
        private string serialNumber;
        private int activationProfile;
        private bool trialMode;
        private bool wasFullyActivated;
        private bool trialStarted;

        public ActivationDialog(bool trialStarted, string name, string organization, string serialNumber,int activationProfile)
        {
            // Cancelled starts out true, so closing the window by any path other than Start Trial
            // or a successful Activate reports a cancel.
            cancelled = true;
            InitializeComponent();

            this.trialStarted = trialStarted;
            // The name, organization and serial arguments only prefill the text boxes; RegName,
            // Organization and SerialNumber stay unset until a button handler or a setter assigns
            // them.
            this.nameTextBox.Text = name;
            this.organizationTextBox.Text = organization;
            this.serialNumberTextBox.Text = serialNumber;
            this.profileComboBox.SelectedIndex = activationProfile;

            this.trialTimeProgressBar.Minimum = 0;
            // The bar spans the whole trial period in seconds, and TrialUpdateTick sets its value
            // to the seconds still left, so the bar shrinks as the trial runs out.
            this.trialTimeProgressBar.Maximum = Licensing.LicenseManager.GetInstance().GetTrialPeriod().TotalSeconds;
            this.trialTimeProgressBar.Value = 0;

            if (trialStarted)
            {
                trialUpdateTimer = new WinForms.Timer();
                trialUpdateTimer.Interval = 1000;
                trialUpdateTimer.Tick += new EventHandler(TrialUpdateTick);
                trialUpdateTimer.Start();
            }

            // Called once directly so the text and bar show the current status before the first
            // tick, and also when no timer runs at all.
            TrialUpdateTick(null, null);
        }


        private void TrialUpdateTick(object sender, EventArgs e)
        {
            TimeSpan remainingTime = new TimeSpan();
            string remainingTimeStr = "";
            bool expired = false;
            Licensing.LicenseManager.GetInstance().GetTrialStatus(ref remainingTime, ref remainingTimeStr, ref expired);

            this.trialTimeTextBox.Text = "Remaining time: " + remainingTimeStr;
            // Once the trial has expired, the bar is shown full and the Start Trial button is
            // disabled.
            if (expired)
            {
                if (trialUpdateTimer.Enabled)
                {
                    trialUpdateTimer.Stop();
                }
                this.trialTimeProgressBar.Value = this.trialTimeProgressBar.Maximum;
                this.trialButton.IsEnabled = false;
            }
            else
            {
                this.trialTimeProgressBar.Value = remainingTime.TotalSeconds;
            }
        }

        private void OnStartTrialClicked(object sender, RoutedEventArgs e)
        {
            // Start Trial keeps the trimmed entries and marks the result as trial mode; the
            // profile selection is not stored on this path.
            this.regName = this.nameTextBox.Text.Trim();
            this.organization = this.organizationTextBox.Text.Trim();
            this.serialNumber = this.serialNumberTextBox.Text.Trim();

            trialMode = true;
            cancelled = false;

            Close();
        }

        private void OnPurchaseClicked(object sender, RoutedEventArgs e)
        {
            Process.Start(Configuration.LayoutSettings.Instance().Caption());
        }

        private void ShowBadSerialNumberMessage(string expectedPattern)
        {
            LanvaVanMessageBox.Show("Serial number is bad. Double check that all fields are filled and expected pattern is here:\r\n" + expectedPattern, "Serial Number Error");
        }

        private void OnActivateClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                nameTextBox.Text = nameTextBox.Text.Trim();
                organizationTextBox.Text = organizationTextBox.Text.Trim();
                serialNumberTextBox.Text = serialNumberTextBox.Text.Trim();
                if (String.IsNullOrEmpty(nameTextBox.Text))
                {
                    LanvaVanMessageBox.Show("Name cannot be empty", "Activation Error");
                    return;   
                }
                if (String.IsNullOrEmpty(serialNumberTextBox.Text))
                {
                    LanvaVanMessageBox.Show("Serial number cannot be empty", "Activation Error");
                    return;
                }

                string serialNumberPattern = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
                if (serialNumberTextBox.Text.Length != 25)
                {
                    ShowBadSerialNumberMessage(serialNumberPattern);
                    return;
                }

                // The serial must be 25 characters long. Each character is then checked against
                // the pattern character at the same index: an X position needs a letter or digit,
                // and any other position needs a hyphen.
                int index;
                for (index = 0; index < serialNumberTextBox.Text.Length; index++)
                {
                    if (serialNumberPattern[index] == 'X')
                    {
                        if (char.IsLetterOrDigit(serialNumberTextBox.Text[index]))
                        {
                            continue;
                        }
                        ShowBadSerialNumberMessage(serialNumberPattern);
                        return;
                    }
                    else if (serialNumberTextBox.Text[index] != '-')
                    {
                        ShowBadSerialNumberMessage(serialNumberPattern);
                        return;
                    }
                }
                // A null reply means the activation request succeeded. Any other reply is shown as
                // the error, and the dialog stays open for another attempt.
                string s_msg = Licensing.LicenseManager.GetInstance().SendActivationRequest(nameTextBox.Text, organizationTextBox.Text, serialNumberTextBox.Text, profileComboBox.SelectedIndex);
                if (s_msg != null)
                {
                    LanvaVanMessageBox.Show(s_msg, "Activation Error");
                    return;
                }

                // The entries and outcome flags are stored only after a successful request, so a
                // failed attempt leaves earlier values in place.
                regName = nameTextBox.Text;
                organization = organizationTextBox.Text;
                serialNumber = serialNumberTextBox.Text;
                activationProfile = profileComboBox.SelectedIndex;

                cancelled = false;
                trialMode = false;
                wasFullyActivated = true;

                
                LanvaVanMessageBox.Show("Activated as a full user", "Activated");

                Close();
            }
            catch (Exception ex)
            {
                // Any exception during validation or the request is written to the trace output
                // and shown to the user, and the dialog stays open.
                Trace.WriteLine("OnActivateClicked Failed with exception: " + ex);
                LanvaVanMessageBox.Show("Activation Failed:\n" + ex.Message);
            }
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            cancelled = true;
            Close();
        }

        /// <summary>
        /// The registration properties have setters so a caller can fill them in; the outcome
        /// properties below are read-only and are set only by the button handlers.
        /// </summary>
        public string RegName
        {
            get { return regName; }
            set { regName = value; }
        }

        public string Organization
        {
            get { return organization; }
            set { organization = value; }
        }

        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }

        public int ActivationProfile
        {
            get { return activationProfile; }
            set { activationProfile = value; }
        }
        public bool Cancelled
        {
            get
            {
                return cancelled;
            }
        }
        public bool TrialMode
        {
            get
            {
                return trialMode;
            }
        }

        public bool FullyActivated
        {
            get
            {
                return wasFullyActivated;
            }
        }
    }
}
