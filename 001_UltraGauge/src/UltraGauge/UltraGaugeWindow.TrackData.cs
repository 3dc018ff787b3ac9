using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel;
using PointF = System.Drawing.PointF;

namespace UltraGauge
{
    public partial class UltraGaugeWindow : Window, Actions.MainWindowActions.IActionHandler, INotifyPropertyChanged, Hosting.IGaugeResizeHandler
    {
        void UpdateProgressTimeSpanFromTime()
        {
            if (project == null)
                return;

            // The slider value is negated to act as an offset. A synced profile replaces it with
            // its SyncOffset, so a synced logger's span is fixed no matter where the slider is.
            double progressTime = -timeSlider.Value;

            // Modify the total range of the progress control so that it doesn't allow the progress
            // time to go negative (or beyond the end time), shifting the time across as if it's an
            // offset of the 'real' time range.
            // If data is synced, then update the displayed progress by adding the offset.
            if (loggerComboBox.SelectedIndex != -1)
            {
                DataProfile dataProfile = project.DataLoggerList[loggerComboBox.SelectedIndex];
                if (dataProfile.Synced)
                    progressTime = dataProfile.SyncOffset;
            }
            // Clamp the highlighted span to the slider range. For example, with Minimum -10,
            // progressTime 5 and a 60000 ms video, the span is max(-10, -5) = -5 to min(Maximum,
            // 60 - 5) = 55. The video slider counts milliseconds, so it is divided by 1000 to
            // match the time slider's seconds.
            timeSlider.SelectionStart = Math.Max(timeSlider.Minimum, -progressTime);
            timeSlider.SelectionEnd = Math.Min(timeSlider.Maximum, videoSlider.Maximum / 1000.0 - progressTime);
        }

        // The Synced box switches the selected logger's AutoSync: a plain logger syncs at the offset
        // its time slider gives it above while unsynced, so its span stays where it is.
        void OnSyncedClick(object sender, RoutedEventArgs e)
        {
            if (loggerComboBox.SelectedIndex == -1 || project == null)
                return;

            DataProfile DP = project.DataLoggerList[loggerComboBox.SelectedIndex];
            DP.AutoSync = previewSnapCheckBox.IsChecked == true;
            SetScrubEnabled(!DP.Synced);
            UpdateProgressTimeSpanFromTime();
            ProjectNeedToSave = true;
        }

        // when we change selection
        void OnSlI_DriverList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            try
            {
                // isLoadingLoggerUi stays true while the UI is loaded from the profile, so the
                // OnClosedCourseCheckedChanged call below only refreshes the controls and records
                // no undo action. The finally block clears it on every path, including the early
                // return and exceptions.
                isLoadingLoggerUi = true;

                // With no logger selected, unbind the slider and reset it to its full range before
                // leaving.
                if (loggerComboBox.SelectedIndex == -1)
                {
                    timeSlider.DataContext = null;
                    timeSlider.SelectionStart = timeSlider.Minimum;
                    timeSlider.SelectionEnd = timeSlider.Maximum;
                    timeSlider.Value = timeSlider.Minimum;
                    RefreshGaugeView();

                    return;
                }
                
                DataProfile DP = project.DataLoggerList[loggerComboBox.SelectedIndex];

                // bind dataprofile values to UI
                timeSlider.DataContext = DP;

                // enable/disable UI
                SetScrubEnabled(!DP.Synced);

                // set video lap combo stuff
                UpdateLapCombo(DP);
                lapComboBox2.SelectedIndex = DP.LapToDraw;

                // set video frame UI
                double currentDataTime = DP.CurrentTime;

                // also need to update the video offset slider
                timeSlider.Minimum = DP.StartTime;
                timeSlider.Maximum = DP.EndTime;
                UpdateProgressTimeSpanFromTime();

                // list of splits
                splitListBox.DataContext = DP;

                timeSlider.Value = currentDataTime;

                closedCourseCheckBox.IsChecked = DP.ClosedCourse;
                // Called with null arguments only to refresh the course buttons and end marker.
                // Because isLoadingLoggerUi is true, the profile is not changed.
                OnClosedCourseCheckedChanged(null, null);

                // driver icons
                foreach (Ellipse ellipse in courseMarkers)
                    ellipse.Visibility = DP.HasGpsXYData ? Visibility.Visible : Visibility.Collapsed;
                // loggerMarkers is indexed in parallel with DataLoggerList. A logger's marker
                // shows only when both the selected logger and that logger have GPS X/Y data.
                for (int index = 0; index < loggerMarkers.Length; ++index)
                {
                    Ellipse el = loggerMarkers[index];
                    el.Visibility = (DP.HasGpsXYData && project.DataLoggerList[index].HasGpsXYData) ? Visibility.Visible : Visibility.Collapsed;
                }

                RefreshGaugeView();
                RefreshMap();
                RepositionAllDrivers();

            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnLstGraphs_SelectionChanged " + ex);
                MessageBox.Show("The UI was reset due to an error:\r\n" + ex.Message);
            }
            finally
            {
                isLoadingLoggerUi = false;
            }
        }

