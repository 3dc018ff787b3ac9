using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using UltraGauge.DataLoggers;

namespace UltraGauge
{
    /// <summary>
    /// Creates a project in one step: its name and its video. A video that carries chase-camera
    /// data (.mp4/.mov) or Contour GPS data (.ctr) is recognised here, so the caller can import
    /// the data with the video.
    /// </summary>
    public partial class QuickProjectCreatorDialog : Window
    {
        private bool cancelled = true;
        private string uniqueID;
        private bool isChaseDataVideo;
        private bool hasAuxData;
        private bool isContourGPSDataVideo;

        public QuickProjectCreatorDialog(UltraGaugeWindow owner, bool dontShowOnStartup, bool copyFileToProject)
        {
            InitializeComponent();
            if (owner.IsVisible)
            {
                Owner = owner;
            }
            dontShowCheckBox.IsChecked = dontShowOnStartup;
            copyFileCheckBox.IsChecked = copyFileToProject;
            Validate();
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }

        public string ProjectName
        {
            get { return projectNameTextBox.Text.Trim(); }
        }

        public string VideoFilename
        {
            get { return videoFileTextBox.Text; }
        }

        public bool DontShowOnStartup
        {
            get { return dontShowCheckBox.IsChecked == true; }
        }

        public bool CopyFileToProject
        {
            get { return copyFileCheckBox.IsChecked == true; }
        }

        /// <summary>
        /// The id that ties the video to the data embedded in it; null for other videos.
        /// </summary>
        public string UniqueID
        {
            get { return uniqueID; }
        }

        public bool IsChaseDataVideo
        {
            get { return isChaseDataVideo; }
        }

        /// <summary>
        /// The chase-camera video also carries GPS data, extracted to a second file.
        /// </summary>
        public bool HasAuxData
        {
            get { return hasAuxData; }
        }

        public bool IsContourGPSDataVideo
        {
            get { return isContourGPSDataVideo; }
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "Video file";
            dialog.Filter = "Video files|*.avi;*.wmv;*.mpg;*.mpeg;*.mp4;*.mov;*.ctr|All files (*.*)|*.*";
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            videoFileTextBox.Text = dialog.FileName;

            uniqueID = null;
            isChaseDataVideo = false;
            hasAuxData = false;
            isContourGPSDataVideo = false;
            string extension = Path.GetExtension(dialog.FileName);
            if (extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase) || extension.Equals(".mov", StringComparison.CurrentCultureIgnoreCase))
            {
                isChaseDataVideo = CSVExtractionDialog.GetDalteNoeVideoDataFileID(dialog.FileName, out uniqueID, out hasAuxData);
            }
            else if (extension.Equals(".ctr", StringComparison.CurrentCultureIgnoreCase))
            {
                isContourGPSDataVideo = ContourGPSExtractionDialog.VideoHasContourGPSData(dialog.FileName);
            }
            if (string.IsNullOrEmpty(projectNameTextBox.Text))
            {
                projectNameTextBox.Text = Path.GetFileNameWithoutExtension(dialog.FileName);
            }
            Validate();
        }

        private void OnInputChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// OK needs a video and a project name that is valid and not taken.
        /// </summary>
        private void Validate()
        {
            string error = null;
            if (ProjectName.Length > 0)
            {
                ProjectManager.Singleton.IsProjectNameValid(ProjectName, out error);
            }
            errorTextBlock.Text = error ?? string.Empty;
            okButton.IsEnabled = error == null && ProjectName.Length > 0 && VideoFilename.Length > 0;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            cancelled = false;
            Close();
        }
    }
}
