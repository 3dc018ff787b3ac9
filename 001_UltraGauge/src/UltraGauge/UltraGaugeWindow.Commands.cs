/*
 * Routes the main window's menu and toolbar commands to project, editing and video-rendering work.
 * Most handlers are thin wrappers that call a worker method inside try/catch, and errors are
 * written to Trace and shown in a message box. Video creation and quick-project creation first
 * pause the media and playback. They then run modal dialogs in sequence and hand results to
 * helpers such as the render graph, the action objects and the data-profile manager. Gauge
 * alignment turns a target position into a single move action over every selected gauge. The
 * action is applied and then recorded through AddAction.
 */
using Strings = StringTable.StringTable;

namespace UltraGauge
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using UltraGauge.Actions;
    using UltraGauge.Actions.MainWindowActions;
    using UltraGauge.DataLoggers;
    using UltraGauge.Help;
    using UltraGauge.Help.MainWindowWizards;
    using UltraGauge.Hosting;
    using UltraGauge.Properties;
    using UltraGauge.Settings;
    using System.Windows.Markup;

    public partial class UltraGaugeWindow : Window, IActionHandler, INotifyPropertyChanged, IGaugeResizeHandler
    {
        /// <summary>
        /// Closes the current project when one is open and CanCloseProject agrees. It opens no new
        /// project, and it returns quietly when nothing is loaded.
        /// </summary>
        private void ExportProjectExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (this.project == null)
                {
                    return;
                }
                // CanCloseProject runs before CloseProject, so a refusal leaves the project loaded
                // and untouched.
                if (!this.CanCloseProject())
                {
                    return;
                }
                this.CloseProject();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("NewCommand_Executed: " + exception);
                MessageBox.Show("Failed to create new project: " + exception.Message);
            }
        }

        private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Closing goes through the base Window, so the window's normal closing sequence
                // runs. Any exception it throws is reported here instead of escaping the command.
                base.Close();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("CloseCommand_Executed: " + exception);
                MessageBox.Show("Failed to exit program: " + exception.Message);
            }
        }

        private void CreateVideoClicked(object sender, RoutedEventArgs e)
        {
            // A null file name makes CreateVideo ask the user for an output path.
            this.CreateVideo(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateVideo(string existingFile)
        {
            // Media and playback are paused only after the CanCreateVideo guard passes. A blocked
            // request leaves playback running.
            if (!this.CanCreateVideo)
            {
                return;
            }
            this.PauseMedia();
            this.PausePlayback();
            bool canCreate = true;
            // The validator can clear canCreate through the ref parameter. It starts true, so the
            // call must actively refuse.
            LicenseService.Validator.Instance().CheckVideoCreation(ref canCreate);
            if (!canCreate)
            {
                LanvaVanMessageBox.MessageBoxResult result = LanvaVanMessageBox.Show(global::UltraGauge.Properties.Resources.Licensing_TrialCannotCreateVideo, Strings.GetString(125254), LanvaVanMessageBox.MessageBoxButton.YesNo);
                if (result == LanvaVanMessageBox.MessageBoxResult.Yes)
                {
                    // A Yes answer only opens an external target read from settings. No video is
                    // built on this path either way.
                    Process.Start(Configuration.LayoutSettings.Instance().Caption());
                }
                return;
            }
            // The selected profile's OutputFileType supplies both the default extension and the
            // suggested file name, for example a project named Trip with type avi gives Trip.avi.
            VideoProfile selectedItem = (VideoProfile)this.ProfileComboBox.SelectedItem;
            bool showSuccessMessage = false;
            if (existingFile == null)
            {
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog
                {
                    Title = Strings.GetString(125296),
                    Filter = Strings.GetString(125324),
                    DefaultExt = selectedItem.OutputFileType,
                    FileName = this.project.Name + "." + selectedItem.OutputFileType
                };
                // FilterIndex in a WinForms save dialog is 1-based, so wmv, avi, mpg and flv pick
                // the first to fourth filter entries. Any other type leaves the dialog's default
                // filter.
                switch (selectedItem.OutputFileType)
                {
                    case "wmv":
                        dialog.FilterIndex = 1;
                        break;
                    case "avi":
                        dialog.FilterIndex = 2;
                        break;
                    case "mpg":
                        dialog.FilterIndex = 3;
                        break;
                    case "flv":
                        dialog.FilterIndex = 4;
                        break;
                }
                // Cancelling the save dialog returns before any render graph is built or any
                // progress dialog is created.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                existingFile = dialog.FileName;
                // The success message appears only when the path came from the dialog. A caller
                // that passes existingFile gets no confirmation box.
                showSuccessMessage = true;
            }
            try
            {
                // The progress dialog is created before the graph is built and started. That way
                // the catch block below always has a dialog to close.
                this.progressDialog = new ProgressDialog();
                // The render graph and its start both use the slider's selection, so only the
                // selected span of the timeline is rendered.
                this.renderVideo.BuildAlmeVoGraph(this.project, selectedItem, existingFile, this.videoSlider.SelectionStart, this.videoSlider.SelectionEnd);
                this.renderVideo.StartFilterGraph(this.videoSlider.SelectionStart, this.videoSlider.SelectionEnd);
                this.progressDialog.Owner = this;
                bool? dialogResult = this.progressDialog.ShowDialog();
                // The result counts as success only when the modal dialog returned true. False or
                // null falls to the else branch, which closes the renderer.
                if (dialogResult.GetValueOrDefault() && dialogResult.HasValue)
                {
                    if (showSuccessMessage)
                    {
                        System.Windows.Forms.MessageBox.Show(Strings.GetString(125556));
                    }
                }
                else
                {
                    this.renderVideo.Close();
                }
            }
            catch (Exception exception)
            {
                this.progressDialog.Close();
                System.Windows.Forms.MessageBox.Show(Strings.GetString(125610) + exception.Message);
                MessageBox.Show(Strings.GetString(125658) + exception.Message + Strings.GetString(125684) + exception.StackTrace);
                Trace.WriteLine(exception.StackTrace);
            }
            finally
            {
                // The finally block runs on success, cancel and error alike. It releases the
                // render interfaces and resets the static source and destination sizes to the
                // preview player's size, so the next preview or render starts from that size.
                this.renderVideo.ReleaseInterfaces();
                RenderVideo.SourceWidth = (int)this.PreviewPlayer.Width;
                RenderVideo.SourceHeight = (int)this.PreviewPlayer.Height;
                RenderVideo.DestWidth = RenderVideo.SourceWidth;
                RenderVideo.DestHeight = RenderVideo.SourceHeight;
            }
            return;
        }

        private void UndoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Undo and Redo carry no logic of their own. They only report failures from the
                // worker methods.
                this.Undo();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Undo_Executed: " + exception);
                System.Windows.Forms.MessageBox.Show(Strings.GetString(125720) + exception.Message);
            }
        }

        private void RedoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.Redo();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Redo_Executed: " + exception);
                System.Windows.Forms.MessageBox.Show(Strings.GetString(125780) + exception.Message);
            }
        }

        /// <summary>
        /// Delete acts on only one list, checked in a fixed order: layers, then gauges, then
        /// splitListBox, then data inputs. The first list with a selection wins and the rest are left
        /// alone.
        /// </summary>
        private void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (this.LayerListBox.SelectedIndex != -1)
                {
                    // The handlers are called with null sender and args, so they must not depend
                    // on those arguments.
                    this.OnRemoveDataProfilesClick(null, null);
                }
                else if (this.gaugeListBox.SelectedIndex != -1)
                {
                    this.DeleteTriggered(null, null);
                }
                else if (this.splitListBox.SelectedIndex != -1)
                {
                    this.OnRemoveSplit(null, null);
                }
                else if (this.DataInputListBox.SelectedIndex != -1)
                {
                    this.OnRemoveDataInputClick(null, null);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(125810) + exception);
                Trace.WriteLine(exception.StackTrace);
            }
        }

        /// <summary>
        /// Moves all selected gauges together, so the selection rectangle's left edge lands on a
        /// target x. The target is 0 or the overscan for Left, canvas width minus rectangle width
        /// (less overscan) for Right, or half the difference for Center.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AlignSelectedHorizontally(HorizontalAlignment2 alignment)
        {
            try
            {
                // With nothing selected there is nothing to move, so no empty action is recorded.
                if (this.gaugeListBox.SelectedItems.Count == 0)
                {
                    return;
                }
                int position = 0;
                if (alignment == HorizontalAlignment2.Left)
                {
                    // The overscan is used only when the project's safe-area option is on.
                    // Otherwise Left aligns to x = 0.
                    if (this.project.UseSafeArea)
                    {
                        position = this.GetHorizontalOverscan();
                    }
                }
                else if (alignment == HorizontalAlignment2.Right)
                {
                    // For example, canvas width 720 and rectangle width 200 give 520. With the
                    // safe area on and an overscan of 36, the result is 484.
                    position = (int)(this.videoCanvas.Width - this.SelectionRectangle.Width);
                    if (this.project.UseSafeArea)
                    {
                        position -= this.GetHorizontalOverscan();
                    }
                }
                else
                {
                    // Center uses the same sizes: 720/2 − 200/2 = 260. The cast truncates any
                    // fractional pixel.
                    position = (int)((this.videoCanvas.Width / 2.0) - (this.SelectionRectangle.Width / 2.0));
                }
                // The offset is relative to where the rectangle sits now. With the rectangle at x
                // = 100 and a target of 484, every selected gauge moves by 384.
                int offset = (int)(position - Canvas.GetLeft(this.SelectionRectangle));
                // A horizontal move only, so the vertical offset is zero.
                ActionFactory.GaugeMoveAction action = new ActionFactory.GaugeMoveAction(this, offset, 0f);
                action.BlockAggregation();
                // Gauges are added to the action by their index in project.Gauges, not by
                // reference.
                foreach (Gauge gauge in this.gaugeListBox.SelectedItems)
                {
                    action.AddGaugeIndex(this.project.Gauges.IndexOf(gauge));
                }
                // The action is applied first and then passed to AddAction, so the move already
                // shows when it is recorded.
                action.Do();
                this.AddAction(action);
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(Strings.GetString(125844) + alignment + Strings.GetString(125890) + exception.Message);
                MessageBox.Show(Strings.GetString(125912) + exception.Message + Strings.GetString(125938) + exception.StackTrace);
                Trace.WriteLine(exception.StackTrace);
            }
        }

        private void AlignLeftExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // AlignSelectedHorizontally catches its own exceptions, so this outer catch only
                // sees failures that escape that handler.
                this.AlignSelectedHorizontally(HorizontalAlignment2.Left);
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(125944) + exception.Message + Strings.GetString(125970) + exception.StackTrace);
            }
        }

        private void AlignCenterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.AlignSelectedHorizontally(HorizontalAlignment2.Center);
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(125976) + exception.Message + Strings.GetString(126002) + exception.StackTrace);
            }
        }

        private void AlignRightExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.AlignSelectedHorizontally(HorizontalAlignment2.Right);
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(126008) + exception.Message + Strings.GetString(126034) + exception.StackTrace);
            }
        }

        /// <summary>
        /// Vertical counterpart of the horizontal alignment. It uses Top, the canvas height and the
        /// vertical overscan, and it moves only on the y axis.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AlignSelectedVertically(VerticalAlignment2 vertical)
        {
            try
            {
                if (this.gaugeListBox.SelectedItems.Count == 0)
                {
                    return;
                }
                int position = 0;
                if (vertical == VerticalAlignment2.Top)
                {
                    if (this.project.UseSafeArea)
                    {
                        position = this.GetVerticalOverscan();
                    }
                }
                else if (vertical == VerticalAlignment2.Bottom)
                {
                    // For example, canvas height 480, rectangle height 120 and a vertical overscan
                    // of 24 with the safe area on give 480 − 120 − 24 = 336.
                    position = (int)(this.videoCanvas.Height - this.SelectionRectangle.Height);
                    if (this.project.UseSafeArea)
                    {
                        position -= this.GetVerticalOverscan();
                    }
                }
                else
                {
                    // Middle with the same sizes gives 240 − 60 = 180.
                    position = (int)((this.videoCanvas.Height / 2.0) - (this.SelectionRectangle.Height / 2.0));
                }
                // The offset is the target minus the rectangle's current top. A rectangle at y =
                // 50 aligned to 336 moves all selected gauges down by 286.
                int offset = (int)(position - Canvas.GetTop(this.SelectionRectangle));
                ActionFactory.GaugeMoveAction action = new ActionFactory.GaugeMoveAction(this, 0f, offset);
                // Aggregation is blocked on this action before gauges are added and before it
                // runs.
                action.BlockAggregation();
                foreach (Gauge gauge in this.gaugeListBox.SelectedItems)
                {
                    action.AddGaugeIndex(this.project.Gauges.IndexOf(gauge));
                }
                action.Do();
                this.AddAction(action);
            }
            catch (Exception exception)
            {
                System.Windows.Forms.MessageBox.Show(Strings.GetString(126040) + vertical + Strings.GetString(126082) + exception.Message);
                MessageBox.Show(Strings.GetString(126104) + exception.Message + Strings.GetString(126130) + exception.StackTrace);
                Trace.WriteLine(exception.StackTrace);
            }
        }

        private void AlignTopExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.AlignSelectedVertically(VerticalAlignment2.Top);
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(126136) + exception.Message + Strings.GetString(126162) + exception.StackTrace);
            }
        }

        private void AlignMiddleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.AlignSelectedVertically(VerticalAlignment2.Middle);
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(126168) + exception.Message + Strings.GetString(126194) + exception.StackTrace);
            }
        }

        private void AlignBottomExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                this.AlignSelectedVertically(VerticalAlignment2.Bottom);
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(126200) + exception.Message + Strings.GetString(126226) + exception.StackTrace);
            }
        }

        private void OptionsExecuted(object sender, RoutedEventArgs e)
        {
            // Playback is paused before the modal options dialog opens, so the media is not
            // running behind it.
            this.PauseMedia();
            this.PausePlayback();
            OptionsDialog dialog = new OptionsDialog();
            dialog.ShowDialog();
            if (!dialog.Cancelled)
            {
                // Projects are re-enumerated only when the dialog was not cancelled, so settings
                // that affect the project list take effect right away.
                ProjectManager.Singleton.EnumerateProjects();
            }
        }

        private void NoOpHandler(object sender, RoutedEventArgs e)
        {
        }

        private void OpenProjectWizard(object sender, RoutedEventArgs e)
        {
            // The second wizard argument is true only when the handler is invoked with a null
            // sender rather than from a UI event.
            this.StartWizard(new DalteNoWizards.CreateDalteNoProjectWizard(this, sender == null));
        }

        private void CreateVideoOnlyWizardExecuted(object sender, RoutedEventArgs e)
        {
            this.StartWizard(new CreateVideoOnlyProjectWizard(this, sender == null));
        }

        private void ImportDataWizardExecuted(object sender, RoutedEventArgs e)
        {
            this.StartWizard(new CreateVideoDataWizards.CreateVideoAndDataWizard(this, sender == null));
        }

        private void ProjectWizardExecuted(object sender, RoutedEventArgs e)
        {
            // This wizard takes only the window, without the null-sender flag the other wizards
            // receive.
            this.StartWizard(new HelpWizard.TripDistanceWizard(this));
        }

        private void ShowHelpContents(object sender, RoutedEventArgs e)
        {
            // Opens the help contents directly and does not touch playback or the project.
            UltraGaugeHelpProvider.ShowTableOfContents();
        }

        /// <summary>
        /// Builds a new project in one pass. It closes the current project, collects the name and
        /// video from a dialog, optionally copies the video (and a sibling data file) into the
        /// project folder, and adds the video as an input. It can then extract CSV or GPS data into
        /// data inputs, and finally saves with an empty action history.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateQuickProject(object sender, RoutedEventArgs e)
        {
            try
            {
                this.PauseMedia();
                this.PausePlayback();
                if (!this.CanCloseProject())
                {
                    return;
                }
                // The current project is closed before the dialog opens. A later cancel therefore
                // leaves no project loaded.
                this.CloseProject();
                QuickProjectCreatorDialog dialog = new QuickProjectCreatorDialog(this, Configuration.LayoutSettings.Instance().ColorChooserSettings().QuickProjectCreatorDontShowAtStartup(), Configuration.LayoutSettings.Instance().ColorChooserSettings().CopyFileToProjectDir());

                dialog.ShowDialog();
                // Both checkbox preferences are stored even when the dialog is cancelled.
                Configuration.LayoutSettings.Instance().ColorChooserSettings().SetDontShowAtStartup(dialog.DontShowOnStartup);
                Configuration.LayoutSettings.Instance().ColorChooserSettings().SetCopyFileToProjectDir(dialog.CopyFileToProject);
                if (dialog.Cancelled)
                {
                    return;
                }
                // The new project is created under the projects root before any file is copied, so
                // project.DirName is valid for the copies below.
                this.CreateProject(dialog.ProjectName, ProjectManager.Singleton.ProjectsRootDir);
                FileInfo info = new FileInfo(dialog.VideoFilename);
                if (dialog.CopyFileToProject)
                {
                    string destFileName = Path.Combine(this.project.DirName, info.Name);
                    // An existing file of the same name in the project folder is deleted first, so
                    // the copy replaces it.
                    if (File.Exists(destFileName))
                    {
                        File.Delete(destFileName);
                    }
                    try
                    {
                        // The copy runs with the shell's progress and error dialogs. A user cancel
                        // arrives as OperationCanceledException, which returns without a message.
                        new Microsoft.VisualBasic.Devices.Computer().FileSystem.CopyFile(info.FullName, destFileName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                    }
                    catch (OperationCanceledException)
                    {
                        // Returning here, or after any copy failure below, leaves the new project
                        // open but skips adding the video input, saving and clearing the history.
                        return;
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine(Strings.GetString(126232) + exception);
                        MessageBox.Show(Strings.GetString(126276) + exception, Strings.GetString(126320));
                        return;
                    }
                    // From here on, info points at the copy inside the project folder, so the
                    // video input refers to that copy and not the original.
                    info = new FileInfo(destFileName);
                    // When the copied file has a particular extension, a sibling file with the
                    // same base name and another extension is looked for next to the original
                    // video.
                    if (info.Extension.Equals(Strings.GetString(126354), StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The base name is everything before the last dot of the original path.
                        // For example, C:\clips\ride.ext becomes C:\clips\ride plus the sibling
                        // suffix.
                        FileInfo auxInfo = new FileInfo(dialog.VideoFilename.Substring(0, dialog.VideoFilename.LastIndexOf('.')) + Strings.GetString(126366));
                        // A missing sibling is silently skipped; only the main video is required.
                        if (auxInfo.Exists)
                        {
                            // The sibling's destination keeps the copied video's base name in the
                            // project folder, so the two files stay paired.
                            string auxDestFileName = info.FullName.Substring(0, info.FullName.LastIndexOf('.')) + Strings.GetString(126378);
                            if (File.Exists(auxDestFileName))
                            {
                                File.Delete(auxDestFileName);
                            }
                            try
                            {
                                new Microsoft.VisualBasic.Devices.Computer().FileSystem.CopyFile(auxInfo.FullName, auxDestFileName, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
                            }
                            catch (OperationCanceledException)
                            {
                                return;
                            }
                            catch (Exception exception)
                            {
                                Trace.WriteLine(Strings.GetString(126390) + exception);
                                MessageBox.Show(Strings.GetString(126434) + exception, Strings.GetString(126478));
                                return;
                            }
                        }
                    }
                }
                // The video input uses the slider selection and the dialog's UniqueID. It is
                // applied with Do but not passed to AddAction, and the history is cleared at the
                // end anyway.
                VideoFileCopier.VideoInputAction action = new VideoFileCopier.VideoInputAction(this, null, null, this.videoSlider.SelectionStart, this.videoSlider.SelectionEnd, info.FullName, dialog.UniqueID);
                action.Do();
                // At most one extraction branch runs. A chase-data video is checked first, then a
                // Contour GPS video.
                if (dialog.IsChaseDataVideo)
                {
                    CSVExtractionDialog csvDialog = new CSVExtractionDialog(info.FullName, dialog.UniqueID, this.project.DirName, dialog.HasAuxData);
                    bool? csvResult = csvDialog.ShowDialog();
                    // Extraction counts only when the dialog returned true. Cancel or null adds no
                    // data input.
                    if (csvResult.GetValueOrDefault() && csvResult.HasValue)
                    {
                        if (dialog.HasAuxData)
                        {
                            // With auxiliary data, the two CSV outputs are merged into one file,
                            // and that merged file is matched to a profile and added.
                            string mergedFilename = ProfileMerge.ProfileMerger.MergeProfiles(csvDialog.CSVFilename, csvDialog.AuxCSVFilename);
                            DataProfile profile = DataProfileManager.Singleton.FindBestProfile(mergedFilename);
                            // A null profile means no profile fits the file, so the file is left
                            // unused and no error is shown.
                            if (profile != null)
                            {
                                this.AddDataInputFile(mergedFilename, profile);
                            }
                        }
                        else
                        {
                            DataProfile csvProfile = DataProfileManager.Singleton.FindBestProfile(csvDialog.CSVFilename);
                            if (csvProfile != null)
                            {
                                this.AddDataInputFile(csvDialog.CSVFilename, csvProfile);
                            }
                        }
                    }
                }
                else if (dialog.IsContourGPSDataVideo)
                {
                    ContourGPSExtractionDialog gpsDialog = new ContourGPSExtractionDialog(info.FullName, this.project.DirName);
                    bool? gpsResult = gpsDialog.ShowDialog();
                    if (gpsResult.GetValueOrDefault() && gpsResult.HasValue)
                    {
                        // The NMEA log is converted into the project folder. An empty or null
                        // result skips profile lookup entirely.
                        string filename = GpsLog.LogConverter.ConvertFile(new FileInfo(gpsDialog.NMEAFilename), this.project.DirName, true);
                        if (!string.IsNullOrEmpty(filename))
                        {
                            DataProfile gpsProfile = DataProfileManager.Singleton.FindBestProfile(filename);
                            if (gpsProfile != null)
                            {
                                this.AddDataInputFile(filename, gpsProfile);
                            }
                        }
                    }
                }
                // Saving comes before clearing the history, so the saved state is the starting
                // point and the setup steps cannot be undone.
                this.SaveProject();
                this.actionStack.Clear();
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(126512) + exception.Message);
                Trace.WriteLine(Strings.GetString(126584) + exception);
            }
        }

        private void ShowAboutDialog(object sender, RoutedEventArgs e)
        {
            // The about dialog is modal and owned by this window.
            AboutDialog dialog = new AboutDialog(this);
            dialog.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetModifierKeys(out bool ctrl, out bool shift)
        {
            // Either the left or the right key counts, so ctrl is true if at least one Ctrl key is
            // held at the moment of the call.
            ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        /// <summary>
        /// Applies a click to the gauge selection. Ctrl forces multiple selection. A null gauge
        /// clears the selection unless multiple or toggle selection is in effect. An already
        /// selected gauge is removed only when toggling, and an unselected gauge is added, first
        /// clearing the others in single-select mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateGaugeSelection(Gauge gauge, bool ctrlPressed, bool multipleSelect, bool toggleSelect)
        {
            try
            {
                if (ctrlPressed)
                {
                    // Ctrl overrides the caller's multipleSelect, so Ctrl-click always adds to the
                    // selection instead of replacing it.
                    multipleSelect = true;
                }
                if (gauge == null)
                {
                    // A click on empty space with A selected and no flags clears the selection.
                    // With Ctrl held, A stays selected.
                    if (!multipleSelect && !toggleSelect)
                    {
                        this.gaugeListBox.SelectedItems.Clear();
                    }
                }
                else if (this.gaugeListBox.SelectedItems.Contains(gauge))
                {
                    // Without toggleSelect, clicking an already selected gauge changes nothing.
                    // This keeps a multi-selection intact, for example when starting a drag.
                    if (toggleSelect)
                    {
                        this.gaugeListBox.SelectedItems.Remove(gauge);
                    }
                }
                else
                {
                    // For example, with A selected and no flags, clicking B leaves only B
                    // selected. With Ctrl held, both A and B are selected.
                    if (!multipleSelect && !toggleSelect)
                    {
                        this.gaugeListBox.SelectedItems.Clear();
                    }
                    this.gaugeListBox.SelectedItems.Add(gauge);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(Strings.GetString(126656) + exception.Message + Strings.GetString(126682) + exception.StackTrace);
            }
        }

        /// <summary>
        /// Tests whether a point lies on the selection rectangle, using its canvas position and
        /// size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HitTestSelection(float x, float y)
        {
            // Only Hidden short-circuits to false. Other Visibility values fall through to the
            // bounds test.
            if (this.SelectionRectangle.Visibility == Visibility.Hidden)
            {
                return false;
            }
            System.Drawing.RectangleF bounds = new System.Drawing.RectangleF((float)Canvas.GetLeft(this.SelectionRectangle), (float)Canvas.GetTop(this.SelectionRectangle), (float)this.SelectionRectangle.Width, (float)this.SelectionRectangle.Height);
            // RectangleF.Contains includes the left and top edges but excludes the right and
            // bottom edges. A rectangle at (100, 50) of size 200×80 contains (100, 50) but not
            // (300, 50).
            return bounds.Contains(x, y);
        }
    }
}
