/*
 * Runs the analysis side of the main window: chart zoom, adding and removing graphs, lap and
 * column toggles, slider scrubbing that moves chart markers and can seek the video, gauge
 * auto-hookup, resize recording and the sliding help wizard. Methods named On... are called either
 * by WPF events or by undoable actions. While action code changes charts or controls, it raises
 * the shared inActionStack flag, and the event handlers that check it then skip recording a second
 * action. User-driven handlers build an action, call Do, then push it with AddAction. Each
 * analysis tab's charts are reached through project.ChartManager.Charts at the tab's index.
 */
namespace UltraGauge {
    using DirectShowLib;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using System.Windows.Media;
    using System.Diagnostics;
    using System.Windows.Media.Effects;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Linq;
    using System.Windows.Controls;
    using System.Media;
    using System;
    using UltraGauge.Actions.MainWindowActions;
    using MediaPlayer = System.Windows.Controls.MediaElement;
    using LapActions;
    using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
    using Microsoft.Win32;
    using HookUpActions;
    using UltraGauge.Hosting;
    using StringTable = global::StringTable.StringTable;
    using Constants = UltraGauge.Resources.Constants;
    using Strings = UltraGauge.Resources.Strings;

    public partial class UltraGaugeWindow : System.Windows.Window, IActionHandler, INotifyPropertyChanged, IGaugeResizeHandler {

        #region Scrubbing

        /// <summary>
        /// Applies a stored zoom state to each pane of the control, matched by position: entry i of
        /// zoomStateList goes to pane i. A null entry leaves its pane as it is, and the list needs
        /// at least as many entries as there are panes. The refresh at the end redraws every pane
        /// at once.
        /// </summary>
        public void OnChartZoom(ZedGraph.ZedGraphControl z1, List<ZedGraph.ZoomState> zoomStateList) {
            // Raised for the whole method so that handlers which check inActionStack do not record
            // the zoom as a new action.
            inActionStack = true;

            // Hand received zoom state list off to ZedGraphControl
            // ApplyState() property from which handles scaling.

            // Iterate through GraphPanes
            foreach (ZedGraph.GraphPane gp in z1.MasterPane.PaneList) {

                // Get state of corresponding pane zoom info
                int i = z1.MasterPane.PaneList.IndexOf(gp);

                // ensure panes exist
                if (gp != null && zoomStateList[i] != null) {

                    // apply zoom state to pane
                    zoomStateList[i].ApplyState(gp);
                }
            }

            // Refresh zoomed ZedGraphControl
            z1.Refresh();

            inActionStack = false;
        }
        /// <summary>
        /// Restores a zoom box on a chart that keeps a fixed aspect ratio. The zoom is set first
        /// and the aspect ratio corrected afterwards, so the correction works on the restored box
        /// before the control repaints.
        /// </summary>
        public void OnFixedAspectChartZoom(ZedGraph.ZedGraphControl z1, Chart chart, Chart.ZoomInfo zoom) {
            // prevent action stack from running chart zoom again
            inActionStack = true;
            {
                // set the zoom of this chart to re-spawn the value of the zoom box removed
                chart.Zoom = new Chart.ZoomInfo(zoom);

                // correct the aspect ratio of the newly zoomed graph
                chart.CorrectAspectRatio();

                // Refresh Graph
                z1.Refresh();
            }
            // Lowered only after the refresh, so anything fired while the graph redraws still sees
            // the flag raised.
            inActionStack = false;
        }

        #endregion

        #region OnGraph

        /// <summary>
        /// Adds a graph and refreshes the chart with inActionStack raised, so check boxes or other
        /// handlers reacting to the new graph do not push another action.
        /// </summary>
        public void OnAddChartGraph(Chart chart, DataProfile logger, DataProfile refLogger, string graphName, string category
            , int colorIndex
            , int xColumn
            , int yColumn
            , List<int> lapList
        ) {
            inActionStack = true;
            chart.AddGraph(logger, refLogger, graphName, category
                , colorIndex
                , xColumn
                , yColumn
                , lapList
            );
            chart.Refresh();
            inActionStack = false;
        }

        /// <summary>
        /// Removes a named graph for the given logger file and does not refresh; callers that need
        /// the chart redrawn refresh it themselves.
        /// </summary>
        public void OnRemoveChartGraph(Chart chart, string graphName, string loggerFileName) {
            inActionStack = true;
            chart.RemoveGraph(graphName, loggerFileName);
            inActionStack = false;
        }

        #endregion

        #region Analysis Controls

