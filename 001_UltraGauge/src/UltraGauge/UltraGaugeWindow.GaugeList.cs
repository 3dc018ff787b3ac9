namespace UltraGauge
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.Runtime.CompilerServices;
   using System.Windows;
   using System.Windows.Automation.Provider;
   using System.Windows.Controls;
   using System.Windows.Input;
   using System.Windows.Resources;
   using DirectShowLib;
   using GaugeActions2;
   using GaugeSettingsActions;
   using HookUpActions;
   using AlmeVo;
   using UltraGauge.Actions;
   using UltraGauge.Actions.MainWindowActions;
   using UltraGauge.DataLoggers;
   using UltraGauge.Hosting;
   using Forms = System.Windows.Forms;

   /// <summary>
   /// The main application window.
   /// </summary>
   public partial class UltraGaugeWindow : Window, IActionHandler, INotifyPropertyChanged, IGaugeResizeHandler
   {
      // -------------------
      // Private Event Stubs
      // -------------------

      /// <summary>
      /// Handles a double click on the gauge list.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void OnGaugeListMouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         try {
            // The OriginalSource check drops double clicks reported with the window itself as the
            // source.
            if (e.ClickCount == 2 && e.OriginalSource != this) {
               EditGaugeInputs(null, null);
            }
         }
         catch (Exception ex) {
            MessageBox.Show(
               "UltraGauge internal error, please submit a bug report." +
               Environment.NewLine + "Message: " + ex.Message + Environment.NewLine +
               "Stack trace: " + ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "Edit Inputs" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EditGaugeInputs(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            // With no data loggers there is nothing to map inputs to, so the dialog is not shown.
            if (project.DataLoggerList.Count == 0) {
               return;
            }

            Gauge g = (Gauge)gaugeListBox.SelectedItem;
            if (g.Inputs.Count == 0) {
               return;
            }

            // Stop playback before showing the dialog.
            PauseMedia();
            PausePlayback();

            // The current mappings are captured before the dialog opens so the undo action can put
            // them back.
            List<InputMapping> oldMappings = new List<InputMapping>();
            foreach (Input i in g.Inputs) {
               oldMappings.Add(new InputMapping(i.Name, i.DataFileIndex, i.DataColumnName, i.FromFastestLapSamePos));
            }

            // Show the input dialog.
            GaugeInputDialog gid = new GaugeInputDialog(project, g, oldMappings);
            gid.ShowDialog();

            if (gid.Cancelled) {
               return;
            }

            // Create and queue the change input action.
            InputMappingAction act =
               new InputMappingAction(this, gaugeListBox.SelectedIndex, oldMappings, gid.NewMappings);
            // The action is run once here and only then pushed, so the undo stack holds only
            // changes that were applied.
            act.Do();

            AddAction(act);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            System.Windows.Forms.MessageBox.Show("UltraGauge internal error. " + Environment.NewLine + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "New" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AddNewGauge(object sender, RoutedEventArgs e)
      {
         try {
            if (project == null) {
               return;
            }

            // Stop playback before showing the dialog.
            PauseMedia();
            PausePlayback();

            GaugeNameDialog dialog = new GaugeNameDialog(project.Gauges, GaugeNameDialog.DialogMode.NewGauge);
            dialog.ShowDialog();

            if (!dialog.Cancelled) {
               float x = 0;
               float y = 0;

               // The new gauge is placed 100 units left and up of the canvas centre; on a 1280 x
               // 720 canvas that is (540, 260).
               x = (float)(videoCanvas.Width / 2.0 - 100.0);
               y = (float)(videoCanvas.Height / 2.0 - 100.0);

               // Create and queue the new gauge action.
               AddGaugeAction act = new AddGaugeAction(this, dialog.GaugeName, x, y);
               act.Do();

               AddAction(act);
            }
            // This runs even after a cancel; the designer then opens for whichever single gauge is
            // selected, or returns at once if none is.
            EditGaugeDesign(null, null);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Trace.WriteLine("UltraGauge internal error. " + ex);
            System.Windows.Forms.MessageBox.Show("UltraGauge internal error. " + Environment.NewLine + ex.Message);
         }
      }

      /// <summary>
      /// Handles the "Ren" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void RenameSelectedGauge(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            // Stop playback before showing the dialog.
            PauseMedia();
            PausePlayback();

            // Backup everything.
            Gauge g = (Gauge)gaugeListBox.SelectedItem;
            int listBoxIndex = gaugeListBox.SelectedIndex;

            GaugeNameDialog dialog = new GaugeNameDialog(project.Gauges,
               GaugeNameDialog.DialogMode.RenameGauge, g.Name);
            dialog.ShowDialog();

            // A rename to the same name is skipped, so no empty undo step is recorded.
            if (!dialog.Cancelled && !dialog.GaugeName.Equals(g.Name)) {
               // Create and queue the rename gauge action.
               RenameGaugeAction act = new RenameGaugeAction(this, listBoxIndex, g.Name, dialog.GaugeName);
               act.Do();

               AddAction(act);
            }
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Trace.WriteLine("UltraGauge internal error. " + ex);
            System.Windows.Forms.MessageBox.Show("UltraGauge internal error. " + Environment.NewLine + ex.Message);
         }
      }

      /// <summary>
      /// Handles the "Edit" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EditGaugeDesign(object sender, RoutedEventArgs e)
      {
         // Declared before the try so the trailing refresh can still reselect the gauge after an
         // exception; it stays -1 if the early checks fail or throw.
         int gaugeListBoxIndex = -1; // Declare for catch.

         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            // Stop playback before showing the designer.
            PauseMedia();
            PausePlayback();

            // Backup everything.
            Gauge g = (Gauge)gaugeListBox.SelectedItem;
            gaugeListBoxIndex = gaugeListBox.SelectedIndex;

            // Define a temporary uniquely named gauge we can use for the editing process.
            string tempBackupGaugeName = GaugeManager.Singleton.BackupProjectGauge(g.Name);
            // Snapshot the settings before the designer runs, because the designer may change the
            // entry in the project's settings list while it is open.
            GaugeSettings backupGaugeSettings = new GaugeSettings(project.GaugeSettingsList[gaugeListBoxIndex]);

            // Cancel returns an empty settings list.
            GaugeSettings newGaugeSettings = null;

            // Make a separate copy of the project's gauge to be used as an editing template.
            using (Gauge gaugeCopy = (Gauge)g.Clone()) {
               gaugeCopy.Selected = false;
               // Position is zeroed only on the clone, so the designer draws at its own origin
               // while the project gauge keeps its place on the video.
               gaugeCopy.X = 0; // To keep designer at 0, 0
               gaugeCopy.Y = 0;

               // Start the designer.
               using (GaugeDesigner designer = new GaugeDesigner()) {
                  designer.Initialize(gaugeCopy, new GaugeDesigner.GaugeChangedDelegate(GaugePreVisual_GaugeChanged), false, project, gaugeListBoxIndex);
                  designer.ShowDialog();
                  // A null value here means the user cancelled; any non-null value is treated as a
                  // save.
                  newGaugeSettings = designer.LastSaveGaugeSettings;
               }
            }

            RefreshOverlayBitmap();

            // See if user cancelled.
            if (newGaugeSettings != null) {
               // Apply change directly to the gauge settings.
               project.GaugeSettingsList[gaugeListBoxIndex] = new GaugeSettings(newGaugeSettings);

               // Create and queue the settings change action.
               GaugeSettingsChangeAction act = new GaugeSettingsChangeAction(this, g.Name, gaugeListBoxIndex, backupGaugeSettings, tempBackupGaugeName, newGaugeSettings);
               AddAction(act);
            } else {
               // Restore backup.
               project.GaugeSettingsList[gaugeListBoxIndex] = backupGaugeSettings;
               // Project gauges are released before the restore so the backup can replace the
               // gauge the project holds.
               ReleaseProjectGauges();
               GaugeManager.Singleton.RestoreProjectGaugeFromBackup(project, g.Name, tempBackupGaugeName);

               // Reselect gauge.
               if (gaugeListBoxIndex < project.Gauges.Count) {
                  gaugeListBox.SelectedIndex = gaugeListBoxIndex;
                  gaugeListBox.ScrollIntoView(gaugeListBox.SelectedItem);
               }
            }
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Trace.WriteLine("UltraGauge internal error. " + ex);
            System.Windows.Forms.MessageBox.Show("UltraGauge internal error. " + Environment.NewLine + ex.Message);
         }

         // Restore user interface to its original state after the changes.
         project.SetupGauges(true);
         RenderOverlay();
         gaugeListBox.SelectedIndex = gaugeListBoxIndex;
      }

      /// <summary>
      /// Returns the focus to the main display.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void FocusGaugeCanvas()
      {
         // So the keyboard arrow movements work as expected.
         videoCanvas.Focus();
      }

      /// <summary>
      /// Handles user request to edit the video profiles.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void EditVideoProfiles(object sender, RoutedEventArgs e)
      {
         try {
            // Stop playback before showing the dialog.
            PauseMedia();
            PausePlayback();

            VideoProfile currentProfile = ProfileComboBox.SelectedItem as VideoProfile;

            // Get a list of compression filter names.
            List<string> nameList = new List<string>();
            // All three categories append to one list, so names found in more than one category
            // may appear more than once; only the AlmeVo names below are checked for
            // duplicates.
            renderVideo.GetFilterList(FilterCategory.VideoCompressorCategory, nameList);
            renderVideo.GetFilterList(FilterCategory.AudioCompressorCategory, nameList);
            renderVideo.GetFilterList(FilterCategory.LegacyAmFilterCategory, nameList);

            // Add in AlmeVo names.
            foreach (string s in FilterHolder.PathsProvider.GetInstance().AlmeVoFilterNameList) {
               if (!nameList.Contains(s)) {
                  nameList.Add(s);
               }
            }

            // Sort the list.
            nameList.Sort();

            // Show the dialog.
            VideoProfileDialog dialog = new VideoProfileDialog(nameList);
            dialog.ShowDialog();

            // Profiles the dialog replaced are destroyed only after it closes.
            FilterHolder.PathsProvider.GetInstance().DestroyOldProfiles();

            // Make sure the selected is synced to any change made.
            // The index may have changed since we added or removed entries.
            foreach (VideoProfile vp in ProfileComboBox.Items) {
               if (currentProfile != null && vp.ProfileName == currentProfile.ProfileName) {
                  ProfileComboBox.SelectedIndex = ProfileComboBox.Items.IndexOf(vp);
               }
            }
         }
         catch (Exception ex) {
            System.Windows.Forms.MessageBox.Show("Internal ultragauge error, please submit a bug report. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the data profiles clicked event.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ShowDataProfiles(object sender, RoutedEventArgs e)
      {
         try {
            PauseMedia();
            PausePlayback();

            DataProfileDialog dpd = new DataProfileDialog(null, null);
            dpd.ShowDialog();
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("Internal ultragauge error, please submit a bug report. Sorry." + ex.Message);
            Trace.WriteLine(ex.ToString());
         }
      }

      /// <summary>
      /// Handles the data types dialog clicked event.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ShowDataTypes(object sender, RoutedEventArgs e)
      {
         try {
            PauseMedia();
            PausePlayback();

            DataTypesDialog dataTypesDialog = new DataTypesDialog();
            dataTypesDialog.ShowDialog();

            // Settings are saved and data profiles enumerated again only when the dialog reports a
            // change, because profiles depend on the data types.
            if (dataTypesDialog.SomethingChanged) {
               SaveUserSettings();
               DataProfileManager.Singleton.EnumerateProfiles();

               if (project != null) {
                  project.DataTypesChanged();
               }
            }
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("Internal ultragauge error, please submit a bug report. Sorry." + ex.Message);
            Trace.WriteLine(ex.ToString());
         }
      }

      /// <summary>
      /// Handles the project video profile interface changing.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void VideoProfileComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Marked handled so the selection change does not bubble to parent selectors such as the
         // tab control.
         e.Handled = true;

         try {
            if (ProfileComboBox.SelectedIndex >= 0) {
               VideoProfile vp = (VideoProfile)ProfileComboBox.SelectedItem;
               this.ProjectVideoProfileName = vp.ProfileName;
            }
         }
         catch (Exception ex) {
            MessageBox.Show(
               "UltraGauge internal error, please submit a bug report." +
               Environment.NewLine + "Message: " + ex.Message + Environment.NewLine +
               "Stack trace: " + ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "Clone" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CloneSelectedGauge(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            Gauge g = (Gauge)gaugeListBox.SelectedItem;
            GaugeNameDialog dialog = new GaugeNameDialog(project.Gauges, GaugeNameDialog.DialogMode.CloneGauge, g.Name);
            dialog.ShowDialog();

            if (!dialog.Cancelled) {
               // Create and queue the clone gauge action.
               CloneGaugeAction act = new CloneGaugeAction(this, g.Name, g.X, g.Y, g.Inputs, dialog.GaugeName);
               act.Do();

               AddAction(act);
            }
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "Copy" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CopyGaugeFromProject(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            // Stop playback before showing the dialog.
            PauseMedia();
            PausePlayback();

            // This name dialog gets no gauge list, since the copy goes to the user gauge directory
            // rather than into the project.
            GaugeNameDialog dialog = new GaugeNameDialog(GaugeNameDialog.DialogMode.NewGauge);
            dialog.ShowDialog();
            if (dialog.Cancelled) {
               return;
            }

            // Copy to the user gauge directory.
            GaugeManager.Singleton.CopyGaugeFromProject(((Gauge)gaugeListBox.SelectedItem).Name, dialog.GaugeName);

            SaveUserSettings();
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "Up" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void MoveGaugeUp(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            // The first gauge cannot move up; the offset is relative, so -1 moves the gauge one
            // place toward index 0.
            if (gaugeListBox.SelectedIndex == 0) {
               return;
            }

            // Create and queue the move gauge action.
            MoveGaugeAction act = new MoveGaugeAction(this, gaugeListBox.SelectedIndex, -1);
            act.Do();

            AddAction(act);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "To Top" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void MoveGaugeToTop(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            if (gaugeListBox.SelectedIndex == 0) {
               return;
            }

            // Create and queue the move gauge action.
            MoveGaugeAction act = new MoveGaugeAction(this, gaugeListBox.SelectedIndex, -gaugeListBox.SelectedIndex);
            act.Do();

            AddAction(act);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "Down" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void MoveGaugeDown(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            // The last gauge cannot move down.
            if (gaugeListBox.SelectedIndex == gaugeListBox.Items.Count - 1) {
               return;
            }

            // Create and queue the move gauge action.
            MoveGaugeAction act = new MoveGaugeAction(this, gaugeListBox.SelectedIndex, 1);
            act.Do();

            AddAction(act);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "To Bottom" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void MoveGaugeToBottom(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasASingleProjectGaugeSelected) {
               return;
            }

            if (gaugeListBox.SelectedIndex == gaugeListBox.Items.Count - 1) {
               return;
            }

            // Create and queue the move gauge action.
            MoveGaugeAction act = new MoveGaugeAction(this, gaugeListBox.SelectedIndex, gaugeListBox.Items.Count - 1 - gaugeListBox.SelectedIndex);
            act.Do();

            AddAction(act);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      /// <summary>
      /// Handles the "Del" button click.
      /// </summary>
      /// <param name="sender">System generated value we don't use.</param>
      /// <param name="e">System generated value we don't use.</param>
      /// <exclude/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void DeleteTriggered(object sender, RoutedEventArgs e)
      {
         try {
            if (!HasAProjectGaugeSelected) {
               return;
            }

            // Create and queue the remove gauges action.
            RemoveGaugesAction act = new RemoveGaugesAction(this);
            // Indices are added in list order rather than in the order the items were selected, so
            // the action gets them in ascending order.
            foreach (Gauge g in gaugeListBox.Items) {
               if (gaugeListBox.SelectedItems.Contains(g)) {
                  act.AddIndex(gaugeListBox.Items.IndexOf(g));
               }
            }
            act.Do();

            AddAction(act);
         }
         #pragma warning disable 168
         catch (Exception ex) {
         #pragma warning restore 168
            Forms.MessageBox.Show("UltraGauge internal error. " + ex.Message);
            Trace.WriteLine(ex.StackTrace);
         }
      }

      // ----------------
      // Helper Functions
      // ----------------

      /// <summary>
      /// Selects the project's video profile in the profile list.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void SelectCurrentVideoProfile()
      {
         // Figure out what the video profile should be.
         // The profile may have been deleted while we weren't looking, so we need to re-verify it exists.
         if (project != null && project.VideoProfileName.Length > 0) {
            // See if we can find the name.
            // We have to check all since we are case insensitive.
            foreach (VideoProfile vp in ProfileComboBox.Items) {
               // The match ignores case, so every entry is checked rather than using a direct
               // lookup.
               if (project.VideoProfileName.Equals(vp.ProfileName, StringComparison.CurrentCultureIgnoreCase)) {
                  ProfileComboBox.SelectedItem = vp;
                  return;
               }
            }

            // Control falls through to the last used profile; if that name is missing too, the
            // selection is left unchanged.
            System.Windows.MessageBox.Show("Project's stored video profile " + project.VideoProfileName + " cannot be found and will be replaced by " + Properties.Settings.Default.LastVideoProfileName);
         }

         // Fall thru code.
         foreach (VideoProfile vp in ProfileComboBox.Items) {
            if (vp.ProfileName == Properties.Settings.Default.LastVideoProfileName) {
               ProfileComboBox.SelectedIndex = ProfileComboBox.Items.IndexOf(vp);
               return;
            }
         }
      }

      /// <summary>
      /// Updates data file tag highlighting.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void UpdateDataFileTags()
      {
         if (project != null) {
            foreach (DataProfile dp in project.DataLoggerList) {
               // Loggers whose unique ID matches the video are drawn in blue and all others in
               // black.
               dp.DataFileTagBrush = DataProfile.UniqueIDsEqual(project.VideoUniqueID, dp.UniqueID) ? System.Windows.Media.Brushes.Blue : System.Windows.Media.Brushes.Black;
            }
         }
      }

      /// <summary>
      /// Updates enable/disable for user interface.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void RefreshProjectUi()
      {
         gaugeGrid.IsEnabled = project != null;

         EnableDisableUIElement("New");
         EnableDisableUIElement("Ren");
         EnableDisableUIElement("Edit");
         EnableDisableUIElement("Edit_Inputs");
         EnableDisableUIElement("Del");
         EnableDisableUIElement("Copy");
         EnableDisableUIElement("Clone");
         EnableDisableUIElement("To_Top");
         EnableDisableUIElement("To_Bottom");
         EnableDisableUIElement("Up");
         EnableDisableUIElement("Down");
         EnableDisableUIElement("Undo");

         UpdateDataFileTags();

         try {
            // The flag is held for the duration of the text update and cleared in finally even if
            // the update throws; code that checks it can tell these changes apart from user edits.
            isRefreshingProjectUi = true;

            if (project == null) {
               gaugeFilterTextBox.Text = string.Empty; // No project is loaded.
               notesTextBox.Text = string.Empty;
               SafeAreaRectangle.Visibility = Visibility.Hidden;
            } else {
               // The filter box shows the overscan percentage while a project is open.
               gaugeFilterTextBox.Text = project.OverscanPercentage.ToString();
               notesTextBox.Text = project.Notes;

               // Disable the display when we are not using it.
               SafeAreaRectangle.Visibility = project.UseSafeArea && project.ShowSafeArea ? Visibility.Visible : Visibility.Hidden;
            }
         }
         finally {
            isRefreshingProjectUi = false;
         }
      }

      /// <summary>
      /// Cleans up resources for the current project.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CloseProject()
      {
         // Destroy the current project if we have one.
         if (project != null) {
            // Cleanup the project and all of its resources.
            project.Dispose();
            // The field is cleared straight after disposal so no later call reaches the disposed
            // project.
            project = null;
            EnableDisableUIElement("Close");

            ResetMedia();

            // Get rid of the overlay image being displayed.
            OverlayImage.Source = null;

            // Clear the action stack.
            actionStack.Clear();
         }

         // Remove the project's I/O sandbox.
         ProjectManager.Singleton.DeleteProjectSandboxDir();
      }

      /// <summary>
      /// Opens the specified project.
      /// </summary>
      /// <param name="projectDirFullPath">Project directory name.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void OpenProject(string projectDirFullPath)
      {
         try {
            // Show UI since this can take a while, and is time critical on shutdown.
            Mouse.OverrideCursor = Cursors.Wait;

            // Make sure everything is closed.
            CloseProject();

            // Load the new project.
            Project loadedProject = null;
            try {
               loadedProject = new Project(projectDirFullPath);
               loadedProject.Load(false);

               // Build a security sandbox for the project.
               if (!ProjectManager.Singleton.InitializeProjectSandboxDir(loadedProject.DirName)) {
                  // If the sandbox cannot be built the method returns without disposing the loaded
                  // project and without making it live.
                  return;
               }

               // Project loaded sucessfully, so it becomes live.
               project = loadedProject;

               EnableDisableUIElement("Close");

               // Switch to gauge tab.
               mainTabControl.SelectedItem = gaugeTabItem;
            }
            #pragma warning disable 168
            catch (Exception e) {
            #pragma warning restore 168
               // The cursor is reset before the message box so the error is not shown under a wait
               // cursor; finally resets it again.
               Mouse.OverrideCursor = null;

               Trace.WriteLine("Error opening project: " + projectDirFullPath + Environment.NewLine + e);
               MessageBox.Show("Could not open project, error occurred during loading. " + projectDirFullPath + Environment.NewLine + e.Message);

               // A partly loaded project is disposed here because it never became the live one.
               if (loadedProject != null) {
                  loadedProject.Dispose();
                  loadedProject = null;
               }
               return;
            }

            // Profile selection and the safe area come before the UI refresh, which reads project
            // state to set visibility.
            SelectCurrentVideoProfile();
            UpdateSafeArea();

            // Update the user interface part of the UI.
            RefreshProjectUi();

            // The stack is cleared before the save point is checked, so a project that loaded
            // needing a save cannot be undone back to a clean state.
            actionStack.Clear();

            if (project.NeedToSave) {
               actionStack.CanNotUndoToSavePoint();
            }

            UpdateWindowTitle();

            // Gauges and titles are set up before the media loads and the overlay renders, since
            // rendering uses them.
            project.SetupGauges(true);
            project.SetupTitles();

            ResetMedia();

            if (!string.IsNullOrEmpty(project.VideoInputFile)) {
               // Adds project data to UI.
               LoadMediaSource(project.VideoInputFile);
            }

            RefreshGaugeView();
            RenderOverlay();
            HookChartEvents();
            ReloadAnalysisTabs();
         }
         finally {
            // Show UI since this can take a while, and is time critical on shutdown.
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// Refreshes the data view given a new position.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void RefreshGaugeView()
      {
         double currentTimeSeconds = 0;

         RemoveMarkers(loggerMarkers);
         RemoveMarkers(courseMarkers);

         if (project == null || project.DataLoggerList.Count == 0) {
            // We have no positional data to work with, so disable everything.
            dataGrid.IsEnabled = false;
            dataTimeSlider.IsEnabled = false;
            ClearChartHosts();
         } else {
            CreateLoggerMarkers();
            CreateLegendMarkers();

            // Time is taken only from the selected logger; with none selected it stays 0 and the
            // image is synced directly.
            if (loggerComboBox.SelectedIndex >= 0) {
               DataProfile dp = (DataProfile)loggerComboBox.SelectedItem;
               // The second course marker is hidden for closed courses.
               courseMarkers[1].Visibility = dp.ClosedCourse ? Visibility.Hidden : Visibility.Visible;
               currentTimeSeconds = dp.CurrentTime;
            }

            // Enable ability to change things.
            dataGrid.IsEnabled = true;
            dataTimeSlider.IsEnabled = true;
            RootGrid.IsEnabled = true;
            SecondGrid.IsEnabled = true;

            // Select the first file by default.
            if (!isLoadingLoggerUi && loggerComboBox.SelectedIndex == -1) {
               loggerComboBox.SelectedIndex = 0;
            }

            // Make sure current file has resampled positional data.
            if (loggerComboBox.SelectedIndex != -1) {
               // Scrubbing is disabled once the selected logger is synced.
               SetScrubEnabled(!project.DataLoggerList[loggerComboBox.SelectedIndex].Synced);
            }
         }

         RefreshMap();

         // Syncs image to slider time.
         if (currentTimeSeconds == 0) {
            OnTimerSliderChanged(null, null);
         } else {
            // Set to zero first to force event to fire.
            timeSlider.Value = 0.0;
            timeSlider.Value = currentTimeSeconds;
         }

         EnableDisableUIElement("Crop");
         EnableDisableUIElement("Select_All");
         EnableDisableUIElement("Set_Mark_In");
         EnableDisableUIElement("Set_Mark_Out");
         EnableDisableUIElement("Goto_Mark_In");
         EnableDisableUIElement("Goto_Mark_Out");
         EnableDisableUIElement("Go_To");
         EnableDisableUIElement("Next_Scene");
         EnableDisableUIElement("Prev_Scene");
      }
   }
}
