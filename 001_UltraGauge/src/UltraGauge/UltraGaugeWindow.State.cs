using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Configuration;
using UltraGauge.Help;
using Constants = UltraGauge.Resources.Constants;

namespace UltraGauge
{
    /// <summary>
    /// Target of the horizontal align commands (UltraGaugeWindow.Commands.cs).
    /// </summary>
    public enum HorizontalAlignment2
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Target of the vertical align commands (UltraGaugeWindow.Commands.cs).
    /// </summary>
    public enum VerticalAlignment2
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// The window's bindable state, the members its other parts call, and the command handlers
    /// that have no part of their own.
    /// </summary>
    public partial class UltraGaugeWindow
    {
        /// <summary>
        /// Set once the map has been fitted to its viewer, on the viewer's first size change.
        /// </summary>
        private bool isMapZoomFitted;

        private bool mediaIsLoaded;

        #region Property change notification

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChangedHandler += value; }
            remove { propertyChangedHandler -= value; }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = propertyChangedHandler;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Project state

        /// <summary>
        /// The project's unsaved-changes flag; the window title shows it.
        /// </summary>
        public bool ProjectNeedToSave
        {
            get { return project != null && project.NeedToSave; }
            set
            {
                if (project != null)
                {
                    project.NeedToSave = value;
                }
                UpdateWindowTitle();
                OnPropertyChanged(nameof(ProjectNeedToSave));
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public bool CanUndo
        {
            get { return actionStack.CanUndo; }
        }

        public bool CanRedo
        {
            get { return actionStack.CanRedo; }
        }

        public string WindowTitle
        {
            get { return Title; }
        }

        public string ProjectName
        {
            get { return project == null ? string.Empty : project.Name; }
        }

        public string ProjectTitle
        {
            get { return ProjectName; }
        }

        public string PrimaryDataInputFile
        {
            get { return (project == null || project.DataLoggerList.Count == 0) ? string.Empty : project.DataLoggerList[0].DataFilename; }
        }

        public string VideoInputFile
        {
            get { return project == null ? string.Empty : project.VideoInputFile; }
        }

        /// <summary>
        /// Offset in seconds between the video and the selected data logger, when it is synced.
        /// </summary>
        public double VideoDataOffset
        {
            get
            {
                DataProfile profile = loggerComboBox.SelectedItem as DataProfile;
                return (profile != null && profile.Synced) ? profile.SyncOffset : 0.0;
            }
        }

        /// <summary>
        /// Start of the video's trim, in milliseconds.
        /// </summary>
        public double VideoDataTrim
        {
            get { return project == null ? 0.0 : project.VideoStartTrim; }
        }

        /// <summary>
        /// The file name a new video gets by default: the project's name with the video profile's
        /// file type.
        /// </summary>
        public string VideoOutputFile
        {
            get
            {
                VideoProfile profile = ProfileComboBox.SelectedItem as VideoProfile;
                return (project == null || profile == null) ? string.Empty : project.Name + "." + profile.OutputFileType;
            }
        }

        public string VideoInputFileDurationString
        {
            get
            {
                if (!MediaIsLoaded || !PreviewPlayer.NaturalDuration.HasTimeSpan)
                {
                    return string.Empty;
                }
                return PreviewPlayer.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss\.fff");
            }
        }

        /// <summary>
        /// Selecting a profile in the combo box changes the project's profile through an undoable
        /// action.
        /// </summary>
        public string ProjectVideoProfileName
        {
            get { return project == null ? string.Empty : project.VideoProfileName; }
            set
            {
                if (project == null || project.VideoProfileName == value)
                {
                    return;
                }
                VideoProfileActions.VideoProfileAction action = new VideoProfileActions.VideoProfileAction(this, project.VideoProfileName, value);
                action.Do();
                AddAction(action);
                OnPropertyChanged(nameof(ProjectVideoProfileName));
            }
        }

        public bool CanCreateVideo
        {
            get { return project != null && MediaIsLoaded && ProfileComboBox.SelectedItem != null; }
        }

        public bool CanAddProjectVideoFile
        {
            get { return project != null; }
        }

        public bool HasAProjectVideoFile
        {
            get { return project != null && !string.IsNullOrEmpty(project.VideoInputFile); }
        }

        public bool HasAProjectGaugeSelected
        {
            get { return project != null && gaugeListBox.SelectedItems.Count > 0; }
        }

        public bool HasASingleProjectGaugeSelected
        {
            get { return project != null && gaugeListBox.SelectedItems.Count == 1; }
        }

        public bool HasAProjectDataLoggerSelected
        {
            get { return project != null && LayerListBox.SelectedItems.Count > 0; }
        }

        #endregion

        #region Media and map state

        /// <summary>
        /// The preview player's position in milliseconds. Setting it moves the video slider too,
        /// which brings the data and the overlay to the new position.
        /// </summary>
        private double MediaPosition
        {
            get { return PreviewPlayer.Position.TotalMilliseconds; }
            set
            {
                PreviewPlayer.Position = TimeSpan.FromMilliseconds(value);
                if (!isSyncingSlider)
                {
                    isSyncingSlider = true;
                    try
                    {
                        videoSlider.Value = value;
                    }
                    finally
                    {
                        isSyncingSlider = false;
                    }
                }
            }
        }

        public bool MediaIsLoaded
        {
            get { return mediaIsLoaded; }
            set
            {
                mediaIsLoaded = value;
                OnPropertyChanged(nameof(MediaIsLoaded));
                OnPropertyChanged(nameof(CanCreateVideo));
                OnPropertyChanged(nameof(VideoInputFileDurationString));
            }
        }

        /// <summary>
        /// Whether the sync map keeps the selected logger's marker in view.
        /// </summary>
        public bool TrackPosition
        {
            get { return isAutoSyncEnabled; }
            set
            {
                isAutoSyncEnabled = value;
                OnPropertyChanged(nameof(TrackPosition));
            }
        }

        /// <summary>
        /// The sync map is shown when the selected logger has a track drawn.
        /// </summary>
        private bool ShowSyncMap
        {
            get { return MapBrush.ImageSource != null; }
        }

        private bool RemoveSplitEnabled
        {
            get { return project != null && dataGrid.IsEnabled && loggerComboBox.SelectedIndex != -1 && splitListBox.SelectedIndex != -1; }
        }

        /// <summary>
        /// A finish apart from the start exists only on an open course.
        /// </summary>
        private bool SetFinishEnabled
        {
            get { return project != null && dataGrid.IsEnabled && loggerComboBox.SelectedIndex != -1 && closedCourseCheckBox.IsChecked != true; }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Construction-time setup: the lists that do not depend on a project.
        /// </summary>
        private void InitializeState()
        {
            lapComboBox2.ItemsSource = lapItems;
            actionListBox.ItemsSource = actionStack.Stack;
        }

        /// <summary>
        /// First-activation setup, once the settings are loaded: the analysis tabs, the gauge
        /// toolbox and the project-dependent controls.
        /// </summary>
        private void InitializeWorkspace()
        {
            InitializeProjectAnalysisComponents();
            isAnalysisInitialized = true;
            RefreshGaugeToolbox();
            RefreshProjectUi();
            RefreshGaugeView();
        }

        /// <summary>
        /// Brings the window up to date after the state behind one of its elements changed. "Close"
        /// is signalled when a project is opened or closed: the project's lists then follow the
        /// current project.
        /// </summary>
        private void EnableDisableUIElement(string elementName)
        {
            switch (elementName)
            {
                case "Close":
                    gaugeListBox.ItemsSource = project == null ? null : project.Gauges;
                    System.Collections.IEnumerable loggers = project == null ? null : project.DataLoggerList;
                    LayerListBox.ItemsSource = loggers;
                    loggerComboBox.ItemsSource = loggers;
                    FirstInputComboBox.ItemsSource = loggers;
                    SecondInputComboBox.ItemsSource = loggers;
                    OnPropertyChanged(nameof(ProjectName));
                    OnPropertyChanged(nameof(CanAddProjectVideoFile));
                    OnPropertyChanged(nameof(HasAProjectVideoFile));
                    OnPropertyChanged(nameof(CanCreateVideo));
                    break;
                case "Undo":
                    OnPropertyChanged(nameof(CanUndo));
                    OnPropertyChanged(nameof(CanRedo));
                    break;
                case "Crop":
                case "Go_To":
                    OnPropertyChanged(nameof(CanCreateVideo));
                    break;
                case "Edit":
                case "Edit_Inputs":
                case "Ren":
                case "Copy":
                case "Clone":
                    OnPropertyChanged(nameof(HasASingleProjectGaugeSelected));
                    break;
                case "Del":
                case "Up":
                case "Down":
                case "To_Top":
                case "To_Bottom":
                    OnPropertyChanged(nameof(HasAProjectGaugeSelected));
                    break;
            }
        }

        /// <summary>
        /// Empties the selection of every list but the one given (null empties them all), so the
        /// Delete command acts on the list last used.
        /// </summary>
        private void ClearSelectionsExcept(ListBox keep)
        {
            foreach (ListBox list in new ListBox[] { LayerListBox, gaugeListBox, splitListBox, DataInputListBox })
            {
                if (list != keep && list.SelectedIndex != -1)
                {
                    list.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Runs the work handed to RunWorkerAsync off the UI thread.
        /// </summary>
        private void BackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            ((System.Action)e.Argument)();
        }

        private void SaveUserSettings()
        {
            LayoutSettings.Instance().SaveSettings();
        }

        #endregion

        #region Project

        /// <summary>
        /// Creates an empty project named name in the folder dir and opens it.
        /// </summary>
        private void CreateProject(string name, string dir)
        {
            string projectDir = Path.Combine(dir, name);
            CloseProject();
            Directory.CreateDirectory(projectDir);
            using (Project newProject = new Project(projectDir))
            {
                newProject.Save(false);
            }
            OpenProject(projectDir);
            ProjectManager.Singleton.EnumerateProjects();
        }

        private void NewProjectExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            PauseMedia();
            PausePlayback();
            if (!CanCloseProject())
            {
                return;
            }
            ProjectDialog dialog = new ProjectDialog(ProjectDialog.DialogMode.NewProject, null);
            dialog.ShowDialog();
            if (!dialog.Cancelled)
            {
                if (dialog.ChosenTemplate == null || dialog.ChosenTemplate == ProjectManager.PROJECT_NONE_STRING)
                {
                    CreateProject(dialog.ProjectName, ProjectManager.Singleton.ProjectsRootDir);
                    return;
                }
                // The template's copy, saved as a project, is opened as CreateProject opens a new one.
                CloseProject();
                Project newProject = ProjectManager.Singleton.CreateNewProjectFromTemplate(dialog.ProjectName, dialog.ChosenTemplate);
                if (newProject != null)
                {
                    newProject.Dispose();
                    OpenProject(newProject.DirName);
                    ProjectManager.Singleton.EnumerateProjects();
                }
            }
        }

        private void OpenProjectExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            PauseMedia();
            PausePlayback();
            if (!CanCloseProject())
            {
                return;
            }
            ProjectDialog dialog = new ProjectDialog(ProjectDialog.DialogMode.OpenProject, null);
            dialog.ShowDialog();
            if (!dialog.Cancelled)
            {
                OpenProject(Path.Combine(ProjectManager.Singleton.ProjectsRootDir, dialog.ChosenProject));
            }
        }

        private void SaveProjectExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (project != null)
            {
                SaveProject();
            }
        }

        private void SaveProjectAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (project != null)
            {
                SaveProjectAs();
            }
        }

        private void SaveAsTemplateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (project != null)
            {
                SaveProjectAsTemplate();
            }
        }