        /// <summary>
        /// Sets a combo's selection on behalf of an action. SelectedIndex raises the combo's
        /// selection events, and the raised flag keeps handlers that check inActionStack from
        /// recording the change again.
        /// </summary>
        public void OnAnalysisSelectionChange(ComboBox combo, int index) {
            inActionStack = true;
            {
                combo.SelectedIndex = index;
            }
            inActionStack = false;
        }

        #endregion

        #region Project management

        /// <summary>
        /// Clears the project's gauges and then rebuilds the overlay bitmap, so the overlay no
        /// longer draws the removed gauges.
        /// </summary>
        public void ReleaseProjectGauges() {
            project.ClearGauges();
            RefreshOverlayBitmap();
        }

        /// <summary>
        /// Points every input of a gauge at the first logger that has a column mapped to that
        /// input's type. Loggers are tried in list order. An input that no logger supplies gets
        /// DataFileIndex -1 and no column. The change goes through an InputMappingAction, so it can
        /// be undone.
        /// </summary>
        public void AutoHookUpGauge(Gauge gauge) {
            // sanity checks: no project, no loggers
            if (project == null) return;
            // With no loggers there is nothing to connect, so existing mappings stay as they are.
            if (project.DataLoggerList.Count == 0) return;

            // Get the index
            int gaugeIndex = project.Gauges.IndexOf(gauge);

            // initial state
            bool foundOne = false;

            // current settings list
            List<InputMapping> oldMappings = new List<InputMapping>();

            // oldMappings holds copies of the current mappings so the action can restore them on
            // undo; newMappings is built in the same order.
            List<InputMapping> newMappings = new List<InputMapping>();

            // i indexes gauge.Inputs alongside the enumeration of InputMappings, which assumes the
            // dictionary yields mappings in the same order as the gauge's inputs.
            int i = -1;
            foreach (KeyValuePair<string, InputMapping> pair in project.GaugeSettingsList[gaugeIndex].InputMappings) {
                i++;

                InputMapping mapping = pair.Value;
                oldMappings.Add(new InputMapping(mapping.GaugeInput, mapping.DataFileIndex, mapping.DataColumn, mapping.FromFastestLapSamePos));

                #region Auto-hookup

                InputMapping InputMap = null;

                // Loop each logger
                int loggerIndex = -1;
                // loggerIndex tracks the logger's position because InputMapping stores the logger
                // by index, not by reference.
                foreach (DataProfile dataFile in project.DataLoggerList) {
                    loggerIndex++;

                    // This input should be connected to this logger
                    int columnIndex = dataFile.GetMappedColumnIndex(gauge.Inputs[i].Type);
                    // First match wins. For example, if only the second logger has a column mapped
                    // to this input's type, the mapping gets DataFileIndex 1 and that column's
                    // name.
                    if (columnIndex >= 0) {

                        InputMap = new InputMapping(mapping.GaugeInput, loggerIndex, dataFile.DataColumns[columnIndex].Name, mapping.FromFastestLapSamePos);

                        // found one
                        foundOne = true;
                        break;
                    }
                }

                // Clear the mapping if no logger provides this input
                if (InputMap == null) {
                    // FromFastestLapSamePos is carried over even when the mapping is cleared.
                    InputMap = new InputMapping(mapping.GaugeInput, -1, null, mapping.FromFastestLapSamePos);
                }

                newMappings.Add(InputMap);
                #endregion
            }


            // New setting in place, change the selection
            if (foundOne) {
                // Runs only if at least one input found a logger. If none did, the cleared
                // mappings in newMappings are thrown away and the gauge keeps its old settings.
                InputMappingAction action = new InputMappingAction(this, gaugeIndex, oldMappings, newMappings);
                action.Do();
            }
        }

        /// <summary>
        /// Rebuilds the gauges and then reselects the ones that were selected before. Selection is
        /// remembered by position in project.Gauges, so this relies on SetupGauges keeping the same
        /// gauge order. For example, if gauges 0 and 2 were selected, project.Gauges[0] and
        /// project.Gauges[2] are added back to the list box after the rebuild.
        /// </summary>
        void RestoreGaugeSelection() {

            // store selected indexes
            List<int> selectedIndexes = new List<int>();
            int index = 0;
            foreach (Gauge gauge in project.Gauges) {
                if (gauge.Selected) {
                    selectedIndexes.Add(index);
                }
                index++;
            }

            if (project != null) {
                project.SetupGauges(false);
            }
            foreach (int i in selectedIndexes) {
                gaugeListBox.SelectedItems.Add(project.Gauges[i]);
            }

            // Rendered after the selection is restored, so the overlay shows the reselected
            // gauges.
            RenderOverlay();
        }

