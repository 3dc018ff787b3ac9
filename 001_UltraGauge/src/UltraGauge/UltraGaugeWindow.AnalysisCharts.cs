/*
 * Connects the window's two analysis tabs to the chart manager's line, map and plot charts.
 * InitializeProjectAnalysisComponents builds one AnalysisTabInfo per tab, and analysisTabs[i] is
 * always paired with ChartManager.Charts[i] through selectedAnalysisIndex. ReloadAnalysisTabs
 * places the chart hosts and hooks their events, builds lap check boxes for every logger, and
 * refreshes the tabs. Checking a column box adds a graph, either directly or through an undoable
 * action. The ZedGraph zoom handlers copy the new axis ranges into the chart's stored zoom and
 * record an action, but only while inActionStack is false. Lap selections live as check boxes in
 * each tab's InputsLapMap and as index lists in the chart manager, and SaveLapSelections copies
 * the check boxes into those lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using UltraGauge.Actions.MainWindowActions;
using UltraGauge.Hosting;
using ChartZoomActions;
using System.Windows.Forms.Integration;
using ZedGraph;
using MessageBox = System.Windows.Forms.MessageBox;
using UltraGauge.Resources;

namespace UltraGauge
{
    /// <summary>
    /// Interaction logic for the analysis charts of UltraGaugeWindow.xaml
    /// </summary>
    public partial class UltraGaugeWindow : Window, IActionHandler, INotifyPropertyChanged, IGaugeResizeHandler
    {
        #region Events
        /// <summary>
        /// Handles the resize event for a chart host.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnWFSizeChangedEventHandler(object sender, SizeChangedEventArgs e)
        {
            // Marks the routed SizeChanged event as handled so ordinary handlers on the parent
            // elements do not also run for a chart host resize. Any exception is shown in a
            // message box, and its stack trace is written to the trace output.
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("bfeedff" + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        /// Called when [size changed event handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnGroupBoxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Group box resizes are stopped the same way as host resizes, with the same
            // message-box-and-trace reporting if setting the flag fails.
            try
            {
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(("agfjgfdg") + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
                   
        /// <summary>
        /// Called when [layout update event handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnGroupBoxLayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when Windows layout update event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnChartHostLayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [child changed event handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ChildChangedEventArgs"/> instance containing the event data.</param>
        private void OnChartHostChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when [plot chart zoom event handler].
        /// </summary>
        /// <param name="sender">The current zed graph control.</param>
        /// <param name="oldState">The old state of the chart before it was changed.</param>
        /// <param name="newState">The new state of the chart while it was chagned.</param>
        public void PlotChartZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
                    try
            {

            // While inActionStack is set, the handler does nothing, so a zoom change made in that
            // state is neither copied into the chart nor recorded by AddAction.
            if (!inActionStack)
            {
                var graphControl = sender;
                // The chart is chosen by selectedAnalysisIndex, not by the sender; the sender only
                // supplies the pane whose axis scales are read.
                var customPlotChart = project.ChartManager.Charts[selectedAnalysisIndex].PlotChart;
                // The snapshot is taken before the scales are copied in, so the action gets the
                // bounds from before this zoom or pan alongside the updated Zoom.
                var oldZoomInfo = new Chart.ZoomInfo(customPlotChart.Zoom);

                if (customPlotChart.Zoom != null)
                {
                    // Copies the pane's current X and Y axis ranges, as ZedGraph left them after
                    // the zoom or pan, into the chart's stored zoom.
                    customPlotChart.Zoom.minX = graphControl.GraphPane.XAxis.Scale.Min;
                    customPlotChart.Zoom.maxX = graphControl.GraphPane.XAxis.Scale.Max;
                    customPlotChart.Zoom.minY = graphControl.GraphPane.YAxis.Scale.Min;
                    customPlotChart.Zoom.maxY = graphControl.GraphPane.YAxis.Scale.Max;

                    // Only a real zoom, not a pan, has its aspect ratio corrected before the
                    // bounds are applied.
                    if (newState.Type == ZoomState.StateType.Zoom)
                    {
                        customPlotChart.CorrectAspectRatio();
                    }

                    customPlotChart.SetGraphBounds(-1e20, 1e20, 1000);
                    // The action is built from the updated Zoom plus the earlier snapshot and
                    // pushed onto the action list only after the bounds are set.
                    var action = new ChartZoomAction(this, graphControl, customPlotChart,
                        customPlotChart.Zoom, oldZoomInfo);
                    AddAction(action);

                    // Marker, axes and aspect ratio are refreshed after recording, so a pan also
                    // gets its aspect ratio corrected here.
                    customPlotChart.ResizeMarker();
                    customPlotChart.ConfigureAxes();
                    customPlotChart.CorrectAspectRatio();
                }

            }
            }
            catch (Exception ex)
            {
                // Catching here keeps a failure in the plot zoom path from propagating back into
                // the ZedGraph control; it is reported and traced instead.
                MessageBox.Show(("sdfsadfsdf") + ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        /// Called when [map chart zoom event handler].
        /// </summary>
        /// <param name="sender">The current zed graph control.</param>
        /// <param name="oldState">The old state of the chart before it was changed.</param>
        /// <param name="newState">The new state of the chart while it was chagned.</param>
        public void MapChartZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            // Follows the same steps as the plot handler, but without a try/catch, without
            // ConfigureAxes and without the final aspect-ratio pass. The old zoom is only
            // snapshotted once Zoom is known to be non-null.
            if (!inActionStack)
            {
                var graphControl = sender;
                var customMapChart = project.ChartManager.Charts[selectedAnalysisIndex].MapChart;

                if (customMapChart.Zoom != null)
                {
                    var oldZoomInfo = new Chart.ZoomInfo(customMapChart.Zoom);
                    customMapChart.Zoom.minX = graphControl.GraphPane.XAxis.Scale.Min;
                    customMapChart.Zoom.maxX = graphControl.GraphPane.XAxis.Scale.Max;
                    customMapChart.Zoom.minY = graphControl.GraphPane.YAxis.Scale.Min;
                    customMapChart.Zoom.maxY = graphControl.GraphPane.YAxis.Scale.Max;

                    if (newState.Type == ZoomState.StateType.Zoom)
                    {
                        customMapChart.CorrectAspectRatio();
                    }

                    customMapChart.SetGraphBounds(-1e20, 1e20, 1000);
                    var action = new ChartZoomAction(this, graphControl, customMapChart,
                        customMapChart.Zoom, oldZoomInfo);
                    AddAction(action);
                    customMapChart.ResizeMarker();
                }
            }
        }

        /// <summary>
        /// Inserts the checked laps into the map, plot and line charts of the active tab.
        /// </summary>
        /// <param name="ti">Tab info</param>
        /// <param name="dataLogger">The data logger.</param>
        /// <param name="refDataLogger">The reference data logger.</param>
        /// <param name="lapsList">List of Laps Checked</param>
        private void InsertLapIntoCharts(AnalysisTabInfo ti, DataProfile dataLogger, DataProfile refDataLogger, List<int> lapsList)
        {
            // The map graph uses the GPS X and Y columns and the plot graph uses the LatG and
            // AccelG columns, both with a null reference logger; only the line chart below
            // receives refDataLogger.
            project.ChartManager.Charts[selectedAnalysisIndex].MapChart.InsertLapIntoGraph(dataLogger, null, null, Strings.Get("ui.chart.gps"), ti.inputComboBox.SelectedIndex, dataLogger.GpsXColumnIndex, dataLogger.GpsYColumnIndex, lapsList);

            project.ChartManager.Charts[selectedAnalysisIndex].PlotChart.InsertLapIntoGraph(dataLogger, null, null, Strings.Get("ui.chart.gmeter"), ti.inputComboBox.SelectedIndex,
                                                                dataLogger.LatGColumnIndex,
                                                                dataLogger.AccelGColumnIndex, lapsList);
            // selectedAnalysisIndex doubles as the chart type. On the TimeChart tab the line chart
            // is indexed by the brake column, and when GetColumnIndex returns -1 it falls back to
            // the time column. The other tab uses the distance column.
            if ((Chart.ChartType)selectedAnalysisIndex == Chart.ChartType.TimeChart)
            {
                int yAxisIndex = dataLogger.GetColumnIndex(Constants.BRAKE_DATA_TYPE_NAME);
                if (yAxisIndex == -1)
                {
                    yAxisIndex = dataLogger.TimeColumnIndex;
                }
                project.ChartManager.Charts[selectedAnalysisIndex].LineChart.InsertLapIntoGraph(dataLogger, refDataLogger, ti.inputComboBox.SelectedIndex, yAxisIndex, lapsList);
            }
            else
            {
                project.ChartManager.Charts[selectedAnalysisIndex].LineChart.InsertLapIntoGraph(dataLogger, refDataLogger, ti.inputComboBox.SelectedIndex, dataLogger.GetColumnIndex(Constants.DISTANCE_DATA_TYPE_NAME), lapsList);

            }
        }

        /// <summary>
        ///  Removes the chart hosts from the analysis groups and disables both grids.
        /// </summary>
        private void ClearChartHosts()
        {
            // Clears the hosts from both tabs, not only the selected one, so HookChartEvents can
            // place them again later.
            for (int i = 0; i < 2; i++)
            {
                var ti = analysisTabs[i];

                ti.ChartGroupBox.Content = null;
                ti.MapGroupBox.Content = null;
                ti.PlotGroupBox.Content = null;
            }

            // Both analysis grids are disabled together with the hosts being removed.
            RootGrid.IsEnabled = false;
            SecondGrid.IsEnabled = false;
        }

        /// <summary>
        /// Shortcut to add a new chart
        /// </summary>
        private void HandleGraphCheckBox(CheckBox graphCheckBox)
        {
            AnalysisTabInfo ti = analysisTabs[selectedAnalysisIndex];
            // With no input selected there is no logger to graph, so the check is ignored.
            if( ti.inputComboBox.SelectedIndex < 0)
            {
                return;
            }
            // The two fixed boxes at the top of the list are recognised by their content text.
            // They go to the map or plot chart, which add their graph directly without an undo
            // action.
            if (graphCheckBox.Content.ToString() == Constants.TRACK_DATA_TYPE_NAME)
            {
                // Map Chart
                AddMapGraph(ti);
                return;
            }

            if (graphCheckBox.Content.ToString() == Constants.G_METER_DATA_TYPE_NAME)
            {
                // GMeter Chart
                AddPlotGraph(ti);
                return;
            }

            // Normal Chart 
            var lapList = GetSelectedLapIndices(selectedAnalysisIndex);
            var dataLogger = project.DataLoggerList[ti.inputComboBox.SelectedIndex];
            var refDataLogger = project.ChartManager.RefLogger;

            // Content holds the column name set in PopulateColumnCheckBoxes, so it casts straight
            // back to a string.
            String columnName = (String)graphCheckBox.Content;

            int xAxisIndex;

            // Chooses the same x-axis column as InsertLapIntoCharts: brake, falling back to time
            // on -1, for the TimeChart tab, and distance otherwise. The distance index is passed
            // on with no fallback.
            if ((Chart.ChartType)selectedAnalysisIndex == Chart.ChartType.TimeChart)
            {
                xAxisIndex = dataLogger.GetColumnIndex(Constants.BRAKE_DATA_TYPE_NAME);
                if (xAxisIndex == -1)
                {
                    xAxisIndex = dataLogger.TimeColumnIndex;
                }
            }
            else
            {
                xAxisIndex = dataLogger.GetColumnIndex(Constants.DISTANCE_DATA_TYPE_NAME);
            }

            // dataType stays null when the column has no mapping; otherwise it is the mapped data
            // type's Category.
            string dataType = null;
            var columnMapping = dataLogger.GetColumnMapping(columnName);
            if (columnMapping != null)
            {
                dataType = columnMapping.DataType.Category;
            }

            // The action runs immediately through Do and is then pushed with AddAction, so the
            // graph already exists when it is recorded.
            var action = new AddGraphAction(this, project.ChartManager.Charts[selectedAnalysisIndex].LineChart, project.ChartManager.Charts[selectedAnalysisIndex].LineChart.WindowsFormsHost, dataLogger, refDataLogger, ti.inputComboBox.SelectedIndex, xAxisIndex, columnName, dataType, lapList);
            action.Do();
            this.AddAction(action);
        }

        /// <summary>
        /// Handles Plot Chart Check box
        /// </summary>
        private void AddPlotGraph(AnalysisTabInfo ti)
        {
            // Adds the G-meter graph for the checked laps straight to the plot chart, with no
            // reference logger and no action recorded.
            List<int> lapList = GetSelectedLapIndices(selectedAnalysisIndex);
            DataProfile dataLogger = project.DataLoggerList[ti.inputComboBox.SelectedIndex];

            DataProfile refDataLogger = null;

            project.ChartManager.Charts[selectedAnalysisIndex].PlotChart.AddGraph(dataLogger, refDataLogger, Strings.Get("ui.chart.gmeter"), null, ti.inputComboBox.SelectedIndex, dataLogger.LatGColumnIndex, dataLogger.AccelGColumnIndex, lapList);
        }

        /// <summary>
        /// Handles Map Chart
        /// </summary>
        private void AddMapGraph(AnalysisTabInfo ti)
        {
            // Adds the GPS track for the checked laps straight to the map chart, with no reference
            // logger and no action recorded.
            var lapList = GetSelectedLapIndices(selectedAnalysisIndex);
            DataProfile dataLogger = project.DataLoggerList[ti.inputComboBox.SelectedIndex];
            DataProfile refDataLogger =  null;
            
            project.ChartManager.Charts[selectedAnalysisIndex].MapChart.AddGraph(dataLogger, refDataLogger, Strings.Get("ui.chart.gps"), null, ti.inputComboBox.SelectedIndex, dataLogger.GpsXColumnIndex, dataLogger.GpsYColumnIndex, lapList);
        }

        /// <summary>
        /// Fills the column combo box with one check box per graphable data type of the selected input.
        /// </summary>
        /// <param name="ti">Tab info</param>
        private void PopulateColumnCheckBoxes(AnalysisTabInfo ti)
        {
            // Returns without touching the column list when no input is selected.
            if (ti.inputComboBox.SelectedIndex < 0)
            {
                return;
            }

            DataProfile dataLogger = (DataProfile)ti.inputComboBox.SelectedItem;
            // Leaves the last LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length columns out of the
            // scan. For example, 20 columns with 3 such names scan indices 0 to 16.
            int columnCount = dataLogger.DataColumns.Count - DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length;
            List<CheckBox> checkBoxList = new List<CheckBox>();
            List<DataProfileManager.DataType> addedDataTypes = new List<DataProfileManager.DataType>();

            // Index 0 is always the track box and index 1 the G-meter box. Each starts checked
            // only if the chart manager already graphs this file on this tab.
            checkBoxList.Add(new CheckBox { Content = Constants.TRACK_DATA_TYPE_NAME });
            checkBoxList[0].IsChecked = project.ChartManager.IsMapGraphed(((DataProfile)ti.inputComboBox.SelectedItem).DataFilename, analysisTabs.IndexOf(ti));
            checkBoxList.Add(new CheckBox { Content = Constants.G_METER_DATA_TYPE_NAME });
            checkBoxList[1].IsChecked = project.ChartManager.IsPlotGraphed(((DataProfile)ti.inputComboBox.SelectedItem).DataFilename, analysisTabs.IndexOf(ti));

            for (int i = 0; i < columnCount; i++)
            {
                ColumnMappingItem item = new ColumnMappingItem();
                item.mapping = dataLogger.GetColumnMapping(dataLogger.ColumnNames[i]);
                // Unmapped columns are skipped. A column is also skipped when MatchesDataType
                // holds for a type already added, so several columns of one data type yield a
                // single box named after the first of them.
                if (item.mapping != null && !addedDataTypes.Exists(item.MatchesDataType))
                {
                    addedDataTypes.Add(item.mapping.DataType);
                    CheckBox cb = new CheckBox { Content = dataLogger.ColumnNames[i] };
                    // Checked state is looked up by the mapped data type's name, not by the column
                    // name.
                    if (project.ChartManager.IsGraphed(((DataProfile)ti.inputComboBox.SelectedItem).DataFilename, item.mapping.DataType.Name, analysisTabs.IndexOf(ti)))
                    {
                        cb.IsChecked = true;
                    }
                    checkBoxList.Add(cb);
                }
            }

            // Replaces the whole item list each time and points the selection at the track box.
            ti.columnComboBox.ItemsSource = checkBoxList;
            ti.columnComboBox.SelectedIndex = 0;

            foreach (CheckBox cb in checkBoxList)
            {
                // Checked goes to OnGraphCheckBoxClick and Unchecked to OnGraphColumnToggled.
                // Removing the handler first keeps a single Checked subscription per box.
                cb.Checked -= OnGraphCheckBoxClick;
                cb.Checked += OnGraphCheckBoxClick;
                cb.Unchecked += OnGraphColumnToggled;
            }
        }

        /// <summary>
        /// Sets the slider range to the total time of the checked laps.
        /// </summary>
        /// <param name="ti">Tab info</param>
        /// <param name="dataLogger">The selected data logger.</param>
        private void UpdateSliderRange(AnalysisTabInfo ti, DataProfile dataLogger)
        {
            // On the TimeChart tab the range is the sum of the checked laps' times. The all-laps
            // and fastest-lap boxes carry negative Tags and are skipped. For example, checked laps
            // of 92.5 s and 95 s give a maximum of 187.5.
            double totalTime = 0;
            if ((Chart.ChartType)selectedAnalysisIndex == Chart.ChartType.TimeChart)
            {
                foreach (CheckBox item in ti.lapComboBox.Items)
                {
                    int lapIndex = (int)item.Tag;
                    if (item.IsChecked == true && lapIndex >= 0)
                    {
                        totalTime += dataLogger.GetLapTime(lapIndex);
                    }
                }
            }
            else if (project.ChartManager.RefLogger != null)
            {
                // On the other tab the range is the reference logger's fastest lap time multiplied
                // by the number of laps stored for this file in Charts[1]'s lap map. For example,
                // 90 s and 3 laps give 270.
                totalTime = project.ChartManager.RefLogger.GetLapTime(project.ChartManager.RefLogger.FastestLap) * project.ChartManager.Charts[1].InputsLapMap[dataLogger.DataFilename].Count;
            }

            // A zero total, as with no checked laps or no reference logger, leaves a placeholder 0
            // to 100 range and disables the slider.
            if (totalTime == 0)
            {
                ti.slider.Minimum = 0;
                ti.slider.Maximum = 100;
                ti.slider.Value = ti.slider.Minimum;
                ti.slider.IsEnabled = false;
                return;
            }

            // Each new range also sends the slider back to its start.
            ti.slider.Minimum = 0;
            ti.slider.Maximum = totalTime;
            ti.slider.Value = ti.slider.Minimum;
            ti.slider.IsEnabled = true;
        }

        /// <summary>
        /// Called when the line chart control is resized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnLineChartResized(object sender, EventArgs e)
        {
            // After a resize the scale returns to its default and the marker is resized. The
            // marker is then moved back to the slider's position, using the selected input's laps
            // from the chart manager's map.
            LineChart lineChart = project.ChartManager.Charts[selectedAnalysisIndex].LineChart;
            lineChart.ResetScaleToDefault();
            lineChart.ResizeMarker();

            DataProfile logger = (DataProfile)analysisTabs[selectedAnalysisIndex].inputComboBox.SelectedItem;
            lineChart.MoveMarker(analysisTabs[selectedAnalysisIndex].slider.Value, project.ChartManager.RefLogger, logger, project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[logger.DataFilename]);
        }

        /// <summary>
        /// Done when LINECHART LineChart's Zoom or Pan is Changed
        /// </summary>
        /// <param name="sender">LineChart Graph's ZedControl</param>
        /// <param name="oldState">Old State of Pan or Zoom</param>
        /// <param name="newState">New state of Pan or Zoom</param>
        public void ZoomEventHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            // do not check the type of zoom, the user can use both to graph the data
            if (!inActionStack)
            {
                // The action is created and pushed first. Then the line chart's bounds and axes
                // are refit and the marker is resized and moved back to the slider position.
                ZoomChartAction action =
                    new ZoomChartAction(this, sender);
                this.AddAction(action);

                LineChart filterLineChart = project.ChartManager.Charts[selectedAnalysisIndex].LineChart;
                filterLineChart.SetGraphBounds(-1e20, 1e20, 1000);
                filterLineChart.ConfigureAxes();
                filterLineChart.ResizeMarker();

                DataProfile logger = (DataProfile)analysisTabs[selectedAnalysisIndex].inputComboBox.SelectedItem;
                filterLineChart.MoveMarker(analysisTabs[selectedAnalysisIndex].slider.Value, project.ChartManager.RefLogger, logger, project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[logger.DataFilename]);
            }
        }
        #endregion

        #region Private metods

        /// <summary>
        /// Resets the analysis tabs to their default values.
        /// </summary>
        private void ReloadAnalysisTabs()
        {

            // With no project or no loggers, both tabs lose their hosts and have their selections
            // cleared.
            if(project == null || project.DataLoggerList == null || project.DataLoggerList.Count == 0)
            {
                for (int i = 0; i < 2; i++)
                {
                    ResetAnalysisTabs();
                }
            }
            else
            {
                // Hosts and handlers are wired only when exactly one logger exists, so reloads
                // with more loggers do not subscribe again.
                if(project.DataLoggerList.Count == 1)
                {
                    HookChartEvents();
                }

                // PopulateLapCheckBoxes only fills tabs that HookChartEvents marked
                // analysisInitialized, so the hookup above must come first. Both inputs are then
                // set to the first logger before the refresh.
                PopulateLapCheckBoxes();
                analysisTabs[0].inputComboBox.SelectedIndex = 0;
                analysisTabs[1].inputComboBox.SelectedIndex = 0;
                RefreshAnalysisTabs();
            }

            if (project == null)
            {
                return;
            }

            // Whenever a project exists, both tabs' line charts get their scales reset, even if
            // there are no loggers.
            for (int i = 0; i < 2; i++)
            {
                project.ChartManager.Charts[i].LineChart.ResetScaleToDefault();
            }
        }

        /// <summary>
        /// Hooks the chart host events and places the chart hosts into the analysis groups.
        /// </summary>
        private void HookChartEvents()
        {
            // Tab i receives the hosts of Charts[i]. Only the line host gets a LayoutUpdated
            // handler, and only the line chart control handles Resize; map and plot react to
            // ZoomEvent through their own handlers.
            for (int i = 0; i < 2; i++)
            {
                var ti = analysisTabs[i];
                if (project != null)
                {
                    project.ChartManager.Charts[i].LineChart.WindowsFormsHost.SizeChanged += OnWFSizeChangedEventHandler;
                    project.ChartManager.Charts[i].LineChart.WindowsFormsHost.ChildChanged += OnChartHostChildChanged;
                    project.ChartManager.Charts[i].LineChart.WindowsFormsHost.LayoutUpdated += OnChartHostLayoutUpdated;

                    project.ChartManager.Charts[i].MapChart.WindowsFormsHost.SizeChanged += OnWFSizeChangedEventHandler;
                    project.ChartManager.Charts[i].MapChart.WindowsFormsHost.ChildChanged += OnChartHostChildChanged;

                    project.ChartManager.Charts[i].PlotChart.WindowsFormsHost.SizeChanged += OnWFSizeChangedEventHandler;
                    project.ChartManager.Charts[i].PlotChart.WindowsFormsHost.ChildChanged += OnChartHostChildChanged;

                    ti.ChartGroupBox.Content = project.ChartManager.Charts[i].LineChart.WindowsFormsHost;
                    ti.MapGroupBox.Content = project.ChartManager.Charts[i].MapChart.WindowsFormsHost;
                    ti.PlotGroupBox.Content = project.ChartManager.Charts[i].PlotChart.WindowsFormsHost;

                    project.ChartManager.Charts[i].LineChart.ChartControl.ZoomEvent += ZoomEventHandler;
                    project.ChartManager.Charts[i].LineChart.ChartControl.Resize += OnLineChartResized;

                    project.ChartManager.Charts[i].MapChart.ChartControl.ZoomEvent += MapChartZoomEventHandler;
                    project.ChartManager.Charts[i].PlotChart.ChartControl.ZoomEvent += PlotChartZoomEventHandler;

                    // This flag is what PopulateLapCheckBoxes checks before building lap boxes for
                    // the tab.
                    ti.analysisInitialized = true;
                }
            }
        }

        /// <summary>
        /// Method called to Reset Analysis Section Viewables
        /// </summary>
        private void ResetAnalysisTabs()
        {
            // Removes the hosts from the group boxes and clears every combo box selection with -1.
            // Event subscriptions on the hosts are left in place.
            for (int i = 0; i < 2; i++)
            {
                var ti = analysisTabs[i];
                ti.ChartGroupBox.Content = null;
                ti.MapGroupBox.Content = null;
                ti.PlotGroupBox.Content = null;
                ti.inputComboBox.SelectedIndex = -1;
                ti.columnComboBox.SelectedIndex = -1;
                ti.lapComboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Each call appends two entries: the first tab's controls at index 0 and the second's at
        /// index 1, matching ChartManager.Charts and selectedAnalysisIndex. Only the first tab's
        /// map and plot boxes get LayoutUpdated handlers, and inActionStack ends up false so zoom
        /// changes are recorded.
        /// </summary>
        private void InitializeProjectAnalysisComponents()
        {
            AnalysisTabInfo ti = new AnalysisTabInfo();
            ti.MainGrid = this.RootGrid;
            ti.ChartGroupBox = this.FirstChartGroupBox;
            ti.ChartGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ti.MapGroupBox = this.FirstMapGroupBox;
            ti.MapGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ti.MapGroupBox.LayoutUpdated += OnGroupBoxLayoutUpdated;
            ti.PlotGroupBox = this.FirstPlotGroupBox;
            ti.PlotGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ti.PlotGroupBox.LayoutUpdated += OnGroupBoxLayoutUpdated;
            ti.inputComboBox = this.FirstInputComboBox;
            ti.columnComboBox = this.FirstColumnComboBox;
            ti.lapComboBox = this.FirstLapComboBox;
            ti.slider = this.FirstSlider;
            ti.InputsLapMap = new Dictionary<string, List<CheckBox>>();
            this.analysisTabs.Add(ti);

            ti = new AnalysisTabInfo();
            ti.MainGrid = this.SecondGrid;
            ti.ChartGroupBox = this.SecondChartGroupBox;
            ti.ChartGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ti.MapGroupBox = this.SecondMapGroupBox;
            ti.MapGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ti.PlotGroupBox = this.SecondPlotGroupBox;
            ti.PlotGroupBox.SizeChanged += OnGroupBoxSizeChanged;
            ti.inputComboBox = this.SecondInputComboBox;
            ti.columnComboBox = this.SecondColumnComboBox;
            ti.lapComboBox = this.SecondLapComboBox;
            ti.slider = this.SecondSlider;
            ti.InputsLapMap = new Dictionary<string, List<CheckBox>>();
            this.analysisTabs.Add(ti);
            inActionStack = false;
        }

        /// <summary>
        /// Stores the checked laps of every input of the active tab in the chart manager.
        /// </summary>
        private void SaveLapSelections()
        {
            // Copies each input's checked lap Tags into the chart's lap map, skipping the all-laps
            // and fastest-lap boxes by their negative Tags. For example, checked laps 1 and 3
            // store [0, 2].
            AnalysisTabInfo ti = analysisTabs[selectedAnalysisIndex];
            foreach (KeyValuePair<string, List<CheckBox>> set in ti.InputsLapMap)
            {
                var activeLaps = new List<int>();
                foreach (CheckBox item in set.Value)
                {
                    var index = (int)item.Tag;
                    if (index>=0 && item.IsChecked == true)
                    {
                        activeLaps.Add(index);
                    }
                }
                // The indexer replaces any earlier list for the file and adds the key if it is
                // missing.
                project.ChartManager.Charts[selectedAnalysisIndex].InputsLapMap[set.Key] = activeLaps;
            }
        }

        /// <summary>
        /// Formats the time of a given lap as minutes and seconds.
        /// </summary>
        /// <param name="_lapTime">Lap Time</param>
        /// <returns>Time of the lap as minutes and seconds</returns>
        private static String FormatLapTime(double _lapTime)
        {
            // A negative time gets NEGATIVE_TIME_SIGN and is then formatted by its magnitude. For
            // example, 125.3 gives 2, TIME_SEPARATOR, then 5.3 through TIME_FORMAT; -65 gives the
            // sign, 1, the separator and 5.
            double time = _lapTime;
            string sum = "";
            if (time < 0)
            {
                sum = Constants.NEGATIVE_TIME_SIGN;
                time *= -1;
            }

            sum += Math.Truncate(time / 60) + Constants.TIME_SEPARATOR;
            sum += String.Format(Constants.TIME_FORMAT, time % 60);
            return sum;
        }


        /// <summary>
        /// Builds the lap check boxes of every input for each initialized tab.
        /// </summary>
        private void PopulateLapCheckBoxes()
        {

            // Every logger gets lap boxes on the first tab. The break skips the second tab for any
            // logger lacking either GPS column index.
            foreach (DataProfile logger in project.DataLoggerList)
            {

                for (int i = 0; i < 2; ++i)
                {
                    if (i == 1
                       && ((logger.GpsYColumnIndex == -1
                       || logger.GpsXColumnIndex == -1)))
                        break;

                    var ti = analysisTabs[i];
                    if (ti.analysisInitialized)
                    {
                        var chartInfo = project.ChartManager.Charts[i];

                        List<CheckBox> newCheckBoxList = new List<CheckBox>();
                        newCheckBoxList.Clear();
                        // The first two entries are the all-laps box (Tag -1) and the fastest-lap
                        // box (Tag -2). Lap boxes follow with zero-based Tags, which is why
                        // GetSelectedLapIndices starts at 2 and other readers skip negative Tags.
                        newCheckBoxList.Add(new CheckBox { Content = Constants.ALL_LAPS_CHKBOX_LABEL, Tag = -1 });
                        newCheckBoxList.Add(new CheckBox
                        {
                            Content = Constants.FASTEST_LAP_CHKBOX_LABEL,
                            Tag = -2,
                            IsChecked = false
                        });
                        bool allChecked = true;
                        int lap = 1;
                        for (int j = 0; j < logger.LapCount; ++j)
                        {
                            // Labels count from one, while Tags and GetLapTime use the zero-based
                            // index. For example, j = 0 gives the label for lap 1 and Tag 0.
                            CheckBox cb = new CheckBox { Content = Constants.LAP_CHKBOX_LABEL + lap + " " + FormatLapTime(logger.GetLapTime(lap - 1)), Tag = lap - 1 };
                            newCheckBoxList.Add(cb);
                            // Restores checks from the chart manager's saved laps for this file.
                            // The fastest box is checked only if the fastest lap is among them,
                            // and the all box only if every lap is, which includes a logger with
                            // zero laps.
                            if (chartInfo.InputsLapMap[logger.DataFilename].Contains(j))
                            {
                                cb.IsChecked = true;
                                if (j == logger.FastestLap)
                                {
                                    newCheckBoxList[1].IsChecked = true;
                                }
                            }
                            else
                            {
                                allChecked = false;
                            }
                            lap++;
                        }

                        if (allChecked)
                        {
                            newCheckBoxList[0].IsChecked = true;
                        }

                        // Index 1 is the fastest-lap box.
                        ti.lapComboBox.SelectedIndex = 1;

                        // Handlers are attached after IsChecked is restored, so restoring the
                        // saved state raises no Checked events into them.
                        foreach (var item in newCheckBoxList)
                        {
                            item.Checked += OnChartGraphToggled;
                            item.Unchecked += OnLapToggled;
                        }

                        // Put the the List in the Activ Dictionary
                        if (!ti.InputsLapMap.ContainsKey(logger.DataFilename))
                        {
                            // The new list replaces any earlier boxes for the file, so the old
                            // boxes no longer appear in the map.
                            ti.InputsLapMap.Add(logger.DataFilename, newCheckBoxList);
                        }
                        else
                        {
                            ti.InputsLapMap[logger.DataFilename] = newCheckBoxList;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a List of Lap that is been checked
        /// </summary>
        /// <param name="index">Index of Tab</param>
        /// <returns>a List of Lap that is Checked</returns>
        private List<int> GetSelectedLapIndices(int index)
        {
            // Requires the selected input's file to already have an entry in InputsLapMap. Indices
            // 0 and 1 are skipped, and the Tags of checked lap boxes come back in list order; for
            // example, laps 2 and 4 checked give [1, 3].
            AnalysisTabInfo tabInfo = analysisTabs[index];
            var logger = project.DataLoggerList[tabInfo.inputComboBox.SelectedIndex];
            var lapsCheckbox = tabInfo.InputsLapMap[logger.DataFilename];
            var activeLaps = new List<int>();

            for (int i = 2; i < lapsCheckbox.Count; ++i)
            {
                if (lapsCheckbox[i].IsChecked == true)
                {
                    activeLaps.Add((int)lapsCheckbox[i].Tag);
                }
            }

            return activeLaps;
        }
        #endregion
    }
}