        /// <summary>
        /// Script step (TestVideoProfileCommand): selects the named video profile as the user would.
        /// </summary>
        public void TestSetVideoProfile(string profileName)
        {
            foreach (VideoProfile profile in ProfileComboBox.Items)
            {
                if (profile.ProfileName == profileName)
                {
                    ProfileComboBox.SelectedItem = profile;
                    return;
                }
            }
            Trace.WriteLine("TestSetVideoProfile: no video profile " + profileName);
        }

        /// <summary>
        /// Script step (SetTrimStep): trims the video to the given start and end, in milliseconds.
        /// </summary>
        public void TestSetTrim(double trimStart, double trimEnd)
        {
            SetVideoTrim(true, trimStart);
            SetVideoTrim(false, trimEnd);
        }

        #endregion

        #region Gauges and the gauge toolbox

        /// <summary>
        /// Live preview from the gauge designer: the edited gauge replaces the project's copy.
        /// </summary>
        private void GaugePreVisual_GaugeChanged(Gauge gauge)
        {
            project.GaugeChanged(gauge);
            RenderOverlay();
        }

        /// <summary>
        /// Lists the toolbox gauges (one folder each) in the toolbox tab.
        /// </summary>
        private void RefreshGaugeToolbox()
        {
            if (DataInputListBox.ItemsSource != null)
            {
                foreach (Gauge old in DataInputListBox.ItemsSource)
                {
                    old.Dispose();
                }
            }
            List<Gauge> gauges = new List<Gauge>();
            DirectoryInfo toolbox = new DirectoryInfo(GaugeManager.Singleton.ToolboxDir);
            if (toolbox.Exists)
            {
                foreach (DirectoryInfo gaugeDir in toolbox.GetDirectories())
                {
                    if (!File.Exists(Path.Combine(gaugeDir.FullName, Gauge.GaugeFilename)))
                    {
                        continue;
                    }
                    try
                    {
                        gauges.Add(new Gauge(gaugeDir.FullName));
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("RefreshGaugeToolbox: " + gaugeDir.FullName + " could not be loaded: " + ex);
                    }
                }
            }
            DataInputListBox.ItemsSource = gauges;
        }

        private void RefreshGaugeToolboxExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshGaugeToolbox();
        }

        /// <summary>
        /// Thumbnail size of the toolbox list: 32, 64 or 128 pixels.
        /// </summary>
        private void CreditsTemplateSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }
            DataInputListBox.Resources["GaugeThumbSize"] = (double)(32 << Math.Max(0, creditsTemplateComboBox.SelectedIndex));
        }

        /// <summary>
        /// Places the selected toolbox gauge in the middle of the video.
        /// </summary>
        private void CopyGaugeToProjectExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                Gauge gauge = DataInputListBox.SelectedItem as Gauge;
                if (project == null || gauge == null)
                {
                    return;
                }
                PauseMedia();
                PausePlayback();
                float x = (float)(videoCanvas.Width / 2.0 - gauge.Width / 2.0);
                float y = (float)(videoCanvas.Height / 2.0 - gauge.Height / 2.0);
                GaugeActions3.AddGaugeAction action = new GaugeActions3.AddGaugeAction(this, new DirectoryInfo(gauge.GaugeDir).Name, x, y, gauge.Inputs);
                action.Do();
                AddAction(action);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UltraGauge internal error. " + ex);
                System.Windows.Forms.MessageBox.Show("UltraGauge internal error. " + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the selected toolbox gauge's folder.
        /// </summary>
        private void OnRemoveDataInputClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Gauge gauge = DataInputListBox.SelectedItem as Gauge;
                if (gauge == null)
                {
                    return;
                }
                if (MessageBox.Show("Delete the gauge " + gauge.Name + " from the toolbox?", "Delete gauge", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                string gaugeDir = gauge.GaugeDir;
                DataInputListBox.ItemsSource = null;
                gauge.Dispose();
                Directory.Delete(gaugeDir, true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnRemoveDataInputClick: " + ex);
                System.Windows.Forms.MessageBox.Show("Could not delete the gauge: " + ex.Message);
            }
            RefreshGaugeToolbox();
        }

        #endregion

        #region Data views

        /// <summary>
        /// The data that follows the video has moved: the map markers follow it.
        /// </summary>
        private void RefreshLiveBar()
        {
            RepositionAllDrivers();
        }

        /// <summary>
        /// A video was opened: the data logger's span on the time slider and the map markers are
        /// brought to the video.
        /// </summary>
        private void UpdateFromDataLogger()
        {
            UpdateProgressTimeSpanFromTime();
            RefreshLiveBar();
        }

        /// <summary>
        /// Lists the laps of the selected logger with their times.
        /// </summary>
        private void RefreshLapDisplay()
        {
            markerListBox.Items.Clear();
            DataProfile profile = loggerComboBox.SelectedItem as DataProfile;
            if (profile == null)
            {
                return;
            }
            for (int lap = 0; lap < profile.LapCount; lap++)
            {
                markerListBox.Items.Add(Constants.LAP_CHKBOX_LABEL + (lap + 1) + " " + FormatLapTime(profile.GetLapTime(lap)));
            }
        }

        private void RefreshSplitDisplay()
        {
            splitListBox.Items.Refresh();
        }

        private void SelectAllGraphs(AnalysisTabInfo tabInfo)
        {
            foreach (CheckBox box in tabInfo.columnComboBox.Items)
            {
                box.IsChecked = true;
            }
        }

        private void ClearAllGraphs(AnalysisTabInfo tabInfo)
        {
            foreach (CheckBox box in tabInfo.columnComboBox.Items)
            {
                box.IsChecked = false;
            }
        }

        /// <summary>
        /// Remembers which analysis tab the analysis handlers act on.
        /// </summary>
        private void OnMainTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == mainTabControl)
            {
                selectedAnalysisIndex = analysisTabItem.IsSelected ? 1 : 0;
            }
        }

        private void ShowHelpTopic(string topic)
        {
            UltraGaugeHelpProvider.ShowHelpTopic(topic);
        }

        #endregion
    }
}