        #endregion

        #region On data or lap selection changes
        /// <summary>
        /// Map, lap and split displays are refreshed only when the changed logger is the one shown
        /// in loggerComboBox. The gauges are rebuilt either way, because they may read data from
        /// any logger.
        /// </summary>
        public void OnLapToDrawChanged(int loggerIndex) {
            if (loggerIndex == loggerComboBox.SelectedIndex) {
                DataProfile logger = project.DataLoggerList[loggerIndex];
                // Assumes LapToDraw is a valid index into lapComboBox2's items.
                lapComboBox2.SelectedIndex = logger.LapToDraw;

                RefreshMap();
                RefreshLapDisplay();
                RefreshSplitDisplay();
            }
            RestoreGaugeSelection();
        }

        /// <summary>
        /// Called after data settings change. It selects the logger, sets its current time, then
        /// rebuilds gauges, analysis tabs and the map. The time is set before the gauges are
        /// rebuilt so they read values at that time.
        /// </summary>
        public void OnDataSettingsChanged(IList<int> loggerIndicies, int selectedLoggerIndex, double currentTimeValue) {
            loggerComboBox.SelectedIndex = selectedLoggerIndex;
            DataProfile logger = project.DataLoggerList[selectedLoggerIndex];

            logger.CurrentTime = currentTimeValue;

            RestoreGaugeSelection();

            RefreshGaugeView();
            ReloadAnalysisTabs();
            RefreshMap();
        }

        /// <summary>
        /// Only the map is redrawn for the logger on screen; gauges are rebuilt for any logger.
        /// </summary>
        public void OnSplitsChanged(int loggerIndex) {
            if (loggerIndex == loggerComboBox.SelectedIndex) {
                RefreshMap();
            }
            RestoreGaugeSelection();
        }
        #endregion

        #region Components

        /// <summary>
        /// Called while components are being resized. The selected gauges are reconfigured against
        /// the loggers first, then their tags are updated, then the overlay and selection box are
        /// redrawn, so the redraw uses the new sizes.
        /// </summary>
        public void OnGaugeComponentsResized(IList<Component> resizedComponents) {
            // Sync live-gauge with Component
            ConfigureSelectedGauges();

            foreach (Gauge gauge in gaugeListBox.SelectedItems) {
                gauge.UpdateTag();
            }

            // Update
            RenderOverlay();

            UpdateSelectionBox();
        }

        /// <summary>
        /// Appends every descendant of component in depth-first, pre-order: each child comes before
        /// its own children. The parent itself is not added.
        /// </summary>
        internal static void AddChildComponents(List<Component> components, Component component) {
            foreach (Component selectedComponent in component.Children) {
                components.Add(selectedComponent);
                AddChildComponents(components, selectedComponent);
            }
        }

        /// <summary>
        /// Builds a new list on each read: each selected gauge followed by all of its descendants.
        /// For a gauge G with child A, and A with child B, the list is G, A, B.
        /// </summary>
        public IList<Component> SelectedComponents {
            get {
                List<Component> components = new List<Component>();

                foreach (Gauge gauge in gaugeListBox.SelectedItems) {

                    // add selected component
                    components.Add(gauge);
                    // add all children
                    AddChildComponents(components, gauge);
                }

                return components;
            }
        }

        /// <summary>
        /// Passing null as the first argument and the full logger list reconfigures each selected
        /// gauge against every loaded logger.
        /// </summary>
        public void ConfigureSelectedGauges() {
            foreach (Gauge gauge in gaugeListBox.SelectedItems) {
                gauge.Configure(null, project.DataLoggerList);
            }
        }

        /// <summary>
        /// Records a finished resize as one undoable step. For each selected gauge, the action
        /// captures the old component properties by gauge index, and the gauge's new X and Y are
        /// copied into its GaugeSettings before the gauge is saved. The action is pushed with
        /// AddAction without calling Do, because the components already hold their new sizes.
        /// </summary>
        public void OnGaugeComponentsResizingComplete(IList<Component> resizedComponents, IList<IList<UltraGauge.Property.PropertyGroup>> preResizeProps, IList<IList<UltraGauge.Property.PropertyGroup>> postResizeProps) {

            GaugeResizeAction2 resizeAction = new GaugeResizeAction2(this, preResizeProps, postResizeProps);

            foreach (Gauge gauge in gaugeListBox.SelectedItems) {
                int gaugeIndex = project.Gauges.IndexOf(gauge);
                resizeAction.SetOldComponentProperties(gaugeIndex);

                // change settings
                GaugeSettings gs = project.GaugeSettingsList[gaugeIndex];

                gs.X = gauge.X;
                gs.Y = gauge.Y;

                gauge.Save();
            }

            AddAction(resizeAction);
        }
        #endregion