        void ResetZoomScroll()
        {
            // Before the first layout the viewer has no size, and a zero size would give a
            // negative zoom.
            if (double.IsNaN(mapScrollViewer.ActualWidth) || mapScrollViewer.ActualWidth == 0)
                return;

            mapScrollViewer.UpdateLayout();
            // dataTimeSlider holds the map zoom factor. The map is fitted to the viewport less a
            // 50 px margin, against a 1024 px base. For example, a 562x400 viewport gives min(0.5,
            // 0.342) = 0.342.
            double scaleX = (mapScrollViewer.ViewportWidth - 50) / 1024.0;
            double scaleY = (mapScrollViewer.ViewportHeight - 50) / 1024.0;

            dataTimeSlider.Value = Math.Min(scaleX, scaleY);
        }

        void UpdateLapCombo(DataProfile dataProfile)
        {
            lapItems.Clear();
            // Index 0 is always "Merged", and lap n sits at index n, so LapToDraw indexes this
            // list directly. A LapToDraw past the end falls back to the last lap.
            lapItems.Add("Merged");
            for (int index = 0; index < dataProfile.LapCount; ++index)
                lapItems.Add("Lap " + (index + 1));

            if (dataProfile.LapToDraw < lapComboBox2.Items.Count)
                lapComboBox2.SelectedIndex = dataProfile.LapToDraw;
            else
                lapComboBox2.SelectedIndex = lapComboBox2.Items.Count - 1;
        }

        void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // Handling a scroll event and adjusting the panning mechanism views
                // a problem becaues resizing the canvaswill trigger at least one
                // scroll event actually causes the pan parameters to be changed.
                // If there had been extra scrolling then we stayed roughly
                // centered on the map, we track that as a pan change that we same
                // and re-negotiate the scroll view to a new pan amount later.
                
                // The new pan amounts are bearing to zoom.  We do this now.
                // We recalculate the pan state and on the next, hopefully
                // the same, scroll event we will center on the map.

                double winWidth = mapScrollViewer.ActualWidth;
                double winHeight = mapScrollViewer.ActualHeight;
                // The canvas scroll offset that puts the map in the centre of the viewport.
                double centerOffsetHorizontal = (MarkerCanvas.Width - winWidth) / 2.0;
                double centerOffsetVertical = (MarkerCanvas.Height - winHeight) / 2.0;

                // 1 pixel end case to meaning no scrolling == centered
                if (MarkerCanvas.Width > winWidth && Math.Abs(e.HorizontalOffset - centerOffsetHorizontal) > 1.0)
                    // detect a scroll move
                    if (Math.Abs(e.HorizontalOffset - savedHorizontalOffset) > 0.1)
                        // this scroll state is different from the last recorded
                        // pan state.  Save the latest state.  This is not
                        // necessarily a standard state, we are not implementing
                        // and inertial scrolling feature.
                        savedHorizontalOffset = (e.HorizontalOffset - centerOffsetHorizontal) /  dataTimeSlider.Value;

