#define LICENSING_ENABLED

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZedGraph;
using Point = System.Windows.Point;

namespace UltraGauge
{
    public partial class UltraGaugeWindow : Window, Actions.MainWindowActions.IActionHandler, System.ComponentModel.INotifyPropertyChanged, Hosting.IGaugeResizeHandler
    {
        #region Mouse

        private void OnCanvasMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.Source == videoCanvas || e.Source == OverlayImage || e.Source == markerImage)
                {
                    if (drawOverlay)
                    {
                        GetModifierKeys(out bool ctrl, out bool shift);
                        Point clickPosition = e.GetPosition(videoCanvas);
                        if (!ctrl && !shift && HitTestSelection((float)clickPosition.X, (float)clickPosition.Y))
                        {
                            if (e.ClickCount == 2)
                            {
                                if (gaugeListBox.SelectedItems.Count == 1)
                                {
                                    EditGaugeDesign(null, null);
                                }
                                e.Handled = true;
                                videoCanvas.Focus();
                                return;
                            }
                            isDraggingGauges = true;
                            dragOrigin = e.GetPosition(videoCanvas);
                            videoCanvas.CaptureMouse();
                        }
                        else if (project != null)
                        {
                            Gauge g = project.FindGauge((float)clickPosition.X, (float)clickPosition.Y);
                            UpdateGaugeSelection(g, false, ctrl, shift);
                            if (g != null)
                            {
                                isDraggingGauges = true;
                                dragOrigin = e.GetPosition(videoCanvas);
                                videoCanvas.CaptureMouse();
                            }
                            else
                            {
                                isRubberBandSelecting = true;
                                dragOrigin = e.GetPosition(videoCanvas);
                                videoCanvas.CaptureMouse();
                            }
                        }

                        e.Handled = true;
                        videoCanvas.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (isDraggingGauges)
                {
                    if (!isDragStarted)
                    {
                        // Make sure the user has really dragged the mouse (not just teeny, tiny mouse move).
                        if (Math.Abs(e.GetPosition(videoCanvas).X - dragOrigin.X) > SystemParameters.MinimumHorizontalDragDistance ||
                              Math.Abs(e.GetPosition(videoCanvas).Y - dragOrigin.Y) > SystemParameters.MinimumVerticalDragDistance)
                        {
                            BeginGaugeDrag();
                        }
                    }

                    if (isDragStarted)
                    {
                        MoveSelectedGauges();
                    }
                }
                else if (isRubberBandSelecting)
                {
                    if (!isDragStarted)
                    {
                        // Make sure the user has really dragged the mouse (not just teeny, tiny mouse move).
                        if (Math.Abs(e.GetPosition(videoCanvas).X - dragOrigin.X) > SystemParameters.MinimumHorizontalDragDistance ||
                              Math.Abs(e.GetPosition(videoCanvas).Y - dragOrigin.Y) > SystemParameters.MinimumVerticalDragDistance)
                        {
                            BeginRubberBand();
                        }
                    }

                    if (isDragStarted)
                    {
                        ResizeRubberBand();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void BeginGaugeDrag()
        {
            isDragStarted = true;
            gaugeOriginalPositions = new Point[gaugeListBox.SelectedItems.Count];
            int i = 0;
            foreach (Gauge g in gaugeListBox.SelectedItems)
            {
                gaugeOriginalPositions[i++] = new Point(g.X, g.Y);
            }
        }

        private void BeginRubberBand()
        {
            isDragStarted = true;
            Canvas.SetLeft(selectionRectangle, dragOrigin.X);
            Canvas.SetTop(selectionRectangle, dragOrigin.Y);
            selectionRectangle.Width = 1;
            selectionRectangle.Height = 1;
            selectionRectangle.Visibility = Visibility.Visible;
        }

        private void MoveSelectedGauges()
        {
            Point mouseLocation = Mouse.GetPosition(videoCanvas);
            Point mouseDelta = new Point(mouseLocation.X - dragOrigin.X, mouseLocation.Y - dragOrigin.Y);

            int i = 0;
            foreach (Gauge g in gaugeListBox.SelectedItems)
            {
                Point beforeMove = gaugeOriginalPositions[i];
                Point afterMove = new Point(beforeMove.X + mouseDelta.X, beforeMove.Y + mouseDelta.Y);
                g.X = (float)afterMove.X;
                g.Y = (float)afterMove.Y;

                g.UpdateTag();
                i++;
            }

            UpdateSelectionBox();

            RenderOverlay();
        }

        private void ResizeRubberBand()
        {
            Point mouseLocation = Mouse.GetPosition(videoCanvas);
            double width = mouseLocation.X - dragOrigin.X;
            double height = mouseLocation.Y - dragOrigin.Y;
            double left;
            double top;
            double w;
            double h;
            if (width >= 0)
            {
                left = dragOrigin.X;
                w = Math.Max(width, 1);
            }
            else
            {
                left = dragOrigin.X + width;
                w = -width;
            }

            if (height >= 0)
            {
                top = dragOrigin.Y;
                h = Math.Max(height, 1);
            }
            else
            {
                top = dragOrigin.Y + height;
                h = -height;
            }

            Canvas.SetLeft(selectionRectangle, left);
            Canvas.SetTop(selectionRectangle, top);
            selectionRectangle.Width = w;
            selectionRectangle.Height = h;
        }

        private void OnCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isDraggingGauges)
                {
                    e.Handled = true;
                    EndGaugeDrag(false);
                }
                else if (isRubberBandSelecting)
                {
                    e.Handled = true;
                    EndRubberBand(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        private void EndGaugeDrag(bool cancel)
        {
            if (isDragStarted)
            {
                if (cancel)
                {
                    int i = 0;
                    foreach (Gauge g in gaugeListBox.SelectedItems)
                    {
                        Point p = gaugeOriginalPositions[i++];
                        g.X = (float)p.X;
                        g.Y = (float)p.Y;
                        g.UpdateTag();
                    }
                    RenderOverlay();
                }
                else
                {
                    foreach (Gauge g in gaugeListBox.SelectedItems)
                    {
                        GaugeSettings gs = project.GaugeSettingsList[project.Gauges.IndexOf(g)];
                        gs.X = g.X;
                        gs.Y = g.Y;
                    }

                    ActionFactory.GaugeMoveAction action = null;
                    int i = 0;

                    foreach (Gauge g in gaugeListBox.SelectedItems)
                    {
                        Point p = gaugeOriginalPositions[i++];

                        if (!Equals(g.X, (float)p.X) || !Equals(g.Y, (float)p.Y))
                        {
                            if (action == null)
                            {
                                float dx = g.X - (float)p.X;
                                float dy = g.Y - (float)p.Y;
                                action = new ActionFactory.GaugeMoveAction(this, dx, dy);
                            }

                            action.AddGaugeIndex(project.Gauges.IndexOf(g));
                        }
                    }

                    if (action != null)
                    {
                        AddAction(action);
                    }
                }
                gaugeOriginalPositions = null;
                isDragStarted = false;
            }

            isDraggingGauges = false;
            videoCanvas.ReleaseMouseCapture();
        }

        private void EndRubberBand(bool cancel)
        {
            if (isDragStarted)
            {
                if (!cancel)
                {
                    System.Drawing.RectangleF rect = new System.Drawing.RectangleF((float)Canvas.GetLeft(selectionRectangle), (float)Canvas.GetTop(selectionRectangle), (float)selectionRectangle.Width, (float)selectionRectangle.Height);
                    List<Gauge> gauges = new List<Gauge>();
                    project.FindGauges(ref gauges, rect);

                    GetModifierKeys(out bool ctrl, out bool shift);

                    UpdateGaugeSelection(null, false, ctrl, shift);
                    foreach (Gauge g in gauges)
                    {
                        UpdateGaugeSelection(g, true, ctrl, shift);
                    }

                    UpdateSelectionBox();
                    RenderOverlay();
                }

                selectionRectangle.Visibility = Visibility.Hidden;
                isDragStarted = false;
            }

            isRubberBandSelecting = false;
            videoCanvas.ReleaseMouseCapture();
        }
        #endregion

        #region Keyboard

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (isDragStarted)
                {
                    if (e.Key == Key.Escape && isDragStarted)
                    {
                        e.Handled = true;
                        if (isRubberBandSelecting)
                        {
                            EndRubberBand(true);
                        }
                        else
                        {
                            EndGaugeDrag(true);
                        }
                    }
                }
                else if (gaugeListBox.SelectedItems.Count > 0)
                {
                    int step = 1;
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        step = 5;
                    }

                    Point delta = new Point(0, 0);
                    if (e.Key == Key.Left)
                    {
                        delta.X = -step;
                    }
                    else if (e.Key == Key.Right)
                    {
                        delta.X = step;
                    }
                    else if (e.Key == Key.Up)
                    {
                        delta.Y = -step;
                    }
                    else if (e.Key == Key.Down)
                    {
                        delta.Y = step;
                    }
                    else
                    {
                        return;
                    }

                    e.Handled = true;
                    bool snap = true;

                    List<Component> movedGauges = new List<Component>();
                    foreach (Gauge g in gaugeListBox.SelectedItems)
                    {
                        movedGauges.Add(g);
                        {
                            float oldX = g.X;
                            float oldY = g.Y;
                            g.X += (float)delta.X;
                            g.Y += (float)delta.Y;
                            if (snap && step == 5)
                            {
                                if (delta.X > 0)
                                {
                                    if (g.X >= 0)
                                    {
                                        g.X -= ((int)Math.Round(g.X) % 5);
                                        g.X = (float)Math.Round(g.X);
                                    }
                                    else
                                    {
                                        int m = (int)Math.Round(g.X) % 5;
                                        if (m != 0)
                                        {
                                            g.X -= (5 + m);
                                        }
                                        g.X = (float)Math.Round(g.X);
                                    }
                                }
                                else if (delta.X < 0)
                                {
                                    if (g.X >= 0)
                                    {
                                        int m = (int)Math.Round(g.X) % 5;
                                        if (m != 0)
                                        {
                                            g.X += (5 - ((int)Math.Round(g.X) % 5));
                                        }
                                        g.X = (float)Math.Round(g.X);
                                    }
                                    else
                                    {
                                        int m = (int)Math.Round(g.X) % 5;
                                        if (m != 0)
                                        {
                                            g.X -= m;
                                        }
                                        g.X = (float)Math.Round(g.X);
                                    }
                                }
                                if (delta.Y > 0)
                                {
                                    if (g.Y >= 0)
                                    {
                                        g.Y -= ((int)Math.Round(g.Y) % 5);
                                        g.Y = (float)Math.Round(g.Y);
                                    }
                                    else
                                    {
                                        int m = (int)Math.Round(g.Y) % 5;
                                        if (m != 0)
                                        {
                                            g.Y -= (5 + m);
                                        }
                                        g.Y = (float)Math.Round(g.Y);
                                    }
                                }
                                else if (delta.Y < 0)
                                {
                                    if (g.Y >= 0)
                                    {
                                        int m = (int)Math.Round(g.Y) % 5;
                                        if (m != 0)
                                        {
                                            g.Y += (5 - ((int)Math.Round(g.Y) % 5));
                                        }
                                        g.Y = (float)Math.Round(g.Y);
                                    }
                                    else
                                    {
                                        int m = (int)Math.Round(g.Y) % 5;
                                        if (m != 0)
                                        {
                                            g.Y -= m;
                                        }
                                        g.Y = (float)Math.Round(g.Y);
                                    }
                                }
                                delta.X = g.X - oldX;
                                delta.Y = g.Y - oldY;
                            }

                            GaugeSettings gs = project.GaugeSettingsList[project.Gauges.IndexOf(g)];
                            gs.X = g.X;
                            gs.Y = g.Y;

                            g.UpdateTag();
                            snap = false;
                        }
                    }

                    var action = new ActionFactory.GaugeMoveAction(this, (float)delta.X, (float)delta.Y);
                    foreach (Gauge g in movedGauges)
                    {
                        action.AddGaugeIndex(project.Gauges.IndexOf(g));
                    }
                    AddAction(action);

                    UpdateSelectionBox();
                    RenderOverlay();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message + "\n" + ex.StackTrace);
            }
        }
        #endregion

        #region Undo/Redo

        public void AddAction(Actions.Action action)
        {
            actionDescriptionText.Text = action.Tag;
            actionStack.AddAction(action);
            actionListBox.SelectedIndex = actionStack.ActionIndex;
            ProjectNeedToSave = true;
            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
#if LICENSING_ENABLED
            LicenseService.UsageTracker.GetInstance().RecordAction();
#endif
        }

        public void Undo()
        {
            if (actionStack.Undo())
            {
                actionDescriptionText.Text = "Undo " + actionStack.NextAction.Tag;
                actionListBox.SelectedIndex = actionStack.ActionIndex;
                ProjectNeedToSave = actionStack.ActionIndex != actionStack.LastSaveActionIndex;
                OnPropertyChanged(nameof(CanUndo));
                OnPropertyChanged(nameof(CanRedo));
            }
        }

        public void Redo()
        {
            if (actionStack.Redo())
            {
                actionDescriptionText.Text = "Redo " + actionStack.LastAction.Tag;
                actionListBox.SelectedIndex = actionStack.ActionIndex;
                ProjectNeedToSave = actionStack.ActionIndex != actionStack.LastSaveActionIndex;
                OnPropertyChanged(nameof(CanUndo));
                OnPropertyChanged(nameof(CanRedo));
            }
        }

        private void OnActionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            actionStack.ActionIndex = actionListBox.SelectedIndex;
            OnPropertyChanged(nameof(CanUndo));
            OnPropertyChanged(nameof(CanRedo));
        }
        #endregion

        #region MainWindowActions.IActionHandler Members

        public Gauge GetGauge(int index)
        {
            return project.Gauges[index];
        }

        public Project GetProject()
        {
            return project;
        }

        public void SetVideoTrim(bool startTrim, double trimValue)
        {
            ProjectNeedToSave = true;
            if (startTrim)
            {
                videoSliderAdorner.SelectionStart = project.VideoStartTrim = trimValue;
            }
            else if (trimValue < 0)
            {
                videoSliderAdorner.SelectionEnd = videoSlider.Maximum;
                project.VideoEndTrim = trimValue;
            }
            else
            {
                videoSliderAdorner.SelectionEnd = project.VideoEndTrim = trimValue;
            }
            OnVideoSliderValueChanged(null, null);
            videoSliderAdorner.ArrangeAdorners();
        }
        #endregion

        #region Project

        public void OnProjectAttributesChanged()
        {
            ProjectNeedToSave = true;
            notesTextBox.Text = project.Notes;
            OnPropertyChanged(nameof(ProjectTitle));
            OnPropertyChanged(nameof(WindowTitle));
        }

        /// <summary>
        /// An edit of the project notes goes on the undo list when the notes box loses focus.
        /// </summary>
        private void OnNotesLostFocus(object sender, RoutedEventArgs e)
        {
            if (project == null || notesTextBox.Text == project.Notes)
                return;
            ProjectActions.ChangeNotesAction action = new ProjectActions.ChangeNotesAction(this, project.Notes, notesTextBox.Text);
            action.Do();
            AddAction(action);
        }

        public void OnProjectDataInputFilesChanged()
        {
            ProjectNeedToSave = true;
            PausePlayback();
            RefreshGaugeView();
            OnPropertyChanged(nameof(PrimaryDataInputFile));
            OnPropertyChanged(nameof(WindowTitle));
            UpdateDataFileTags();
            ReloadAnalysisTabs();
            RestoreGaugeSelection();
        }

        public void OnProjectVideoInputFileChanged()
        {
            ProjectNeedToSave = true;
            ResetMedia();
            videoSliderAdorner.ArrangeAdorners();
            if (!string.IsNullOrEmpty(project.VideoInputFile))
            {
                LoadMediaSource(project.VideoInputFile);
            }
            OnPropertyChanged(nameof(VideoInputFile));
            OnPropertyChanged(nameof(VideoDataOffset));
            OnPropertyChanged(nameof(VideoDataTrim));
            OnPropertyChanged(nameof(VideoOutputFile));
            OnPropertyChanged(nameof(VideoInputFileDurationString));
            OnPropertyChanged(nameof(WindowTitle));
            OnProjectDataInputFilesChanged();
            UpdateDataFileTags();
        }

        public void OnGaugesChanged(System.Collections.Generic.IList<Gauge> gauges)
        {
            ProjectNeedToSave = true;
            gaugeListBox.UnselectAll();
            if (gauges != null)
            {
                foreach (Gauge g in gauges)
                {
                    g.UpdateTag();
                    gaugeListBox.SelectedItems.Add(g);
                }
            }
            RenderOverlay();
            UpdateSelectionBox();
        }

        public void OnGaugeListChanged(System.Collections.Generic.IList<int> gaugeIndices)
        {
            ProjectNeedToSave = true;
            project.SetupGauges(false);
            if (gaugeIndices != null)
            {
                foreach (int index in gaugeIndices)
                {
                    Gauge g = project.Gauges[index];
                    if (!gaugeListBox.SelectedItems.Contains(g))
                    {
                        gaugeListBox.SelectedItems.Add(g);
                    }
                }
            }
            RenderOverlay();
        }

        public void OnGaugeInputMappingsChanged()
        {
            ProjectNeedToSave = true;
            project.SetupGauges(true);
            RenderOverlay();
        }

        public void OnTitleChanged()
        {
            ProjectNeedToSave = true;
            project.SetupTitles();
            RenderOverlay();
        }

        public void OnOverscanSettingsChanged()
        {
            ProjectNeedToSave = true;
            RefreshProjectUi();
            UpdateSafeArea();
            RenderOverlay();
        }

        public void OnVideoProfileChanged()
        {
            ProjectNeedToSave = true;
            SelectCurrentVideoProfile();
        }
        #endregion

        #region ChartCallbacksImplement
        public ZedGraphControl GetChartControl()
        {
            return project.ChartManager.Charts[selectedAnalysisIndex].LineChart.ChartControl;
        }

        public void ChartOnAddLap(Chart.ChartType chartType, AnalysisTabInfo ati, int lap)
        {
            DataProfile primary = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            DataProfile comparative = project.ChartManager.RefLogger;
            inActionStack = true;
            List<int> lapIndexList;
            switch (lap)
            {
                case -1:
                    // Select all unchecked laps
                    List<CheckBox> lapsList = ati.InputsLapMap[primary.DataFilename];
                    lapIndexList = new List<int>();
                    for (int i = 2; i < lapsList.Count; ++i)
                    {
                        if (lapsList[i].IsChecked == false)
                        {
                            lapsList[i].IsChecked = true;
                            lapIndexList.Add((int)lapsList[i].Tag);
                        }
                    }
                    InsertLapIntoCharts(ati, primary, comparative, lapIndexList);
                    break;
                case -2:
                    lap = primary.FastestLap;
                    CheckBox cb = (CheckBox)ati.lapComboBox.Items[lap + 2];
                    cb.IsChecked = true;
                    lapIndexList = new List<int>();
                    lapIndexList.Add(lap);
                    InsertLapIntoCharts(ati, primary, comparative, lapIndexList);
                    break;
                default:
                    lapIndexList = new List<int>();
                    lapIndexList.Add(lap);
                    InsertLapIntoCharts(ati, primary, comparative, lapIndexList);
                    if (lap == primary.FastestLap)
                    {
                        cb = (CheckBox)ati.lapComboBox.Items[1];
                        cb.IsChecked = true;
                    }
                    break;
            }
            SaveLapSelections();
            UpdateSliderRange(ati, primary);
            inActionStack = false;
        }

        public void ChartOnRemoveLap(Chart.ChartType chartType, AnalysisTabInfo ati, int lap)
        {
            DataProfile primary = project.DataLoggerList[ati.inputComboBox.SelectedIndex];
            inActionStack = true;
            switch (lap)
            {
                case -1:
                    List<CheckBox> lapsList = ati.InputsLapMap[primary.DataFilename];

                    // Deselect fastest lap, if set
                    lapsList[1].IsChecked = false;

                    // Deselect all checked laps in the list
                    for (int i = 2; i < lapsList.Count; ++i)
                    {
                        lapsList[i].IsChecked = false;
                    }

                    string inFile = ((DataProfile)ati.inputComboBox.SelectedItem).DataFilename;
                    RemoveAllLapsFromGraphs(selectedAnalysisIndex, inFile);
                    break;
                case -2:
                    lap = primary.FastestLap;
                    CheckBox cb = (CheckBox)ati.lapComboBox.Items[primary.FastestLap + 2];
                    cb.IsChecked = false;
                    RemoveLapFromGraphs(selectedAnalysisIndex, primary.DataFilename, lap);
                    break;
                default:
                    if (lap == primary.FastestLap)
                    {
                        // De-select fastest lap box
                        cb = (CheckBox)ati.lapComboBox.Items[1];
                        cb.IsChecked = false;
                    }
                    RemoveLapFromGraphs(selectedAnalysisIndex, primary.DataFilename, lap);
                    break;
            }
            SaveLapSelections();
            UpdateSliderRange(ati, primary);
            inActionStack = false;
        }

        /// <summary>
        /// Unzoom chart back to prior zoom (not necessarily to full unzoom) using saved
        /// zoom states.
        /// </summary>
        public void OnChartUnzoom(ZedGraphControl zg, List<ZoomState> zoomStateList)
        {
            inActionStack = true;
            foreach (GraphPane myPane in zg.MasterPane.PaneList)
            {
                if (myPane == null) continue;
                int index = zg.MasterPane.PaneList.IndexOf(myPane);
                ZoomState savedState = zoomStateList[index];

                // if for some reason, this pane was not included in the
                // original zoom states list, just do a full unzoom
                if (savedState is null)
                {
                    zg.ZoomOutAll(myPane);
                    // and ensure there are no old scale settings for this chart pane
                    zg.RestoreScale(myPane);
                }
                else
                {
                    savedState.ApplyState(myPane);
                }
            }

            zg.Refresh();
            inActionStack = false;
        }
        #endregion
    }
}