        #region Animating Wizard

        /// <summary>
        /// Timer tick that slides the wizard panel. When isStatusVisible is false the panel grows
        /// by 20 per tick up to WizardHeight, and once there the timer slows to 500 ms and calls
        /// AnimateRelatedControls on each tick. When isStatusVisible is true the panel shrinks by
        /// 20 per tick, and at zero the timer stops and the wizard is released.
        /// </summary>
        void OnWizardAnimationTick(object sender, EventArgs e) {
            if (isStatusVisible) {
                // The exact comparison with 0 works because the shrink step below clamps the
                // height with Math.Max.
                if (wizardBorder.Height == 0.0) {
                    animationTimer.Stop();

                    // Reset Visibility of related controls;
                    howToWizard.ResetRelatedControls();

                    // Stop animating
                    howToWizard = null;
                    wizardBorder.DataContext = null;

                    return;
                }

                // For example, a height of 30 becomes 10 and then 0 (not -10), which the check
                // above then catches.
                wizardBorder.Height = Math.Max(0, wizardBorder.Height - (double)20);
            } else {
                // Exact equality is reached because the grow step clamps to WizardHeight with
                // Math.Min. For instance, if WizardHeight were 150, the heights run 20, 40, ...,
                // 140, 150.
                if (wizardBorder.Height == UltraGauge.Help.HowToWizard.WizardHeight) {
                    animationTimer.Interval = TimeSpan.FromMilliseconds(500);
                    howToWizard.AnimateRelatedControls();
                    return;
                }

                wizardBorder.Height = Math.Min(UltraGauge.Help.HowToWizard.WizardHeight, wizardBorder.Height + 20);
            }
        }

        /// <summary>
        /// Starts a wizard, first tearing down any wizard already showing so its related controls
        /// are reset. The panel then starts growing at 100 ms per tick. Any exception is shown in a
        /// message box with its stack trace.
        /// </summary>
        void StartWizard(UltraGauge.Help.HowToWizard model) {
            try {
                if (howToWizard != null) {
                    animationTimer.Stop();

                    // Reset Visibility of related controls;
                    howToWizard.ResetRelatedControls();

                    // Stop animating
                    howToWizard = null;
                    wizardBorder.DataContext = null;
                }

                // false makes the tick handler grow the panel rather than shrink it.
                isStatusVisible = false;
                howToWizard = model;
                wizardBorder.DataContext = howToWizard;
                animationTimer.Interval = TimeSpan.FromMilliseconds(100);
                animationTimer.Start();
            } catch (Exception ex) {
                MessageBox.Show(StringTable.Get(127490) + ex.Message + StringTable.Get(127516) + ex.StackTrace);
            }
        }


        /// <summary>
        /// Does not hide the panel directly. It restores the 100 ms interval (the panel may be
        /// ticking at 500 ms while fully open) and flips the flag, so the next ticks shrink the
        /// panel and then release the wizard.
        /// </summary>
        void OnWizardCloseClick(object sender, RoutedEventArgs e) {
            try {
                animationTimer.Interval = TimeSpan.FromMilliseconds(100);
                isStatusVisible = true;
            } catch (Exception ex) {
                MessageBox.Show(StringTable.Get(127522) + ex.Message + StringTable.Get(127548) + ex.StackTrace);
            }
        }

        /// <summary>
        /// The step buttons do nothing when no wizard is active, because the tick handler sets
        /// howToWizard to null after closing.
        /// </summary>
        void OnWizardStartClick(object sender, RoutedEventArgs e) {
            try {
                if (howToWizard == null) return;
                howToWizard.GoToStart();
            } catch (Exception ex) {
                MessageBox.Show(StringTable.Get(127554) + ex.Message + StringTable.Get(127580) + ex.StackTrace);
            }
        }

        void OnWizardPreviousClick(object sender, RoutedEventArgs e) {
            try {
                if (howToWizard == null) return;
                howToWizard.GoToPreviousStep();
            } catch (Exception ex) {
                MessageBox.Show(StringTable.Get(127586) + ex.Message + StringTable.Get(127612) + ex.StackTrace);
            }
        }

