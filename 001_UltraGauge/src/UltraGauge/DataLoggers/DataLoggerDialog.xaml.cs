/*
 * Lets the user pick a data file and a data profile before the file is added to the project. The
 * constructor restores the saved window layout, binds the profile list and, when given a file,
 * prefills it and preselects a profile. Browsing and leaving the text box preselect again. OK
 * checks the input, converts GPX or TCX into a CSV in the project folder, takes a new DataProfile
 * built from the chosen one and closes. After the dialog closes, the caller reads Cancelled,
 * Filename and DataProfile.
 */
using System;
using System.IO;
using System.Windows;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Chooses a data file and the profile to read it with. GPX and TCX files are first converted
    /// to CSV in the project folder; Filename is then the converted file.
    /// </summary>
    public partial class DataLoggerDialog : Window
    {
        private Project project;
        /// <summary>
        /// Starts true, so any close except a completed OK reports cancel, with Filename and
        /// DataProfile left null.
        /// </summary>
        private bool cancelled = true;
        private string filename;
        private DataProfile dataProfile;

        public DataLoggerDialog(Project project)
            : this(project, null)
        {
        }

        public DataLoggerDialog(Project project, string file)
        {
            InitializeComponent();
            Configuration.LayoutSettings.Instance().DataLoggerLayout().ApplyToWindow(this);
            this.project = project;
            profileComboBox.ItemsSource = DataProfileManager.Singleton.Profiles;
            if (file != null)
            {
                fileTextBox.Text = file;
                SelectBestProfile();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Layout is saved on every close, cancel included, and is restored by the constructor
            // the next time.
            Configuration.LayoutSettings.Instance().DataLoggerLayout().CaptureFromWindow(this);
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Data files (*.csv;*.txt;*.gpx;*.tcx)|*.csv;*.txt;*.gpx;*.tcx|All files (*.*)|*.*";
            if (dialog.ShowDialog(this) == true)
            {
                fileTextBox.Text = dialog.FileName;
                SelectBestProfile();
            }
        }

        private void FileTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            SelectBestProfile();
        }

        /// <summary>
        /// Preselects the profile that fits a readable text file.
        /// </summary>
        private void SelectBestProfile()
        {
            string extension = Path.GetExtension(fileTextBox.Text).ToLowerInvariant();
            // Missing files and GPX/TCX files leave the current selection as it is; GPX and TCX
            // only become CSV on OK.
            if (!File.Exists(fileTextBox.Text) || extension == ".gpx" || extension == ".tcx")
                return;
            DataProfile best = DataProfileManager.Singleton.FindBestProfile(fileTextBox.Text);
            if (best != null)
                profileComboBox.SelectedItem = DataProfileManager.Singleton.GetProfile(best.Name);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Both a file that exists and a chosen profile are needed; otherwise the dialog stays
            // open.
            if (!File.Exists(fileTextBox.Text) || profileComboBox.SelectedItem == null)
            {
                MessageBox.Show("Select an existing data file and a data profile.", "Add Data File");
                return;
            }

            filename = fileTextBox.Text;
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            // For example "Ride.GPX" lowercases to ".gpx", so the CSV written into project.DirName
            // replaces it as Filename.
            if (extension == ".gpx")
                filename = GpxTrackExport.GpxTrackExporter.WriteTrackCsv(new FileInfo(filename), project.DirName);
            else if (extension == ".tcx")
                filename = TcxExport.TcxToCsvExporter.ExportActivityToCsv(new FileInfo(filename), project.DirName);
            // When an exporter returns null, the dialog stays open and cancelled remains true.
            if (filename == null)
                return;

            // The caller gets its own profile object rather than the item held in the manager's
            // list.
            dataProfile = new DataProfile((DataProfile)profileComboBox.SelectedItem);
            cancelled = false;
            Close();
        }

        public bool Cancelled { get { return cancelled; } }
        public string Filename { get { return filename; } }
        public DataProfile DataProfile { get { return dataProfile; } }
    }
}