                // same as before except vertial instead of horizontal
                if (MarkerCanvas.Height > winHeight && Math.Abs(e.VerticalOffset - centerOffsetVertical) > 1.0)
                    if (Math.Abs(e.VerticalOffset - (savedVerticalOffset + centerOffsetVertical)) > 1.0)
                        savedVerticalOffset = (e.VerticalOffset - centerOffsetVertical) / dataTimeSlider.Value;
                // we don't do anything with the change in pan state - we wait
                // for the zoom to change it, calling the start of this another track
                // scroll event which should be the same and we will scroll/center
                // properly
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during diagnostics, please send your diasynclog and diaexception log to support@vendor.example." + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                RepositionAllDrivers();

                // just need to do this initially as the bitmap scaling stuff is done later than the xaml for layout reasons,
                // but we don't want to call this for every scale change
                if (isMapZoomFitted == false)
                {
                    ResetZoomScroll();
                    isMapZoomFitted = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during diagnostics, please send your diasynclog and diaexception log to support@vendor.example." + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        // set user dragging
        void OnM_videoSeekBar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isDraggingTimeSlider = true;
        }

        // unset user dragging
        void OnM_videoSeekBar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            isDraggingTimeSlider = false;
        }

        void OnTimerSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            try
            {
                // We'll handle this myself and decide whether we want to ingore it
                // since WPF it doesn't really care.
                if (args != null)
                    args.Handled = true;

                // with nothing selected nothing to do
                if (loggerComboBox.SelectedIndex == -1 || project == null)
                    return;

                DataProfile DP = project.DataLoggerList[loggerComboBox.SelectedIndex];

                // allow shift to move faster than control which moves faster than normal motion
                // alt seeks 60 seconds
                if (isDraggingTimeSlider)
                {
                    // are we moving back or forward?
                    int direction = (timeSlider.Value >= DP.CurrentTime) ? 1 : -1;

                    // check modifers
                    bool isShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                    bool isControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                    bool isAlt = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

                    // determine our seek amount
                    int timerSeek = 0;
                    // Alt takes priority over Ctrl, and Ctrl over Shift: 60, 4 or 1 seconds per
                    // step. Without a modifier the slider value is used as dragged.
                    if (isAlt)
                        timerSeek = 60;
                    else if (isControl)
                        timerSeek = 4;
                    else if (isShift)
                        timerSeek = 1;

                    // set the timer to seek 
                    if (timerSeek > 0)
                        timeSlider.Value = Math.Min(timeSlider.Maximum, Math.Max(timeSlider.Minimum, DP.CurrentTime + timerSeek * direction));
                }


                // The profile time must be stored before repositioning, because driver markers are
                // placed from each profile's current position.
                DP.CurrentTime = timeSlider.Value;
                RepositionAllDrivers();

                // update the progress time offset (as the position in the video may have changed)
                UpdateProgressTimeSpanFromTime();

                // Move the scoreboards
                RenderOverlay();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnVideoFrameChanged " + ex);
                MessageBox.Show("The UI was reset due to an error:\r\n" + ex.Message);
            }
        }

        void OnSlI_SeekBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // This slider is the map zoom, so a change rebuilds the canvas size and centring.
                LoadMapImage();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during diagnostics, please send your diasynclog and diaexception log to support@vendor.example." + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        void RepositionAllDrivers()
        {
            if (ShowSyncMap == false)
                return;
            
            // reposition the drivers
            for (int driver = 0; driver < loggerComboBox.Items.Count; driver++)
                RepositionDriver(driver);

            // Only the selected logger's start, finish and threshold markers are drawn.
            RepositionStartFinish(loggerComboBox.SelectedIndex);
        }

        void UpdateGlobalPageData()
        {
            RepositionStartFinish(loggerComboBox.SelectedIndex);
        }

        void OnDataSettings(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (loggerComboBox.SelectedIndex < 0)
                return;

            DataProfile profile = (DataProfile)loggerComboBox.SelectedItem;
            // The copy taken before the dialog is the undo state. The profile and a repositioning
            // callback are passed to the dialog, so it may update the map while open.
            DataProfile previousProfile = new DataProfile(profile);

            DataSettingsDialog settingsDialog = new DataSettingsDialog(false, profile, new DataSettingsDialog.DistanceThresholdChangedDelegate(UpdateGlobalPageData));
            settingsDialog.ShowDialog();
            if (settingsDialog.Cancelled)
                return;

            // The redo state is a copy of the profile with only the dialog's five settings
            // applied. Do() then applies it.
            DataProfile sourceProfile = new DataProfile(profile);
            sourceProfile.StartFinishDistanceThreshold = settingsDialog.StartFinishDistanceThreshold;
            sourceProfile.ShowDistanceThreshold = settingsDialog.ShowDistanceThreshold;
            sourceProfile.IgnoreFirstLap = settingsDialog.IgnoreFirstLap;
            sourceProfile.IgnoreLastLap = settingsDialog.IgnoreLastLap;
            sourceProfile.LapTimeHoldSecs = settingsDialog.LapTimeHoldSecs;

            ProfileEdit.ProfileAction settingsAction = new ProfileEdit.ProfileAction(this, ProfileEdit.ProfileAction.ProfileActionKind.DataSettings, loggerComboBox.SelectedIndex, profile.CurrentTime);
            settingsAction.UpdateData(loggerComboBox.SelectedIndex, previousProfile, sourceProfile);
            settingsAction.Do();
            AddAction(settingsAction);
        }

        void RepositionStartFinish(int driver)
        {
            // Any missing project, profile, marker set or map leaves the markers where they were.
            if (driver == -1 || project == null || driver >= project.DataLoggerList.Count || project.DataLoggerList[driver] == null || courseMarkers == null || mapImage == null)
                return;

            DataProfile profile = project.DataLoggerList[driver];

            // determine the screen location of start/finish
            Point worldPoint = profile.LapStart;
            PointF pixelBoardStart = mapImage.TranslateWorldToPixelCoords(profile, worldPoint.X, worldPoint.Y);

            // set the ellipses for each element
            if (profile.ClosedCourse == false)
            {
                Point worldPointEnd = profile.LapEnd;
                PointF pixelBoardEnd = mapImage.TranslateWorldToPixelCoords(profile, worldPointEnd.X, worldPointEnd.Y);

                RepositionStartFinishEllipse(pixelBoardStart, courseMarkers[0]);
                RepositionStartFinishEllipse(pixelBoardEnd, courseMarkers[1]);
            }
            else
            {
                RepositionStartFinishEllipse(pixelBoardStart, courseMarkers[0]);
            }

            // set the ellipse for the distance to control
            if (profile.ShowDistanceThreshold)
            {
                // The threshold is a radius, so the circle's width and height are twice the pixel
                // distance, centred on the start.
                double pixelDistance = mapImage.WorldToPixelDistance(profile.StartFinishDistanceThreshold);
                RepositionArbitraryEllipse(pixelBoardStart, courseMarkers[2], pixelDistance * 2.0, pixelDistance * 2.0);
                courseMarkers[2].Visibility = Visibility.Visible;
            }
            else
            {
                courseMarkers[2].Visibility = Visibility.Hidden;
            }
        }

        void RepositionDriver(int driver)
        {
            if (ShowSyncMap == false)
                return;

            if (driver == -1 || project == null || driver >= project.DataLoggerList.Count || project.DataLoggerList[driver] == null || loggerMarkers == null || mapImage == null)
                return;

            DataProfile dataProfile = project.DataLoggerList[driver];
            // Loggers without GPS X/Y data keep their marker where it was, and their visibility is
            // collapsed in the selection handler.
            if (dataProfile.HasGpsXYData == false)
                return;

            Ellipse ellipse = loggerMarkers[driver];
            PointF pixelPosition = mapImage.GetCurrentPosXY(dataProfile);
            RepositionStartFinishEllipse(pixelPosition, ellipse);

            // if this is the selected driver center on the screen
            if (isAutoSyncEnabled && driver == loggerComboBox.SelectedIndex)
            {
                // An unset Canvas.Left or Canvas.Top is NaN, so it is treated as 0 before adding
                // half the marker size to get its centre.
                double left = Canvas.GetLeft(ellipse);
                if (Double.IsNaN(left))
                    left = 0.0;
                left += ellipse.Width / 2.0;

                double top = Canvas.GetTop(ellipse);
                if (Double.IsNaN(top))
                    top = 0.0;
                top += ellipse.Height / 2.0;

                // this doesn't actually cause the scroll view to scroll till the next render
                mapScrollViewer.ScrollToHorizontalOffset(left - mapScrollViewer.ActualWidth / 2.0);
                mapScrollViewer.ScrollToVerticalOffset(top - mapScrollViewer.ActualHeight / 2.0);
            }
        }

        void RepositionStartFinishEllipse(PointF pixelPosition, Ellipse ellipse)
        {
            // Start, finish and driver markers share a 16 px base size, which is scaled by the
            // zoom.
            RepositionArbitraryEllipse(pixelPosition, ellipse, 16.0, 16.0);
        }

        void RepositionArbitraryEllipse(PointF pixelPosition, Ellipse ellipse, double width, double height)
        {
            // Marker size follows the zoom factor, so markers grow with the map.
            double scale = dataTimeSlider.Value;
            ellipse.Width = width * scale;
            ellipse.Height = height * scale;

            // figure out the relative position of the ellipse given the new image scaling
            double widthMultiplier = mapFrame.Width;
            double heightMultiplier = mapFrame.Height;
            double ratioWidth = mapImage.MapBitmap.Width;
            double ratioHeight = mapImage.MapBitmap.Height;

            // Bitmap pixel coordinates are scaled to the displayed frame size.
            double eX = pixelPosition.X * (widthMultiplier / ratioWidth);
            double eY = pixelPosition.Y * (heightMultiplier / ratioHeight);

            Canvas.SetLeft(ellipse, Canvas.GetLeft(mapFrame) + (eX - ellipse.Width / 2.0));
            // Y is flipped because bitmap coordinates grow upward here. For example, a frame
            // height of 800 and eY of 100 puts the marker centre 700 px below the frame top.
            Canvas.SetTop(ellipse, Canvas.GetTop(mapFrame) + (heightMultiplier - eY - (ellipse.Height / 2.0)));
        }

        void LoadMapImage()
        {
            if (MapBrush != null && MapBrush.ImageSource != null && project != null && project.DataLoggerList[0] != null)
            {
                double scaleFactor = dataTimeSlider.Value;
                double imageWidth = MapBrush.ImageSource.Width * scaleFactor;
                double imageHeight = MapBrush.ImageSource.Height * scaleFactor;

                // change the canvas color boundaries to match image (or the minimum size of the display area)
                MarkerCanvas.Width = Math.Max(imageWidth, mapScrollViewer.ActualWidth);
                MarkerCanvas.Height = Math.Max(imageHeight, mapScrollViewer.ActualHeight);

                // position the image in the canvas
                mapFrame.Width = MapBrush.ImageSource.Width * scaleFactor;
                mapFrame.Height = MapBrush.ImageSource.Height * scaleFactor;

                // scale the pan back to our current zoom
                if (MarkerCanvas.Width > mapFrame.Width)
                {
                    // set to center
                    Canvas.SetLeft(mapFrame, (MarkerCanvas.Width - mapFrame.Width) / 2.0);
                    
                    mapScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    mapScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
                else if (imageWidth > this.mapScrollViewer.ActualWidth)
                {
                    // this part causes the map to pan horizontially

                    // scroll back to center
                    double scrollViewLeft = (MarkerCanvas.Width - mapScrollViewer.ActualWidth) / 2.0;

                    // add buffered pan amounts to our center offset
                    // scale pan to zoom pan which is what gets buffered
                    mapScrollViewer.ScrollToHorizontalOffset(scrollViewLeft + (savedHorizontalOffset * scaleFactor));
                }
                // Same as the horizontal case, for height and the vertical pan.
                if (MarkerCanvas.Height > mapFrame.Height)
                {
                    Canvas.SetTop(mapFrame, (MarkerCanvas.Height - mapFrame.Height) / 2.0);
                    mapScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    mapScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }
                else if (imageHeight > this.mapScrollViewer.ActualHeight)
                {
                    double scrollViewVertical = (MarkerCanvas.Height - mapScrollViewer.ActualHeight) / 2.0;
                    mapScrollViewer.ScrollToVerticalOffset(scrollViewVertical + (savedVerticalOffset * scaleFactor));
                }

                // Markers are placed from mapFrame's new size and position, so they are redrawn
                // last.
                RepositionAllDrivers();
            }
        }


        void OnAddLap(object sender, RoutedEventArgs e)
        {
            // The disabled grid means no logger is ready for editing, so nothing is added.
            if (dataGrid.IsEnabled == false)
                return;

            try
            {
                DataProfile dataProfile = project.DataLoggerList[loggerComboBox.SelectedIndex];

                // determine our current X/Y position and set as value for split
                CurrentXYColumnPosition(dataProfile, out double currentX, out double currentY);

                // Check that we aren't on top of start/finish which would be durp.
                if ((dataProfile.LapStart.X == currentX && dataProfile.LapStart.Y == currentY) ||
                    (dataProfile.LapEnd.X == currentX && dataProfile.LapEnd.Y == currentY))
                {
                    MessageBox.Show("You cannot add a split to the same point as the finish line.");
                    return;
                }

                // Only want to catch same points within a certain radius - use to be accurate down to a micro level.
                DataProfile.SplitElement split = new DataProfile.SplitElement();
                split.X = currentX;
                split.Y = currentY;
                if (dataProfile.HasASplitAtSamePointAs(split))
                {
                    MessageBox.Show("There is already a split at that location. You cannot add another one.");
                    return;
                }

                // open the dialog we will want to, throw it away if they cancel
                SplitDialog splitDialog = new SplitDialog();
                splitDialog.DataContext = split;
                splitDialog.ShowDialog();
                if (splitDialog.Cancelled)
                    return;

                SplitAdd.AddSplitAction addSplit = new SplitAdd.AddSplitAction(this, loggerComboBox.SelectedIndex, split);

                // Do() applies the change and AddAction records it for undo, so an action is
                // recorded only after it has been applied.
                addSplit.Do();
                AddAction(addSplit);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnAddLap " + ex);
                MessageBox.Show("Could not add split:\r\n" + ex.Message);
            }
        }

        void OnSlI_SplitList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            try
            {
                OnPropertyChanged("UNREADABLE_STRING_1");
                OnPropertyChanged("UNREADABLE_STRING_2");
                OnPropertyChanged("UNREADABLE_STRING_3");
                if (splitListBox.SelectedIndex != -1)
                    ClearSelectionsExcept(splitListBox);
                RestoreGaugeSelection();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnSplitPointChanged " + ex);
                MessageBox.Show("The UI was reset due to an error:\r\n" + ex.Message);
            }
        }

        void OnRemoveSplit(object sender, RoutedEventArgs e)
        {
            try
            {
                if (RemoveSplitEnabled == false)
                    return;

                // The split is identified by its position in the split list for the selected
                // logger.
                SplitRemove.RemoveSplitAction removeSplit = new SplitRemove.RemoveSplitAction(this, loggerComboBox.SelectedIndex, splitListBox.SelectedIndex);

                removeSplit.Do();
                AddAction(removeSplit);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnRemoveSplit " + ex);
                MessageBox.Show("Could not remove split:\r\n" + ex.Message);
            }
        }

        void OnSetStartFinish(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SetFinishEnabled == false)
                    return;

                int index = loggerComboBox.SelectedIndex;
                DataProfile profile = project.DataLoggerList[index];
                // The snapshot is taken before SetOpenCourseFinish changes the profile, and the
                // copy made after it is the redo state.
                DataProfile previousProfile = new DataProfile(profile);

                // set the new point
                profile.SetOpenCourseFinish();

                DataProfile sourceProfile = new DataProfile(profile);
                ProfileEdit.ProfileAction setStartFinish = new ProfileEdit.ProfileAction(this, ProfileEdit.ProfileAction.ProfileActionKind.ManualSetOpenCourseFinish, index, profile.CurrentTime);
                setStartFinish.UpdateData(index, previousProfile, sourceProfile);

                // propigate the start/finish selection to all dalteno data that is currently selected (or all dalteno data if they are all selected)
                if (profile.IsDalteNoData)
                {
                    // Every other dalteno logger gets the same finish point, recorded in the
                    // same action, so one undo reverts all of them together.
                    for (int i = 0; i < project.DataLoggerList.Count; ++i)
                    {
                        DataProfile loopProfile = project.DataLoggerList[i];
                        if (i != index && loopProfile.IsDalteNoData)
                        {
                            DataProfile loopPrevious = new DataProfile(loopProfile);
                            loopProfile.SetOpenCourseFinish(profile.LapEnd);
                            DataProfile loopSource = new DataProfile(loopProfile);

                            // add to set
                            setStartFinish.UpdateData(i, loopPrevious, loopSource);
                        }
                    }
                }

                setStartFinish.Do();
                AddAction(setStartFinish);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnSetFinishTime " + ex);
                MessageBox.Show("The UI was reset due to an error:\r\n" + ex.Message);
            }
        }

        void OnSetStartSelectClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dataGrid.IsEnabled == false)
                    return;

                int index = loggerComboBox.SelectedIndex;
                DataProfile profile = project.DataLoggerList[index];
                DataProfile previousProfile = new DataProfile(profile);

                CurrentXYColumnPosition(profile, out double currentX, out double currentY);

                ProfileEdit.ProfileAction.ProfileActionKind startFinishAction = ProfileEdit.ProfileAction.ProfileActionKind.ManualSetClosedCourseStartFinish;

                // A closed course sets LapStart alone, since start and finish share one point. An
                // open course goes through SetOpenCourseStart.
                if (closedCourseCheckBox.IsChecked == true)
                {
                    profile.LapStart = new Point(currentX, currentY);
                    profile.StartFinishSetInUI = true;
                }
                else
                {
                    startFinishAction = ProfileEdit.ProfileAction.ProfileActionKind.ManualSetOpenCourseStart;
                    profile.SetOpenCourseStart();
                }

                DataProfile sourceProfile = new DataProfile(profile);
                ProfileEdit.ProfileAction setStartFinish = new ProfileEdit.ProfileAction(this, startFinishAction, index, profile.CurrentTime);
                setStartFinish.UpdateData(index, previousProfile, sourceProfile);

                // propigate the start/finish selection to all dalteno data that is currently selected (or all dalteno data if they are all selected)
                if (profile.IsDalteNoData)
                {
                    for (int i = 0; i < project.DataLoggerList.Count; ++i)
                    {
                        DataProfile loopProfile = project.DataLoggerList[i];
                        if (i != index && loopProfile.IsDalteNoData)
                        {
                            DataProfile loopPrevious = new DataProfile(loopProfile);

                            // closed course flip is exact behaviour
                            if (startFinishAction == ProfileEdit.ProfileAction.ProfileActionKind.ManualSetClosedCourseStartFinish)
                            {
                                loopProfile.LapStart = profile.LapStart;
                                loopProfile.StartFinishSetInUI = true;
                            }
                            else
                                loopProfile.SetOpenCourseStart(profile.LapStart);

                            DataProfile loopSource = new DataProfile(loopProfile);

                            // add to set
                            setStartFinish.UpdateData(i, loopPrevious, loopSource);
                        }
                    }
                }

                setStartFinish.Do();
                AddAction(setStartFinish);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnSetStart1Click " + ex);
                MessageBox.Show("The UI was reset due to an error:\r\n" + ex.Message);
            }
        }

        void OnClosedCourseCheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (project == null)
                    return;        // this fires a lot during app close

                if (loggerComboBox.SelectedIndex < 0)
                    return;

                int index = loggerComboBox.SelectedIndex;
                DataProfile profile = project.DataLoggerList[index];

                // note that this both updates the checkbox and the bound checkbox (slightly bad design, but save code duplication)
                if (isLoadingLoggerUi == false)
                {
                    DataProfile previousProfile = new DataProfile(profile);

                    profile.ClosedCourse = closedCourseCheckBox.IsChecked == true;

                    DataProfile sourceProfile = new DataProfile(profile);
                    ProfileEdit.ProfileAction setStartFinish = new ProfileEdit.ProfileAction(this, ProfileEdit.ProfileAction.ProfileActionKind.ManualSetOpenOrClosedCourse, index, profile.CurrentTime);
                    setStartFinish.UpdateData(index, previousProfile, sourceProfile);

                    // propigate the start/finish selection to all dalteno data that is currently selected (or all dalteno data if they are all selected)
                    if (profile.IsDalteNoData)
                    {
                        for (int i = 0; i < project.DataLoggerList.Count; ++i)
                        {
                            DataProfile loopProfile = project.DataLoggerList[i];
                            if (i != index && loopProfile.IsDalteNoData)
                            {
                                DataProfile loopPrevious = new DataProfile(loopProfile);
                                // Other dalteno loggers take their closed-course state from the
                                // selected profile within the same undo action.
                                loopProfile.SetClosedCourse(profile);
                                DataProfile loopSource = new DataProfile(loopProfile);

                                // add to set
                                setStartFinish.UpdateData(i, loopPrevious, loopSource);
                            }
                        }
                    }

                    setStartFinish.Do();
                    AddAction(setStartFinish);
                }
                else
                {
                    // update the UI accordingly
                    if (profile.ClosedCourse == true)
                    {
                        // A closed course has no separate finish, so the finish button is disabled
                        // and the end marker is taken off the canvas. Open course puts it back,
                        // guarded so it is never added twice.
                        playButton.Content = "Start/Finish";
                        pauseButton.IsEnabled = false;
                        if (MarkerCanvas.Children.Contains(courseMarkers[1]))
                            MarkerCanvas.Children.Remove(courseMarkers[1]);
                    }
                    else
                    {
                        playButton.Content = "Start";
                        pauseButton.IsEnabled = true;
                        if (MarkerCanvas.Children.Contains(courseMarkers[1]) == false)
                            MarkerCanvas.Children.Add(courseMarkers[1]);
                    }

                    // The menu items mirror the button text and enabled state.
                    closedCourseMenuItem.Header = playButton.Content;
                    gaugeMenuItem.IsEnabled = pauseButton.IsEnabled;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnClosedCourseChanged " + ex);
                MessageBox.Show("The UI was reset due to an error:\r\n" + ex.Message);
            }
        }

        void CurrentXYColumnPosition(DataProfile dataProfile, out double currentX, out double currentY)
        {
            // The current X/Y comes from the profile's GPS columns at its current time.
            currentX = dataProfile.GetCurrentDataValue(dataProfile.GpsXColumnIndex);
            currentY = dataProfile.GetCurrentDataValue(dataProfile.GpsYColumnIndex);
        }
    }
}