        void OnWizardNextClick(object sender, RoutedEventArgs e) {
            try {
                if (howToWizard == null) return;
                howToWizard.GoToNextStep();
            } catch (Exception ex) {
                MessageBox.Show(StringTable.Get(127618) + ex.Message + StringTable.Get(127644) + ex.StackTrace);
            }
        }

        void OnWizardEndClick(object sender, RoutedEventArgs e) {
            try {
                if (howToWizard == null) return;
                howToWizard.GoToEnd();
            } catch (Exception ex) {
                MessageBox.Show(StringTable.Get(127650) + ex.Message + StringTable.Get(127676) + ex.StackTrace);
            }
        }

        #endregion

        #region Analysis Stuff

        /// <summary>
        /// Refreshes both analysis tabs once analysis is initialised. Marking the event handled
        /// stops SelectionChanged, a routed event, from reaching handlers further up the tree.
        /// </summary>
        void OnAnalysisTabSelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (isAnalysisInitialized) {
                    // Selection changed for the input logger
                    {
                        RefreshAnalysisTabs();
                    }
                }

                e.Handled = true;
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(127682) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Updates both analysis tabs for the logger chosen in each tab's input combo. A tab is
        /// skipped when there is no project or logger, its analysis is not initialised, or nothing
        /// is selected. Tab 0 always refreshes when those hold; tab 1 also needs the logger's GPS X
        /// and Y columns.
        /// </summary>
        void RefreshAnalysisTabs() {
            for (int i = 0; i < 2; i++) {
                AnalysisTabInfo tabInfo = analysisTabs[i];

                // Analysis Initialized?
                if (project != null && project.DataLoggerList != null && project.DataLoggerList.Count > 0 && tabInfo.analysisInitialized && tabInfo.inputComboBox.SelectedIndex >= 0) {

                    // store the original index of this combo box
                    tabInfo.inputComboBox.Tag = tabInfo.inputComboBox.SelectedIndex;

                    DataProfile logger = project.DataLoggerList[tabInfo.inputComboBox.SelectedIndex];

                    // second tab needs GPS columns
                    if (i == 1) {
                        // For the second tab, a missing GPS column in either axis ends the
                        // refresh: this is the last pass of the loop, so break and return both
                        // leave the method.
                        if (logger.GpsYColumnIndex == -1) break;
                        if (logger.GpsXColumnIndex == -1) return;
                    }

                    PopulateColumnCheckBoxes(tabInfo);

                    // Display in lap combobox
                    tabInfo.lapComboBox.ItemsSource = tabInfo.InputsLapMap[logger.DataFilename];

                    // update slider range for this logger
                    UpdateSliderRange(tabInfo, logger);

                    // Display level/color
                    project.ChartManager.UpdateChartColors();

                    // update plot and map cursor to new file
                    project.ChartManager.Charts[i].MapChart.MoveMarker(0, project.ChartManager.RefLogger, logger, GetSelectedLapIndices(i));
                    // All three charts of the tab move their markers to position 0 for the newly
                    // selected logger and its selected laps.
                    project.ChartManager.Charts[i].PlotChart.MoveMarker(0, project.ChartManager.RefLogger, logger, GetSelectedLapIndices(i));
                    project.ChartManager.Charts[i].LineChart.MoveMarker(0, project.ChartManager.RefLogger, logger, GetSelectedLapIndices(i));
                }
            }
        }

        /// <summary>
        /// Pauses media and playback before showing help, so nothing keeps playing behind the help
        /// topic.
        /// </summary>
        private void OnShowHelpClick(object sender, RoutedEventArgs e) {
            PauseMedia();

            PausePlayback();

            ShowHelpTopic(StringTable.Get(127750));
        }

