/*
 * Modal dialog that collects the text a line must match and the matching options, and reports
 * through Cancelled whether the user confirmed them. Its data context is itself, so bindings in
 * the window resolve against MatchText and IgnoreCase; the saved layout is applied on first
 * activation and captured on every close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Configuration;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Interaction logic for FileLineMatcherDialog.xaml
    /// </summary>
    public partial class FileLineMatcherDialog : Window
    {
        bool initialized;
        string matchText;
        bool matchWholeString;
        bool ignoreCase;
        bool cancelled;

        public FileLineMatcherDialog(string lineText)
        {
            // Starts as cancelled; only a successful OK clears it, so closing by Cancel or the
            // title bar reports cancelled.
            cancelled = true;
            InitializeComponent();
            matchText = lineText;
            this.DataContext = this;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Activation happens each time the window gains focus; the flag limits applying the
            // layout to the first time.
            if (!initialized)
            {
                initialized = true;
                LayoutSettings.Instance().FileLineMatcherLayout().ApplyToWindow(this);
                this.DataContext = this;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Runs on every close, confirmed or not.
            LayoutSettings.Instance().FileLineMatcherLayout().CaptureFromWindow(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text is refused and the dialog stays open.
            if (string.IsNullOrEmpty(matchText.Trim()))
            {
                MessageBox.Show("Please enter the text for the line to be matched.", "No text specified.");
                return;
            }
            // MatchWholeString is set only here, from the radio button; otherwise it stays false.
            matchWholeString = matchesRadioButton.IsChecked == true;
            cancelled = false;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string MatchText
        {
            get { return matchText; }
            set { matchText = value; }
        }

        public bool MatchWholeString
        {
            get { return matchWholeString; }
        }

        public bool IgnoreCase
        {
            get { return ignoreCase; }
            set { ignoreCase = value; }
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }
    }
}
