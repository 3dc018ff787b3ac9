/*
 * Handles the main window's project commands: saving a project, saving it under a new name or as a
 * template, and asking about unsaved changes before closing. It also adds or clears the project
 * video, optionally copies it off a removable drive and extracts embedded data from it, adds or
 * removes data-logger inputs, keeps gauge and data-profile selections and the selection rectangle
 * in step, edits the start and end titles, and speeds up held repeat buttons. Most commands pause
 * media and playback first, then build an action, call Do on it and push it with AddAction.
 * SaveProject is the shared save step. It clears ProjectNeedToSave, which UpdateWindowTitle reads
 * to decide on the trailing asterisk. Each handler catches its own exceptions and reports them in
 * a message box and to Trace.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.IO;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Linq;

using UltraGauge.DataLoggers;
using System.Windows.Markup;
using UltraGauge.Actions;

using MainResources = UltraGauge.Resources.UltraGauge;
using Configuration;
using App.TitleActions;
using App.DataLoggerActions;
using App.DataInputActions;
using VideoFileCopier;
using ProfileMerge;
using GpsLog;

namespace UltraGauge
{
    public partial class UltraGaugeWindow : Window, UltraGauge.Actions.MainWindowActions.IActionHandler, INotifyPropertyChanged, UltraGauge.Hosting.IGaugeResizeHandler
	{
		/// <summary>
		/// Copies the project directory on disk into the templates root under the name chosen in
		/// ProjectDialog. The copy is taken from project.DirName, so pending changes must be saved
		/// first. Answering No to the save prompt, or a failed SaveProject, returns false and no
		/// template is made.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool SaveProjectAsTemplate()
		{
			PauseMedia();
			PausePlayback();
			if(ProjectNeedToSave)
			{
				MessageBoxResult result = MessageBox.Show( MainResources.Window_Main_SaveChanges1,MainResources.Window_Main_SaveChanges2, MessageBoxButton.YesNo);
				if(result == MessageBoxResult.Yes)
				{
					if(! SaveProject())
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}

            ProjectDialog dlg = new ProjectDialog(ProjectDialog.DialogMode.SaveProjectAsTemplate, ProjectName);
            // Fills the dialog's list from ProjectManager.Singleton, using the property path held
            // in resources. The binding is one-way and tracks property changes, so the list
            // follows the enumerated templates.
            Binding binding = new Binding(MainResources.ProjectManager_TemplatesEnumerable);
            binding.Source = ProjectManager.Singleton;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            binding.Mode = BindingMode.OneWay;
            dlg.projectListBox.SetBinding(ListBox.ItemsSourceProperty, binding);
            
			dlg.ShowDialog();
			if(dlg.Cancelled)
			{
				return false;
			}

			string directory = Path.Combine(ProjectManager.Singleton.TemplatesRootDir,dlg.ProjectName);

			if(ProjectManager.Singleton.SaveProjectAsTemplate(project.DirName,directory))
			{
                // Re-enumerates the templates so the new one appears in later template lists.
                ProjectManager.Singleton.EnumerateTemplates();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Suggests the current folder's last path segment as the new name. If the chosen name
		/// resolves to the current directory, a plain save is enough. Otherwise the folder is
		/// cloned, DirName is repointed and the project is saved into the clone.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool SaveProjectAs()
		{
			PauseMedia();
			PausePlayback();

			DirectoryInfo oldDir = new DirectoryInfo(project.DirName);

			ProjectDialog dlg = new ProjectDialog(ProjectDialog.DialogMode.SaveAsProject, oldDir.Name);
			dlg.ShowDialog();
			if(dlg.Cancelled)
			{
				return false;
			}

			string directory = Path.Combine(ProjectManager.Singleton.ProjectsRootDir,dlg.ProjectName);

			// The comparison ignores case under the current culture. For example, if DirName is
			// C:\Projects\Rally, ProjectsRootDir is C:\Projects and the user types "rally", this
			// branch only saves.
			if(project.DirName.Equals(directory, StringComparison.CurrentCultureIgnoreCase))
			{
				return SaveProject();
			}

			if(ProjectManager.Singleton.CloneProject(project.DirName,directory))
			{
				// DirName must be repointed before SaveProject runs, so the save writes into the
				// new folder and the title shows the new project.
				project.DirName = directory;
				UpdateWindowTitle();
				// The returned true reflects the successful clone; SaveProject reports its own
				// failures in a message box.
				SaveProject();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Writes the project, then copies the sandbox gauges and data profiles into it. Only after
		/// all of that succeeds does it mark the action stack saved and clear ProjectNeedToSave.
		/// Any exception on the way shows the error, returns false and leaves the project flagged
		/// as unsaved.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool SaveProject()
		{
			try
			{
				// "Forward" project VideoStartTrim and VideoEndTrim to the project
				// to prepare for saving the project.
				if(videoSlider.IsEnabled) {
					project.VideoStartTrim = videoSlider.SelectionStart;
					project.VideoEndTrim = videoSlider.SelectionEnd;
				}
				
				project.Save(false);
				// Copy the sandbox gauges to the new directory.
				GaugeManager.Singleton.CopySandboxGaugesToProject(project);
				DataProfileManager.Singleton.CopySandboxDataProfilesToProject( project );
				actionStack.Saved();
				ProjectNeedToSave = false;
				// Re-enumerates the projects so the saved project is listed.
				ProjectManager.Singleton.EnumerateProjects();
				return true;
			}
			catch(Exception e) 
			{ 
				System.Windows.Forms.MessageBox.Show( MainResources.Window_Main_ErrorSaving + project.DirName + " : " + e.Message);
				Trace.WriteLine( e.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// Returns true when there is no project or nothing unsaved. Cancel returns false. Yes
		/// returns whatever SaveProject returns, and No returns true, so the changes are dropped.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		bool CanCloseProject()
		{
			if(project != null)
			{
				FocusGaugeCanvas();

				if(ProjectNeedToSave)
				{
					MessageBoxResult result = MessageBox.Show( MainResources.Window_Main_SaveChangesOnClose1,MainResources.Window_Main_SaveChangesOnClose2, MessageBoxButton.YesNoCancel);
					if(result == MessageBoxResult.Cancel)
					{
						return false;
					}
					else if(result == MessageBoxResult.Yes)
					{
						return SaveProject();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Adds a video in up to three stages. First the user picks a file; if it is on a removable
		/// drive, it may be copied into the project folder, along with a .gps sidecar for .mpg
		/// files. Next an undoable VideoInputAction makes the file the project video. Last, .mp4 or
		/// .mov files with embedded data are offered CSV extraction, and .ctr files with GPS data
		/// are offered an NMEA import; both end in AddDataInputFile.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnAddVideoFileClick(object sender,RoutedEventArgs e)
		{
            try
            {
                if (!CanAddProjectVideoFile)
                {
                    return;
                }
                PauseMedia();
                PausePlayback();
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Title = MainResources.Window_Main_OpenMultDataFilesTitle;
                dlg.Filter = MainResources.Window_Main_OpenMultDataFilesFilter;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                FileInfo videoFileInfo = new FileInfo(dlg.FileName);
                // Check to see if it's a file on a removeable drive.
                DriveInfo driveInfo = null;
                // DriveInfo throws ArgumentException for roots it cannot represent, such as
                // network share paths. Such files are treated as not removable and are used where
                // they are.
                try
                {
                    driveInfo = new DriveInfo(videoFileInfo.Directory.Root.ToString());
                }
                catch (ArgumentException)
                {
                }

                if (driveInfo != null && driveInfo.DriveType == DriveType.Removable)
                {
                    // When DataLoggerEnabled is set, the stored DataLoggerWriteGraphFiles answer
                    // decides silently. Otherwise the user is asked, and the answer and the "don't
                    // ask again" tick are stored in those two settings, so a ticked box suppresses
                    // the next prompt.
                    bool copyFile = LayoutSettings.Instance().DataLoggerWriteGraphFiles();
                    if (!LayoutSettings.Instance().DataLoggerEnabled())
                    {
                        bool dontAskAgain;
                        copyFile = LanvaVanMessageBox.Show(MainResources.Msg_VideoOnRemovableDrive1, MainResources.Msg_VideoOnRemovableDrive2, LanvaVanMessageBox.MessageBoxButton.YesNo, true, out dontAskAgain) == LanvaVanMessageBox.MessageBoxResult.Yes;
                        LayoutSettings.Instance().SetDataLoggerWriteGraphFiles(copyFile);
                        LayoutSettings.Instance().SetDataLoggerEnabled(dontAskAgain);
                    }
                    if (copyFile)
                    {
                        string newName = Path.Combine(project.DirName, videoFileInfo.Name);
                        // If there's already a file with the same name, ask to show the 
                        // save file dialog to overwrite it.
                        if (File.Exists(newName))
                        {
                            // Yes overwrites the existing project file. Any other answer opens a
                            // save dialog prefilled with that name so another target can be
                            // chosen, and cancelling that dialog abandons the whole add.
                            if (MessageBox.Show(MainResources.Window_Main_FileExistsInProject1 + videoFileInfo.Name + MainResources.Window_Main_FileExistsInProject2, MainResources.Window_Main_FileExistsInProjectTitle,MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                FileInfo existingFile = new FileInfo(newName);
                                System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog();
                                saveFileDlg.Title = MainResources.Window_Main_ReplaceFileExistsInProjectTitle;
                                saveFileDlg.Filter = videoFileInfo.Extension + " files (*" + videoFileInfo.Extension + ")|*" + videoFileInfo.Extension + "|All Files (*.*)|*.*";
                                saveFileDlg.InitialDirectory = existingFile.Directory.FullName;
                                saveFileDlg.FileName = existingFile.Name;
                                saveFileDlg.RestoreDirectory = true;

                                if (saveFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                                {
                                    return;
                                }
                                newName = saveFileDlg.FileName;
                            }
                            // Whatever file sits at the final target is deleted before the copy.
                            if (File.Exists(newName))
                            {
                                File.Delete(newName);
                            }
                        }
                        try
                        {
                            Microsoft.VisualBasic.Devices.Computer computer = new Microsoft.VisualBasic.Devices.Computer();
                            // AllDialogs shows the shell's progress and error dialogs. If the user
                            // cancels there, OperationCanceledException is raised, and the add
                            // ends quietly with no video change.
                            computer.FileSystem.CopyFile(videoFileInfo.FullName, newName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                        }
                        catch (OperationCanceledException)
                        {
                            return;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(MainResources.Window_Main_ErrLoadFileDebug + ex);
                            System.Windows.MessageBox.Show(MainResources.Window_Main_ErrLoadFile + ex, MainResources.Window_ErrorFile);
                            return;
                        }
                        // From here on, the copy inside the project folder is the file that gets
                        // used.
                        videoFileInfo = new FileInfo(newName);
                        // If there's a gps file for this video file, copy it over too.
                        if (videoFileInfo.Extension.Equals(".mpg", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The sidecar path is built from the originally selected file by
                            // swapping the extension. For example, E:\DCIM\clip01.mpg gives
                            // E:\DCIM\clip01.gps, which is copied beside the project copy under
                            // its base name, such as <project>\clip01.gps.
                            FileInfo gpsFileInfo = new FileInfo(dlg.FileName.Substring(0, dlg.FileName.LastIndexOf('.')) + ".gps");
                            if (gpsFileInfo.Exists)
                            {
                                string newGpsFileName = videoFileInfo.FullName.Substring(0, videoFileInfo.FullName.LastIndexOf('.')) + ".gps";
                                if (File.Exists(newGpsFileName))
                                {
                                    File.Delete(newGpsFileName);
                                }
                                try
                                {
                                    Microsoft.VisualBasic.Devices.Computer computer = new Microsoft.VisualBasic.Devices.Computer();
                                    computer.FileSystem.CopyFile(gpsFileInfo.FullName, newGpsFileName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                                }
                                catch (OperationCanceledException)
                                {
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(MainResources.Window_Main_ErrLoadGPSFileDebug + ex);
                                    System.Windows.MessageBox.Show(MainResources.Window_Main_ErrLoadGPSFile + ex, MainResources.Window_ErroGPSFile);
                                    return;
                                }
                            }
                        }
                    }
                }
                // Any other extension leaves both flags false, so only the video itself is added.
                string videoFileID = null;
                bool hasGPSData = false;
                bool doContourExtraction = false;
                bool doContourImport = false;
                if (videoFileInfo.Extension.Equals(".mp4", StringComparison.CurrentCultureIgnoreCase) || videoFileInfo.Extension.Equals(".mov", StringComparison.CurrentCultureIgnoreCase))
                {
                    // A true result means extractable data exists. The outputs videoFileID and
                    // hasGPSData are passed to the action and later decide whether two CSV files
                    // get merged.
                    if (CSVExtractionDialog.GetDalteNoeVideoDataFileID(videoFileInfo.FullName, out videoFileID, out hasGPSData))
                    {
                        // Data exists to extract.
                        doContourExtraction = true;
                    }

                }
                else if (videoFileInfo.Extension.Equals(".ctr", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (ContourGPSExtractionDialog.VideoHasContourGPSData(videoFileInfo.FullName))
                    {
                        doContourImport = true;
                    }
                }

                // The current video file, its ID and the slider trim points are passed together
                // with the new path and ID. Do runs and the action is pushed before any
                // extraction, so the video stays added even if extraction is cancelled later.
                VideoInputAction action = new VideoInputAction(this, project.VideoInputFile,
                    project.VideoUniqueID, videoSlider.SelectionStart,
                    videoSlider.SelectionEnd,
                    videoFileInfo.FullName, videoFileID);

                action.Do();
                AddAction(action);

                // Now try to extract the can/chase data to a CSV file.
                if (doContourExtraction)
                {
                    // Prompt this time?
                    bool extract = LayoutSettings.Instance().PromptExtractContourGpsData();
                    // The stored PromptExtractContourGpsData answer is used unless
                    // PromptExtractDalteNoData is false, in which case ExtractionPromptDialog
                    // asks. Cancelling that dialog ends the handler with the video already added;
                    // the dialog's answer is not written back to settings here.
                    if (!LayoutSettings.Instance().PromptExtractDalteNoData())
                    {

                        ExtractionPromptDialog promptDlg = new ExtractionPromptDialog();
                        promptDlg.ShowDialog();
                        if (promptDlg.Cancelled)
                        {
                            return;
                        }
                        extract = promptDlg.ExtractData;
                    }
                    if (extract)
                    {
                        CSVExtractionDialog ecDlg = new CSVExtractionDialog(videoFileInfo.FullName, videoFileID, project.DirName, hasGPSData);
                        bool? extractionSucceeded = ecDlg.ShowDialog();
                        // ShowDialog returns a nullable bool; only an explicit true proceeds to
                        // loading the extracted data.
                        if (extractionSucceeded.HasValue && extractionSucceeded.Value == true)
                        {
                            DataLoggerDialog dvDlg = null;
                            if (hasGPSData)
                            {
                                // The CSV files just got written to the project directory.
                                string combinedPath = ProfileMerger.MergeProfiles(ecDlg.CSVFilename, ecDlg.AuxCSVFilename);
                                // With GPS data, the main and auxiliary CSV files are merged into
                                // one file, and the merged path opens in DataLoggerDialog; without
                                // GPS data, the single CSV is opened directly.
                                dvDlg = new DataLoggerDialog(project, combinedPath);
                                dvDlg.ShowDialog();
                                if (!dvDlg.Cancelled)
                                {
                                    AddDataInputFile(dvDlg.Filename, dvDlg.DataProfile);
                                }
                            }
                            else
                            {
                                // The CSV file just got written to the project directory.
                                dvDlg = new DataLoggerDialog(project, ecDlg.CSVFilename);
                                dvDlg.ShowDialog();
                                if (!dvDlg.Cancelled)
                                {
                                    AddDataInputFile(dvDlg.Filename, dvDlg.DataProfile);
                                }
                            }


                        }
                    }

                }
                else if (doContourImport)
                {
                    // This follows the same stored-answer pattern as the removable-drive prompt,
                    // using the PromptAnswer and PromptDisabled settings instead.
                    bool import = LayoutSettings.Instance().PromptAnswer() ;
                    if (!LayoutSettings.Instance().PromptDisabled())
                    {
                        bool dontAskAgain;
                        import  = LanvaVanMessageBox.Show(MainResources.Msg_ContourGPSExtract1, MainResources.Msg_ContourGPSExtract2, LanvaVanMessageBox.MessageBoxButton.YesNo, true, out dontAskAgain) == LanvaVanMessageBox.MessageBoxResult.Yes;

                        LayoutSettings.Instance().SetPromptAnswer( import);

                        LayoutSettings.Instance().SetPromptDisabled(dontAskAgain);
                    }


                    if (import)
                    { 
                        ContourGPSExtractionDialog ecDlg = new ContourGPSExtractionDialog(videoFileInfo.FullName, project.DirName);

                        bool? importSucceeded = ecDlg.ShowDialog();
                        if (importSucceeded.HasValue && importSucceeded.Value == true)
                        {

                            // Converts the extracted NMEA file into the project folder. A null or
                            // empty result means there is nothing to add.
                            string outFile = LogConverter.ConvertFile( new FileInfo(ecDlg.NMEAFilename), project.DirName, true);

                            // Now add the NMEA file.
                            if (!string.IsNullOrEmpty(outFile))
                            {
                                DataLoggerDialog gpsDlg = new DataLoggerDialog(project, outFile);
                                gpsDlg.ShowDialog();
                                if (!gpsDlg.Cancelled)
                                {
                                    AddDataInputFile(gpsDlg.Filename, gpsDlg.DataProfile);
                                }
                            }
                        }


                    }
                }

            }
            catch (Exception excp)
			{
                // A failure at any stage is reported here, but actions already pushed before it
                // stay on the stack.
                Trace.WriteLine(MainResources.Window_Main_ErrLoadFileDebug2 + excp);
				System.Windows.Forms.MessageBox.Show(MainResources.Window_Main_ErrLoadFile2 + excp.Message);
			}
		}

		/// <summary>
		/// Clears the project video through an undoable VideoInputAction with an empty path and a
		/// null ID, carrying along the current file, ID and trims.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnVideoActionClick(object sender,RoutedEventArgs e)
		{
			try
			{
				if(! HasAProjectVideoFile)
				{
					return;
				}

				PauseMedia();
				PausePlayback();

				// Reset the video file.
				VideoInputAction action = new VideoInputAction(this,project.VideoInputFile,project.VideoUniqueID,videoSlider.SelectionStart, videoSlider.SelectionEnd,"", null);
				action.Do();
				AddAction(action);
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(MainResources.Window_Main_ErrLoadFileFailed+ex.Message);
				Trace.WriteLine( ex.StackTrace);
			}
		}

		/// <summary>
		/// Opens DataLoggerDialog for the open project and adds the chosen file and profile; with
		/// no project, it does nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnAddDataLoggerClick(object sender,RoutedEventArgs e)
		{
			try
			{
				if(project == null)
				{
					return;
				}

				PauseMedia();
				PausePlayback();

				DataLoggerDialog dlg = new DataLoggerDialog(project) ;
				dlg.ShowDialog();
				if(dlg.Cancelled)
				{
					return;
				}

				AddDataInputFile(dlg.Filename, dlg.DataProfile);
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(MainResources.Window_Main_ErrLoadDataFailed+ex.Message);
				Trace.WriteLine( ex.StackTrace);
			}
		}

		/// <summary>
		/// Shared entry point for adding a data file, used by the data-logger button and by the
		/// video extraction paths. The window is passed as both of the action's first two
		/// arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddDataInputFile(string fileName, DataProfile dataProfile)
		{
			AddDataInputFileAction action = new AddDataInputFileAction(this, this, fileName,dataProfile);
			action.Do();
			// Only actions that changed something go on the action stack.
			if(action.HasChanges())
			{
				AddAction(action);
			}
		}

		/// <summary>
		/// Removes every selected data profile in one undoable action.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnRemoveDataProfilesClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if(!HasAProjectDataLoggerSelected)
				{
					return;
				}

				if(LayerListBox.SelectedItems.Count== 0)
				{
					return;
				}

				// Walk datalogger list and find selected items
				DataLoggerInputAction action = new DataLoggerInputAction(this);
				// Indices are collected in list order. For example, with items A, B, C and A and C
				// selected, indices 0 and 2 are added.
				foreach(var o in LayerListBox.Items)
				{
					// Every item must be a DataProfile; any other item type throws, and the catch
					// below reports it.
					DataProfile dataProfile = (DataProfile)o;
					if(LayerListBox.SelectedItems.Contains(dataProfile))
					{
						action.AddDataLoggerIndex(LayerListBox.Items.IndexOf(dataProfile));
					}
				}

				action.Do();
				AddAction(action);
			}
			catch(Exception excp)
			{
				Trace.WriteLine(MainResources.Window_Main_ErrUnloadingDataFileDebug + excp.ToString());
				System.Windows.Forms.MessageBox.Show(MainResources.Window_Main_ErrUnloadingDataFile + excp.Message);
			}
		}

		/// <summary>
		/// Marking the event handled stops it from bubbling to containing elements. The three
		/// notifications refresh properties whose names come from the string table.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnDataProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;
			try
			{
				OnPropertyChanged(StringTable.StringTable.Get(122474));
				OnPropertyChanged(StringTable.StringTable.Get(122536));
				OnPropertyChanged(StringTable.StringTable.Get(122610));
				// An index of -1 means the selection just became empty; only a non-empty selection
				// passes this list to ClearSelectionsExcept.
				if(LayerListBox.SelectedIndex != -1)
				{
					ClearSelectionsExcept(LayerListBox);
				}
			}
			catch(Exception exp)
			{
				MessageBox.Show(StringTable.StringTable.Get(122632)+exp.Message+StringTable.StringTable.Get(122658)+exp.StackTrace );
			}
		}

		/// <summary>
		/// The rectangle is hidden, along with exportSettings, when the overlay is off or no gauge
		/// is selected. Otherwise the project fills selectionBox through ref, and its size and
		/// position are copied onto the canvas rectangle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void UpdateSelectionBox()
		{
			if(! drawOverlay || gaugeListBox.SelectedItems.Count == 0)
			{
				SelectionRectangle.Visibility = Visibility.Hidden;
				exportSettings.Visibility = Visibility.Hidden;
			}
			else
			{
				RectangleF selectionBox = new RectangleF(0,0,0,0);
				// Find the rectangle which describes the selected items at the current time.
				project.GetSelectionBox(ref  selectionBox );
				SelectionRectangle.Width = selectionBox.Width;
				SelectionRectangle.Height = selectionBox.Height;
				Canvas.SetLeft( SelectionRectangle, selectionBox.Left);
				Canvas.SetTop( SelectionRectangle, selectionBox.Top);
				SelectionRectangle.Visibility = Visibility.Visible;
				exportSettings.Visibility = Visibility.Visible;
			}
		}


		/// <summary>
		/// Copies the list's selection changes onto each Gauge's Selected flag, handling removals
		/// before additions, then refreshes the selection box and the dependent properties.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnGaugeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
 			e.Handled = true;
			try
			{
				// Walk deselections to see if any gauges were deselected.
				foreach(Gauge gauge in e.RemovedItems)
				{
					gauge.Selected = false;
				}
				// Walk selections to see if any gauges were selected.
				foreach(Gauge gauge in e.AddedItems)
				{
					gauge.Selected = true;
				}

				// While a rubber-band selection is in progress, the selection box is not
				// recomputed.
				if(! isRubberBandSelecting)
					UpdateSelectionBox();

				OnPropertyChanged(StringTable.StringTable.Get(122664));
				OnPropertyChanged(StringTable.StringTable.Get(122716));
				OnPropertyChanged(StringTable.StringTable.Get(122780));
				OnPropertyChanged(StringTable.StringTable.Get(122816));
				// As with data profiles, only a non-empty gauge selection is handed to
				// ClearSelectionsExcept.
				if(gaugeListBox.SelectedIndex != -1)
				{
					ClearSelectionsExcept(gaugeListBox);
				}

			}
			catch(Exception exp)
			{
				MessageBox.Show(MainResources.Window_Main_ErrChangingSelectedGaugesPrefix+exp.Message+MainResources.Window_Main_ErrChangingSelectedGaugesSuffix+exp.StackTrace );
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnSelectAllGaugesClick(object sender,RoutedEventArgs e)
		{
			try
			{
				// SelectAll raises SelectionChanged, so OnGaugeSelectionChanged then updates each
				// gauge's flags and the selection box.
				gaugeListBox.SelectAll();
			}
			catch(Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(MainResources.Window_Main_ErrSelectAll+exp.Message);
				Trace.WriteLine( exp.StackTrace);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnClearGaugeSelectionClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Passing null gives ClearSelectionsExcept no list to spare.
				ClearSelectionsExcept( null);
			}
			catch(Exception exp)
			{
				System.Windows.Forms.MessageBox.Show(MainResources.Window_Main_ErrDeselectAll+exp.Message);
				Trace.WriteLine( exp.StackTrace);
			}
		}

		#region Title Bar
		/// <summary>
		/// Rebuilds the title from the default name on every call, so suffixes never pile up. For
		/// example, a project named Rally with unsaved changes gives the default name followed by
		/// ": Rally*".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void UpdateWindowTitle()
		{
			Title = MainResources.Window_Main_Title_DefaultName;
			if(project == null)
			{
				return;
			}
			if(project.Name != null)
			{
				Title += ": " + project.Name;
			}
			if(ProjectNeedToSave)
			{
				Title +="*";
			}
		}

		/// <summary>
		/// The dialog receives OnTitleChanged as its callback. Cancel disposes the title the
		/// project now holds, rebuilds it from dlg.OldTitleData, and re-runs SetupTitles and
		/// RenderOverlay. OK applies a ChangeTitleAction holding both the old and new data, and
		/// pushes it for undo.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void EditTitle(TitleData title, bool isStartTitle)
		{
			try
			{
				PauseMedia();
				PausePlayback();

				using(TitleDialog dlg = new TitleDialog(title,isStartTitle,new TitleDialog.TitleChangedDelegate(OnTitleChanged)))
				{
					dlg.ShowDialog();
					if(dlg.Cancelled)
					{
						if(isStartTitle) 
						{
							project.StartTitle.Dispose();
							project.StartTitle = new TitleData(dlg.OldTitleData);
						} 
						else 
						{
							project.EndTitle.Dispose();
							project.EndTitle = new TitleData(dlg.OldTitleData);
						}
						project.SetupTitles();
						RenderOverlay();
						return;
					}

					ChangeTitleAction action = new ChangeTitleAction(this,isStartTitle, dlg.OldTitleData, dlg.TitleData);
					action.Do();
					AddAction(action);
				}
			}
			catch(Exception exp)
			{
				System.Windows.Forms.MessageBox.Show( MainResources.Window_Main_ErrSettingTitle + exp.Message);
				Trace.WriteLine( exp.StackTrace);
			}
		}
		/// <summary>
		/// Does nothing without a project; otherwise it edits the start title.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnEditStartTitleClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if(project == null)
				{
					return;
				}
				EditTitle(project.StartTitle, true);
			}
			catch(Exception exp)
			{
				System.Windows.MessageBox.Show( MainResources.Window_Main_ErrShowingStartTitleDialog1 + exp.Message + MainResources.Window_Main_ErrShowingStartTitleDialog2+exp.StackTrace );
			}
		}

		/// <summary>
		/// Does nothing without a project; otherwise it edits the end title.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnEditEndTitleClick(object sender, RoutedEventArgs e)
		{
			try
			{
				if(project == null)
				{
					return;
				}
				EditTitle(project.EndTitle, false);
			}
			catch(Exception exp)
			{
				System.Windows.MessageBox.Show( MainResources.Window_Main_ErrShowingEndTitleDialog1 + exp.Message + MainResources.Window_Main_ErrShowingEndTitleDialog2+exp.StackTrace );
			}
		}

		/// <summary>
		/// Resets the acceleration state each time a repeat button is pressed: a 250 ms interval,
		/// no accelerations counted, a step of 1, and the clock restarted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnRepeatButtonMouseDown(object sender,MouseEventArgs e)
		{
			try
			{
				RepeatButton scrollButton = (RepeatButton)sender;
				scrollButton.Interval = 250;

				repeatCount = 0;
				repeatStep = 1;


				// Initialiae the datetime.
				lastRepeatAccelerationTime = DateTime.Now;
			}
			catch(Exception exp)
			{
				MessageBox.Show( "Ultragauge.MouseRepeat_PreviewMouseDown"+exp.Message+MainResources.Window_Main_ErrShowingEndTitleDialog2+exp.StackTrace );
			}
		}
		/// <summary>
		/// Once the Seconds part of the time since the last acceleration reaches 1, the interval
		/// becomes 30% of its value, never below 1, and the step doubles on every second
		/// acceleration. Starting from 250 ms, the interval goes 75, 22, 6, 1 and then stays at 1,
		/// while repeatStep becomes 2 at the second acceleration, 4 at the fourth and 8 at the
		/// sixth.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void OnRepeatButtonTick(object sender)
		{
			// Accelerate the button down event ,y shortening the interval.  The specification is
			// 1) if pressed for a second or more then shorted the interval ,y 30% after the first second (decay of 0.3/sec).
			// 2) after 2sec...double the jump.  This way, if the scrollbar is clicked and we haven't hit the edge yet,
			// 2 jumps are made per second, then 4 and 8 moves fast forward.

			DateTime now = DateTime.Now;
			// Accelerate every second...
			if((now - lastRepeatAccelerationTime).Seconds >= 1)
			{
				repeatCount++;
				RepeatButton scrollButton = (RepeatButton)sender;
				scrollButton.Interval = (int)Math.Max(1,scrollButton.Interval*0.3);

				if(repeatCount %2 == 0)
				{
					repeatStep *= 2;
				}
				lastRepeatAccelerationTime = now;
			}
		}
		#endregion// Title Bar
	}
}