        // Scrubbing With Slider
        void OnMediaSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // try-catch-finally starts here
            try {

                // Moves the markers of all three charts on the active tab to the slider value.
                // When the first logger is synced and auto-save is checked, it also turns that
                // value into a video position in milliseconds and assigns it to MediaPosition.
                if (isAnalysisInitialized) {

                    AnalysisTabInfo InputTabInfo = analysisTabs[selectedAnalysisIndex];
                    // The selected combo item is cast to DataProfile, so the input combo's items
                    // must be DataProfile objects.
                    DataProfile inputLogger = (DataProfile)InputTabInfo.inputComboBox.SelectedItem;

                    project.ChartManager.Charts[selectedAnalysisIndex].LineChart.MoveMarker(((Slider)sender).Value, project.ChartManager.RefLogger, inputLogger, project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[inputLogger.DataFilename]);
                    project.ChartManager.Charts[selectedAnalysisIndex].MapChart.MoveMarker(((Slider)sender).Value, project.ChartManager.RefLogger, inputLogger, project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[inputLogger.DataFilename]);
                    project.ChartManager.Charts[selectedAnalysisIndex].PlotChart.MoveMarker(((Slider)sender).Value, project.ChartManager.RefLogger, inputLogger, project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[inputLogger.DataFilename]);

                    // Only for times
                    if (project.DataLoggerList[0].Synced) {

                        if (autoSaveCheckBox.IsChecked == true) {

                            DataProfile outputLogger = project.ChartManager.RefLogger;
                            double time = 0;

                            double dataTime = ((Slider)sender).Value;

                            // Lap indexes                     
                            List<int> lapIndexes = project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[inputLogger.DataFilename];
                            // No selected laps means the video position goes to 0.
                            if (lapIndexes.Count == 0) time = 0;

                            // first tab accumulates the input file's lap times
                            else if ((Chart.ChartType)selectedAnalysisIndex == Chart.ChartType.TimeChart) {

                                // Walks the selected laps, adding up their lap times until the sum
                                // passes the slider value. lapOffsetTime is then the time into the
                                // lap where that happens. For example, with laps [2,3,4] of 60, 62
                                // and 61 s and a value of 100: after lap 2 the sum is 60 and
                                // lapIndex is 1; during lap 3 the offset is 100 - 60 = 40 and the
                                // sum becomes 122, which is past 100, so the loop stops at lap 3
                                // with a 40 s offset.
                                double sumTime = 0;
                                int lapIndex = 0;
                                double lapOffsetTime = 0;
                                foreach (int i in lapIndexes) {
                                    lapOffsetTime = dataTime - sumTime;
                                    sumTime += inputLogger.GetLapTime(i);

                                    if (sumTime > dataTime) break;
                                    lapIndex++;
                                }

                                // check it
                                if (lapIndex >= lapIndexes.Count) lapIndex = lapIndexes.Count - 1;
                                // The data time at the first row of the chosen lap plus the
                                // offset, mapped through the logger's video sync and converted
                                // from seconds to milliseconds.
                                time = inputLogger.GetDataValueAtRowIndex(inputLogger.GetLapOffset(lapIndexes[lapIndex]), inputLogger.TimeColumnIndex);
                                time = time + lapOffsetTime;
                                time = (inputLogger.GetVideoTimeFromData(time)) * 1000;
                            }

                            // scale against fastest lap in reference file
                            else {
                                // Here the slider runs in units of the reference file's fastest
                                // lap time. sameResultLap is the position in lapIndexes and
                                // lapOffset is the time into that lap. For example, with a fastest
                                // lap of 50 s and a value of 120: sameResultLap is 2 and lapOffset
                                // is 20, so referenceTime is the fastest lap's start time plus 20
                                // s.
                                double fastestLapTime = outputLogger.GetLapTime(outputLogger.FastestLap);
                                int sameResultLap = (int)Math.Floor(dataTime / fastestLapTime);

                                int outputRow = 0;

                                int inputStartRow = 0;
                                int outputStartRow = 0;
                                // A value exactly at the end of the last selected lap uses the
                                // last row of the fastest reference lap, so
                                // lapIndexes[sameResultLap] is not read out of range.
                                if (sameResultLap == lapIndexes.Count) {
                                    // Last row of the fastest reference lap: its start row plus
                                    // its row count minus one.
                                    outputStartRow = outputLogger.GetLapOffset(outputLogger.FastestLap) + outputLogger.GetLapRowCount(outputLogger.FastestLap) - 1;
                                    inputStartRow = lapIndexes[lapIndexes.Count - 1];
                                    outputRow = Chart.GetReferenceRow(inputLogger, inputStartRow, outputLogger, outputStartRow);
                                }
                                else {
                                    inputStartRow = lapIndexes[sameResultLap];
                                    double lapOffset = dataTime - fastestLapTime * sameResultLap;
                                    double referenceTime = outputLogger.GetDataValueAtRowIndex(outputLogger.GetLapOffset(outputLogger.FastestLap), outputLogger.TimeColumnIndex) + lapOffset;
                                    outputStartRow = outputLogger.GetRowIndexFromTime(referenceTime);
                                    // Chart.GetReferenceRow turns the reference row into a row of
                                    // the input logger, and the time is read from that row below.
                                    outputRow = Chart.GetReferenceRow(inputLogger, inputStartRow, outputLogger, outputStartRow);
                                }

                                time = inputLogger.GetDataValueAtRowIndex(outputRow, inputLogger.TimeColumnIndex);

                                // we want EVERYTHING in milliseconds
                                time = inputLogger.GetVideoTimeFromData(time) * 1000;
                            }

                            // MediaPosition receives milliseconds in both branches.
                            MediaPosition = time;
                        }
                    }
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(127790) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            } finally {
                // Marked handled in finally, so the event is consumed even when the calculation
                // throws.
                if (e != null) e.Handled = true;
            }
        }

