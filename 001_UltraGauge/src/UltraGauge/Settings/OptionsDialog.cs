/*
 * Window that loads nine values from the LayoutSettings singleton when built, lets the user edit
 * them through fields and radio button pairs, and writes them back only when OK is pressed. The
 * window is its own data context, so bindings read its properties. The Cancelled flag tells the
 * caller whether the values were saved.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Configuration;

namespace UltraGauge.Settings
{
	public partial class OptionsDialog : Window, INotifyPropertyChanged
	{
		#region Member Variables

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Starts true and is cleared only by the OK handler, so closing the window any other way
		/// reports a cancel.
		/// </summary>
		private bool _cancelled = true;
		private string _projectsDirectory;
		/// <summary>
		/// Loaded from DataLoggerEnabled and saved through SetDataLoggerEnabled; the other Disable
		/// fields pair the same way with PromptCopyVideoFiles, PromptExtractDalteNoData and
		/// PromptDisabled.
		/// </summary>
		private bool _disableCopyVideoFilesToHDPrompt;
        private bool _disableCopyDataFilesToHDPrompt;
		private bool _disableExtractDalteNoDataPrompt;
        private bool _disableExtractContourGPSDataPrompt;

		#endregion

		#region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
		public OptionsDialog()
		{
            _cancelled = true;
			InitializeComponent();

			_projectsDirectory = LayoutSettings.Instance().DocumentsFolder();
			_disableCopyVideoFilesToHDPrompt = LayoutSettings.Instance().DataLoggerEnabled();

			// Each radio pair gets opposite values of one setting; on OK only the first button of
			// each pair is read back, and IsChecked.Value needs it to be true or false, not null.
			copyVideoFilesRadioButton.IsChecked = LayoutSettings.Instance().DataLoggerWriteGraphFiles();
			dontCopyVideoFilesRadioButton.IsChecked = !LayoutSettings.Instance().DataLoggerWriteGraphFiles();

            _disableCopyDataFilesToHDPrompt = LayoutSettings.Instance().PromptCopyVideoFiles();

            copyDataFilesRadioButton.IsChecked = LayoutSettings.Instance().PromptCopyDataFiles();
            dontCopyDataFilesRadioButton.IsChecked = !LayoutSettings.Instance().PromptCopyDataFiles();

            _disableExtractDalteNoDataPrompt = LayoutSettings.Instance().PromptExtractDalteNoData();

            extractDataRadioButton.IsChecked = LayoutSettings.Instance().PromptExtractContourGpsData();
            dontExtractDataRadioButton.IsChecked = !LayoutSettings.Instance().PromptExtractContourGpsData();

            _disableExtractContourGPSDataPrompt = LayoutSettings.Instance().PromptDisabled();

            extractContourGPSDataRadioButton.IsChecked = LayoutSettings.Instance().PromptAnswer();
            dontExtractContourGPSDataRadioButton.IsChecked = !LayoutSettings.Instance().PromptAnswer();

			// Set after the fields are loaded so bindings to ProjectsDir and the Disable
			// properties resolve against this dialog.
			this.DataContext = this;
		}

		#endregion

        #region OnPropertyChanged

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnPropertyChanged(string name)
		{
			// Copying the delegate first keeps a subscriber removed between the null check and the
			// call from causing a null reference.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion

        #region eventPath_Click

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void eventPath_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

			dlg.Description = "Select the directory you want to store your projects in.";
			dlg.ShowNewFolderButton = true;

			// Any other result leaves the current directory unchanged and raises no notification.
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				_projectsDirectory = dlg.SelectedPath;
				// Only ProjectsDir raises PropertyChanged; the property setters below do not, so a
				// value set in code reaches bound controls only when they read it again.
				OnPropertyChanged("ProjectsDir");
			}
		}
		#endregion

        #region eventOK_Click

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void eventOK_Click(object sender, RoutedEventArgs e)
		{
			// Cleared first, then every value is written to LayoutSettings before Close, so a
			// caller checking Cancelled after the window closes sees the saved settings.
			_cancelled = false;
			
			// Save all the settings
			LayoutSettings.Instance().SetDocumentsFolder(_projectsDirectory);
			LayoutSettings.Instance().SetDataLoggerEnabled(_disableCopyVideoFilesToHDPrompt);
			LayoutSettings.Instance().SetDataLoggerWriteGraphFiles(copyVideoFilesRadioButton.IsChecked.Value);

            LayoutSettings.Instance().SetPromptCopyVideoFiles(_disableCopyDataFilesToHDPrompt);
            LayoutSettings.Instance().SetPromptCopyDataFiles(copyDataFilesRadioButton.IsChecked.Value);

            LayoutSettings.Instance().SetPromptExtractDalteNoData(_disableExtractDalteNoDataPrompt);
            LayoutSettings.Instance().SetPromptExtractContourGpsData(extractDataRadioButton.IsChecked.Value);

            LayoutSettings.Instance().SetPromptDisabled(_disableExtractContourGPSDataPrompt);
            LayoutSettings.Instance().SetPromptAnswer(extractContourGPSDataRadioButton.IsChecked.Value);

			Close();
		}

		#endregion

        #region eventCancel_Click

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void eventCancel_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is written to LayoutSettings here, so edits made in the window are dropped.
			_cancelled = true;
			Close();
		}

		#endregion

		#region Cancelled

		/// <summary>
		/// Read by the caller after the window closes; true unless OK was pressed.
		/// </summary>
		public bool Cancelled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _cancelled; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _cancelled = value; }
		}

		#endregion

		#region ProjectsDir

		/// <summary>
		/// The setter changes only the field and sends no notification; the value reaches
		/// LayoutSettings only on OK.
		/// </summary>
		public string ProjectsDir
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _projectsDirectory; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _projectsDirectory = value; }
		}

		#endregion

		#region DisableCopyVideoFilesToHDPrompt

		public bool DisableCopyVideoFilesToHDPrompt
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _disableCopyVideoFilesToHDPrompt; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { _disableCopyVideoFilesToHDPrompt = value; }
		}

		#endregion

        #region DisableCopyDataFilesToHDPrompt

        public bool DisableCopyDataFilesToHDPrompt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _disableCopyDataFilesToHDPrompt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _disableCopyDataFilesToHDPrompt = value; }
        }

        #endregion

        #region DisableExtractDalteNoDataPrompt

        public bool DisableExtractDalteNoDataPrompt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _disableExtractDalteNoDataPrompt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _disableExtractDalteNoDataPrompt = value; }
        }

        #endregion

        #region DisableExtractContourGPSDataPrompt

        public bool DisableExtractContourGPSDataPrompt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _disableExtractContourGPSDataPrompt; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _disableExtractContourGPSDataPrompt = value; }
        }

        #endregion
	}
}