        /// <summary>
        /// While the slider is dragged, mouse-move handling on the active tab's three charts is
        /// turned off, so mouse movement over a chart cannot move the markers the slider is
        /// driving. OnSliderDragCompleted turns it back on.
        /// </summary>
        void OnSliderDragStarted2(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            try {
                if (isAnalysisInitialized) {
                    project.ChartManager.Charts[selectedAnalysisIndex].MapChart.DisableMouseMove();
                    project.ChartManager.Charts[selectedAnalysisIndex].LineChart.DisableMouseMove();
                    project.ChartManager.Charts[selectedAnalysisIndex].PlotChart.DisableMouseMove();
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(127854) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        void OnSliderDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            try {
                if (isAnalysisInitialized) {
                    project.ChartManager.Charts[selectedAnalysisIndex].MapChart.EnableMouseMove();
                    project.ChartManager.Charts[selectedAnalysisIndex].LineChart.EnableMouseMove();
                    project.ChartManager.Charts[selectedAnalysisIndex].PlotChart.EnableMouseMove();
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(127946) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        void OnChartGraphToggled(object sender, RoutedEventArgs e) {
            try {
                // Skipped while inActionStack is raised: when an undo or redo changes the check
                // box, this handler fires but must not push a new action.
                if (isAnalysisInitialized && !inActionStack) {
                    CheckBox check = (CheckBox)sender;

                    // The check box's Tag must hold the lap number as a boxed int, or the cast
                    // throws and the error is reported.
                    int lap = (int)check.Tag;

                    // do the action and add to action stack
                    ChartGraphToggleAction action = new ChartGraphToggleAction(this, (Chart.ChartType)selectedAnalysisIndex, analysisTabs[selectedAnalysisIndex], lap);
                    action.Do();
                    AddAction(action);
                }
            } catch (Exception ex) {
                Trace.WriteLine(StringTable.Get(128042) + ex);
                System.Windows.Forms.MessageBox.Show(StringTable.Get(128086) + ex.Message);
            }
        }

        /// <summary>
        /// Lap check boxes follow the same pattern: a click by the user becomes a RemoveLapAction
        /// that is done and pushed, and a change made by an action is ignored.
        /// </summary>
        void OnLapToggled(object sender, RoutedEventArgs e) {
            try {
                if (isAnalysisInitialized) {
                    AnalysisTabInfo InputTabInfo = analysisTabs[selectedAnalysisIndex];

                    if (!inActionStack) {
                        CheckBox check = (CheckBox)sender;
                        int lap = (int)check.Tag;
                        RemoveLapAction action = new RemoveLapAction(this, (Chart.ChartType)selectedAnalysisIndex, InputTabInfo, lap);
                        action.Do();
                        AddAction(action);
                    }
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(128130) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes one lap from the tab's charts. The map and plot charts drop it from one graph
        /// each, named by a string-table entry, while the line chart drops it from every graph in
        /// the category. Only the line chart is refreshed here.
        /// </summary>
        void RemoveLapFromGraphs(int TabSelection, string graphCategory, int lap) {
            MapChart mapChart = project.ChartManager.Charts[TabSelection].MapChart;
            PlotChart plotChart = project.ChartManager.Charts[TabSelection].PlotChart;
            LineChart lineChart = project.ChartManager.Charts[TabSelection].LineChart;
            DataProfile RefLogger = project.ChartManager.RefLogger;
            mapChart.RemoveLapFromGraph(StringTable.Get(128178), RefLogger, graphCategory, lap);
            plotChart.RemoveLapFromGraph(StringTable.Get(128188), RefLogger, graphCategory, lap);
            lineChart.RemoveLapFromAllGraphs(graphCategory, RefLogger, lap);
            lineChart.Refresh();
        }

        /// <summary>
        /// Removes every lap of a category from the tab's charts and, unlike RemoveLapFromGraphs,
        /// refreshes all three.
        /// </summary>
        void RemoveAllLapsFromGraphs(int TabSelection, string graphCategory) {
            MapChart mapChart = project.ChartManager.Charts[TabSelection].MapChart;
            PlotChart plotChart = project.ChartManager.Charts[TabSelection].PlotChart;
            LineChart lineChart = project.ChartManager.Charts[TabSelection].LineChart;

            // Plot and Map
            mapChart.RemoveAllLapsFromGraph(StringTable.Get(128204), graphCategory);
            plotChart.RemoveAllLapsFromGraph(StringTable.Get(128214), graphCategory);
            lineChart.RemoveAllLapsFromAllGraphs(graphCategory);
            mapChart.Refresh();
            plotChart.Refresh();
            lineChart.Refresh();
        }

        /// <summary>
        /// Two captions act as select-all and clear-all, and the track and G-meter boxes take their
        /// graph off the map and plot charts. Any other caption is the column name, which is added
        /// as a graph against the input's time column for the selected laps.
        /// </summary>
        void OnGraphColumnToggled(object sender, RoutedEventArgs e) {
            try {
                if (isAnalysisInitialized) {

                    // any check in tab is comparison
                    CheckBox check = (CheckBox)sender;
                    AnalysisTabInfo TabInfo = analysisTabs[selectedAnalysisIndex];

                    // no X value?
                    if (TabInfo.columnComboBox.SelectedIndex < 0 || TabInfo.inputComboBox.SelectedIndex < 0) {
                        // Nothing is done until both an X column and an input logger are chosen.
                        return;
                    }

                    // Fill graph
                    if (check.Content.ToString() == StringTable.Get(128230)) {
                        SelectAllGraphs(TabInfo);
                    }
                    // Blank graph
                    else if (check.Content.ToString() == StringTable.Get(128244)) {
                        ClearAllGraphs(TabInfo);
                    }
                    else if (check.Content.ToString() == Constants.TRACK_DATA_TYPE_NAME) {
                        // The track and G-meter boxes are keyed by the input logger's file name,
                        // so only the graph from that logger is removed.
                        OnRemoveChartGraph(project.ChartManager.Charts[selectedAnalysisIndex].MapChart, Strings.Get("ui.chart.gps"), project.DataLoggerList[TabInfo.inputComboBox.SelectedIndex].DataFilename);
                    }
                    else if (check.Content.ToString() == Constants.G_METER_DATA_TYPE_NAME) {
                        OnRemoveChartGraph(project.ChartManager.Charts[selectedAnalysisIndex].PlotChart, Strings.Get("ui.chart.gmeter"), project.DataLoggerList[TabInfo.inputComboBox.SelectedIndex].DataFilename);
                    }
                    else {
                        // Any other caption is a column name. The selected laps are read now, so
                        // the new graph covers exactly the laps checked at this moment.
                        List<int> lapIndices = GetSelectedLapIndices(selectedAnalysisIndex);

                        // Fetch input data log
                        DataProfile inputLogger = project.DataLoggerList[TabInfo.inputComboBox.SelectedIndex];
                        // No reference logger is passed, so the graph is drawn from the input
                        // logger alone.
                        DataProfile refLogger = null;

                        // Compare with this X
                        string graph = check.Content.ToString();

                        // Add the action. The action in turn will toggle the graph
                        AddGraphAction action = new AddGraphAction(this, project.ChartManager.Charts[selectedAnalysisIndex].LineChart, project.ChartManager.Charts[selectedAnalysisIndex].LineChart.WindowsFormsHost
                            , inputLogger
                            , refLogger

                            , TabInfo.inputComboBox.SelectedIndex
                            , inputLogger.TimeColumnIndex

                            , graph
                            , null
                            , lapIndices

                        );
                        // The action is done before it is pushed, so the undo stack only gets
                        // actions that have already run.
                        action.Do();
                        AddAction(action);
                    }
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(128276) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// The clicked check box is passed on to HandleGraphCheckBox, and any failure is shown in a
        /// message box and traced.
        /// </summary>
        void OnGraphCheckBoxClick(object sender, RoutedEventArgs e) {
            try {
                if (isAnalysisInitialized) {
                    CheckBox _check = (CheckBox)sender;
                    HandleGraphCheckBox(_check);
                }
            } catch (Exception ex) {
                System.Windows.Forms.MessageBox.Show(StringTable.Get(128324) + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }


        #endregion
    }
}
