/*
 * Holds a project's time chart and distance chart, each made of a GPS map, a G-meter plot, a line
 * chart and a map from data file name to the laps shown for that file. AddInput, UpdateInput and
 * RemoveInput keep all four parts in step as loggers are added, changed or dropped, and each of
 * them re-picks the reference logger whose track the charts align to. Serialize writes a
 * ChartSettings element with one Chart element per chart, and DeSerialize reads that layout back,
 * optionally renaming data files. Each chart's array index is the integer value of its
 * Chart.ChartType.
 */
#region Using directives

using System;
using System.Collections.Generic;
using UltraGauge.Property;
using System.Xml.XPath;
using System.Xml;
using UltraGauge.Resources;

#endregion

namespace UltraGauge
{
    public class ChartManager
    {
        public ChartInfo[] Charts
        {
            get { return charts; }
            set { charts = value; }
        }
        private ChartInfo[] charts;
        /// <summary>
        /// Groups the three charts of one chart type with the laps chosen per logger; each key is a
        /// logger's DataFilename and each value lists lap numbers.
        /// </summary>
        public class ChartInfo
        {
            public ChartInfo(Chart.ChartType chartType)
            {
                MapChart = new MapChart(chartType);
                PlotChart = new PlotChart(chartType);
                LineChart = new LineChart(chartType);
                InputsLapMap = new Dictionary<string, List<int>>();
            }

            public MapChart MapChart
            {
                get { return mapChart; }
                set { mapChart = value; }
            }
            private MapChart mapChart;

            public PlotChart PlotChart
            {
                get { return plotChart; }
                set { plotChart = value; }
            }
            private PlotChart plotChart;

            public LineChart LineChart
            {
                get { return lineChart; }
                set { lineChart = value; }
            }
            private LineChart lineChart;

            public Dictionary<string, List<int>> InputsLapMap
            {
                get { return inputsLapMap; }
                set { inputsLapMap = value; }
            }
            private Dictionary<string, List<int>> inputsLapMap;
        }

        /// <summary>
        /// One dataloggers X,Y Gps data in charts is mapped to another dataloggers X,Y to align
        /// the tracks for running on the same track at different times.
        /// </summary>
        public DataProfile RefLogger
        {
            get {   return refLogger;   }
            set { refLogger = value;    }
        }
        private DataProfile refLogger;

        /// <summary>
        /// Element names and chart Type values that Serialize writes and DeSerialize matches when
        /// reading.
        /// </summary>
        private const string strChartSettings = "ChartSettings";
        private const string strChartTab = "ChartTab";
        private const string strCharts = "Charts";
        private const string strChart = "Chart";
        private const string strInput = "Input";
        private const string strInputs = "Inputs";
        private const string strLap = "Lap";
        private const string strLaps = "Laps";
        private const string strDistance = "Distance";
        private const string strTime = "Time";
        private const string strNumber = "Number";
        private const string strFilename = "Filename";
        private const string strType = "Type";
        private Project project;

        public ChartManager(Project project)
        {
            // Index 0 holds the time chart and index 1 the distance chart, and the rest of the
            // class indexes Charts by casting Chart.ChartType, so those enum values must equal 0
            // and 1.
            Charts = new ChartInfo[2];
            Charts[0] = new ChartInfo(Chart.ChartType.TimeChart);
            Charts[1] = new ChartInfo(Chart.ChartType.DistanceChart);
            this.project = project;
        }

        /// <summary>
        /// Both charts are created before DeSerialize, because it writes into Charts by index; the
        /// empty rename map keeps file names as saved, and false selects a full load rather than a
        /// template load.
        /// </summary>
        public ChartManager(Project project, XPathNavigator chartNode)
        {
            Charts = new ChartInfo[2];
            Charts[0] = new ChartInfo(Chart.ChartType.TimeChart);
            Charts[1] = new ChartInfo(Chart.ChartType.DistanceChart);
            this.project = project;
            DeSerialize(project, chartNode, new Dictionary<string, string>(), false);
        }

        /// <summary>
        /// Adds a logger to both charts, showing only its fastest lap. A second call with the same
        /// DataFilename throws from Dictionary.Add, whereas UpdateInput overwrites the entry.
        /// </summary>
        public void AddInput(DataProfile logger)
        {
            // Chosen before anything is graphed, so if the new logger is already in the project's
            // list and is the first one with GPS XY data, it becomes the reference for its own
            // graphs.
            FindRefLogger();

            for (int chartIndex = 0; chartIndex < 2; chartIndex++)
            {
                // Get the laps for this input.
                List<int> laps = new List<int>();
                laps.Add(logger.FastestLap);

                // Add the mapping for selected laps for this logger.
                Charts[chartIndex].InputsLapMap.Add(logger.DataFilename, laps);

                // The distance chart needs GPS XY data.
                if (chartIndex == (int)Chart.ChartType.DistanceChart && !logger.HasGpsXYData)
                {
                    // Returning here instead of continuing works because the distance chart is the
                    // last pass. The lap entry added above stays in place, so a logger without GPS
                    // XY data is listed in the distance chart's lap map but gets no graphs there.
                    return;
                }

                // Every graph receives the logger's position in the project's list, the same value
                // UpdateChartColors passes when it re-colors graphs.
                Charts[chartIndex].MapChart.AddGraph(logger, RefLogger, Strings.Get("ui.chart.gps"), null,
                    project.DataLoggerList.IndexOf(logger), logger.GpsXColumnIndex, logger.GpsYColumnIndex, laps);

                Charts[chartIndex].PlotChart.AddGraph(logger, RefLogger, Strings.Get("ui.chart.gmeter"), null,
                    project.DataLoggerList.IndexOf(logger), logger.LatGColumnIndex, logger.AccelGColumnIndex, laps);

                // Always graph the measured distance data.
                DataProfileManager.DataType distTraveledDataType = new DataProfileManager.DataType(
                    Strings.Get("ui.graph.distance"), Strings.Get("ui.graph.measured"), true);
                // The column mapped to measured distance; this is the only series a line chart
                // gets when it has no graphs yet.
                int senseIndex = logger.GetMappedColumnIndex(distTraveledDataType);
                int refIndex;
                // The X column depends on the chart: the time chart uses this logger's
                // elapsed-time column, while the distance chart uses a column index taken from the
                // reference logger's distance data.
                if (chartIndex == (int)Chart.ChartType.TimeChart)
                {
                    refIndex = logger.GetColumnIndex(Strings.Get("column.elapsedtime"));
                    if (refIndex == -1)
                    { // If the ElapsedTime column isn't mapped use the "TimeColumn".
                        refIndex = logger.TimeColumnIndex;
                    }
                }
                else
                {
                    refIndex = project.ChartManager.RefLogger.GetColumnIndex(Strings.Get("column.distance"));
                }

                List<DataProfileManager.DataType> dataTypes = Charts[chartIndex].LineChart.FindUniqueDataTypes();
                if (dataTypes.Count == 0)
                { // This is the first logger being added.
                    Charts[chartIndex].LineChart.AddGraph(logger, project.ChartManager.RefLogger,
                        distTraveledDataType.Name, distTraveledDataType.Category, project.DataLoggerList.IndexOf(logger),
                        refIndex, senseIndex, laps);
                }
                else
                { // A logger already exists, graph all the data types in this chart to the new logger.
                    int senseIndex2;
                    foreach (DataProfileManager.DataType dataType in dataTypes)
                    {
                        // Each existing data type is looked up in this logger's own column
                        // mapping, so the new logger shows the same series as the loggers already
                        // charted.
                        senseIndex2 = logger.GetMappedColumnIndex(dataType);
                        Charts[chartIndex].LineChart.AddGraph(logger, project.ChartManager.RefLogger,
                            dataType.Name, dataType.Category, project.DataLoggerList.IndexOf(logger),
                            refIndex, senseIndex2, laps);
                    }
                }
                Charts[chartIndex].LineChart.ResetScaleToDefault();
            }
        }

        /// <summary>
        /// index selects the chart, 0 for time and 1 for distance. The graph is found by the
        /// localized GPS series name together with the data file name, the pair AddInput used to
        /// create it.
        /// </summary>
        public bool IsMapGraphed(string inputFileName, int index)
        {
            if (Charts[index].MapChart.FindGraph(Strings.Get("ui.chart.gps"), inputFileName) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsPlotGraphed(string inputFileName, int index)
        {
            if (Charts[index].PlotChart.FindGraph(Strings.Get("ui.chart.gmeter"), inputFileName) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// dataType is the series name given to LineChart.AddGraph, such as the localized
        /// measured-distance name.
        /// </summary>
        public bool IsGraphed(string inputFileName, string dataType, int index)
        {
            if (Charts[index].LineChart.FindGraph(dataType, inputFileName) != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the first logger in project order that has GPS XY data. If none has it, RefLogger
        /// is not cleared and keeps its earlier value.
        /// </summary>
        private void FindRefLogger()
        {
            foreach (DataProfile logger in project.DataLoggerList)
            {
                if (logger.HasGpsXYData)
                {
                    RefLogger = logger;
                    break;
                }
            }
        }

        /// <summary>
        /// Reapplies a changed logger to both charts. Unlike Add, the indexer adds or replaces the
        /// lap entry without throwing, and it resets the selection to the fastest lap alone,
        /// dropping any other laps chosen for that file.
        /// </summary>
        public void UpdateInput(DataProfile logger)
        {
            FindRefLogger();

            for (int chartIndex = 0; chartIndex < 2; chartIndex++)
            {
                // Get the laps for this input.
                List<int> laps = new List<int>();
                laps.Add(logger.FastestLap);

                // Add the mapping for selected laps for this logger.
                Charts[chartIndex].InputsLapMap[logger.DataFilename] = laps;

                Charts[chartIndex].MapChart.UpdateAllGraphs(logger, project.ChartManager.RefLogger, project.DataLoggerList.IndexOf(logger));
                Charts[chartIndex].PlotChart.UpdateAllGraphs(logger, project.ChartManager.RefLogger, project.DataLoggerList.IndexOf(logger));

                // Update all the graphs with the fastest lap for this Input.
                Charts[chartIndex].LineChart.UpdateAllGraphs(logger, project.ChartManager.RefLogger, project.DataLoggerList.IndexOf(logger));
            }
        }

        /// <summary>
        /// Dictionary.Remove returns false for a file name that is not in a lap map; it does not
        /// throw.
        /// </summary>
        public void RemoveInput(DataProfile logger)
        {
            for (int chartIndex = 0; chartIndex < 2; chartIndex++)
            {
                Charts[chartIndex].InputsLapMap.Remove(logger.DataFilename);
                Charts[chartIndex].MapChart.RemoveGraph(Strings.Get("ui.chart.gps"), logger.DataFilename);
                Charts[chartIndex].PlotChart.RemoveGraph(Strings.Get("ui.chart.gmeter"), logger.DataFilename);
                Charts[chartIndex].LineChart.RemoveAllGraphs(logger.DataFilename);
            }

            if (project.DataLoggerList != null)
            { // Pick the reference logger again and re-align the distance chart to it.
                FindRefLogger();

                // Only the distance chart is re-aligned, because only it takes X values from the
                // reference logger; the time chart uses each logger's own time column.
                Charts[(int)Chart.ChartType.DistanceChart].MapChart.ChangeReferenceLogger(RefLogger, project);
                Charts[(int)Chart.ChartType.DistanceChart].PlotChart.ChangeReferenceLogger(RefLogger, project);
                Charts[(int)Chart.ChartType.DistanceChart].LineChart.ChangeReferenceLogger(RefLogger, project);
            }
        }

        /// <summary>
        /// Re-colors the chart GPS traces, G-Meter traces and Distance data for all loggers with the current Options selections.
        /// </summary>
        public void UpdateChartColors()
        {
            for (int chartIndex = 0; chartIndex < 2; chartIndex++)
            {
                // i is the logger's position in the project list, the value AddInput and
                // UpdateInput pass as the graph index.
                for (int i = 0; i < project.DataLoggerList.Count; i++)
                {
                    Charts[chartIndex].MapChart.UpdateGraphColor(project.DataLoggerList[i], i);
                    Charts[chartIndex].PlotChart.UpdateGraphColor(project.DataLoggerList[i], i);
                    Charts[chartIndex].LineChart.UpdateGraphColor(project.DataLoggerList[i], i);
                }
                // After all the colors are updated, refresh the background colors.
                Charts[chartIndex].MapChart.Refresh();
                Charts[chartIndex].PlotChart.Refresh();
                Charts[chartIndex].LineChart.Refresh();
            }
        }

        /// <summary>
        /// Reads the layout that Serialize writes. chartNode must be the ChartSettings element,
        /// because Chart elements are selected directly beneath it. dataProfileMap maps saved data
        /// file names to current ones, and names missing from it are used as saved.
        /// </summary>
        public void DeSerialize(Project project, XPathNavigator chartNode, Dictionary<string, string> dataProfileMap, bool isTemplate)
        {
            // Get the Reference Datalogger if there are any loggers.
            if (project.DataLoggerList.Count > 0)
            {
                FindRefLogger();
            }

            XPathNodeIterator charts = chartNode.Select(strChart);
            while (charts.MoveNext())
            {
                XPathNavigator chart = charts.Current;
                string chartType = XMLTools.GetRequiredStringAttribute(chart, XMLTags.strType);

                int chartIndex;
                // Any other Type value, including an unrecognised one, is loaded into the distance
                // chart.
                if (chartType == strTime)
                {
                    chartIndex = (int)Chart.ChartType.TimeChart;
                }
                else
                {
                    chartIndex = (int)Chart.ChartType.DistanceChart;
                }

                // Load the Input <=> Lap map for this chart.
                XPathNodeIterator inputs = chart.Select(strInputs + "/" + strInput);
                while (inputs.MoveNext())
                {
                    XPathNavigator input = inputs.Current;
                    string inputFileName = XMLTools.GetRequiredStringAttribute(input, XMLTags.strFileName);
                    List<int> laps = new List<int>();
                    XPathNodeIterator inputLaps = input.Select(strLaps + "/" + strLap);
                    while (inputLaps.MoveNext())
                    {
                        XPathNavigator inputLap = inputLaps.Current;
                        int lap = XMLTools.GetRequiredInt32Attribute(inputLap, XMLTags.strNumber);
                        laps.Add(lap);
                    }
                    // A lap list is stored under the renamed file name when a mapping exists.
                    // Dictionary.Add throws if a file name appears twice in one chart or is
                    // already in the map.
                    if (dataProfileMap.ContainsKey(inputFileName))
                    {
                        Charts[chartIndex].InputsLapMap.Add(dataProfileMap[inputFileName], laps);
                    }
                    else
                    {
                        Charts[chartIndex].InputsLapMap.Add(inputFileName, laps);
                    }
                }

                // Deserialize the MapChart, PlotChart and LineChart
                XPathNodeIterator chartChildren = chart.Select(strCharts + "/*");
                while (chartChildren.MoveNext())
                {
                    XPathNavigator childChart = chartChildren.Current;
                    string chartName = XMLTools.GetRequiredStringAttribute(childChart, XMLTags.strName);
                    // Each child chart is chosen by its Name attribute, and elements with any
                    // other name are skipped.
                    switch (chartName)
                    {
                        case "MapChart":
                            // The template path receives neither the rename map nor the lap map.
                            if (isTemplate)
                            {
                                Charts[chartIndex].MapChart.DeserializeTemplate(project, childChart);
                            }
                            else
                            {
                                Charts[chartIndex].MapChart.Deserialize(project, childChart, dataProfileMap, Charts[chartIndex].InputsLapMap);
                            }
                            Charts[chartIndex].MapChart.ConfigureAxes();
                            break;

                        case "PlotChart":
                            if (isTemplate)
                            {
                                Charts[chartIndex].PlotChart.DeserializeTemplate(project, childChart);
                            }
                            else
                            {
                                Charts[chartIndex].PlotChart.Deserialize(project, childChart, dataProfileMap, Charts[chartIndex].InputsLapMap);
                            }
                            Charts[chartIndex].PlotChart.ConfigureAxes();
                            break;

                        case "LineChart":
                            if (isTemplate)
                            {
                                Charts[chartIndex].LineChart.DeserializeTemplate(project, childChart);
                            }
                            else
                            {
                                Charts[chartIndex].LineChart.Deserialize(project, childChart,
                                    dataProfileMap, Charts[chartIndex].InputsLapMap);
                            }
                            Charts[chartIndex].LineChart.ConfigureAxes();
                            // Of the three charts, only the line chart also has its scale reset
                            // after loading, just as AddInput does after adding graphs.
                            Charts[chartIndex].LineChart.ResetScaleToDefault();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a ChartSettings element under projectNode, writing the time chart first and the
        /// distance chart second, in the layout DeSerialize reads back.
        /// </summary>
        public void Serialize(XmlDocument xmlDoc, XmlElement projectNode, bool isTemplate)
        {
            XmlElement chartSettingsNode = XMLTools.AddSubNode(xmlDoc, projectNode, strChartSettings);

            for (int chartIndex = 0; chartIndex < 2; chartIndex++)
            {
                ChartInfo chartInfo = Charts[chartIndex];
                XmlElement chartNode = XMLTools.AddSubNode(xmlDoc, chartSettingsNode, strChart);

                // DeSerialize compares this Type value with the time value to choose the chart
                // index.
                if (chartIndex == (int)Chart.ChartType.TimeChart)
                {
                    XMLTools.AddAttribute(xmlDoc, chartNode, XMLTags.strType, strTime);
                }
                else
                {
                    XMLTools.AddAttribute(xmlDoc, chartNode, XMLTags.strType, strDistance);
                }

                XmlElement inputsChartNode = XMLTools.AddSubNode(xmlDoc, chartNode, strInputs);
                // Templates still get an Inputs element, but it is empty, so loading a template
                // adds no lap entries.
                if (!isTemplate)
                { // Templates don't serialize the input information.
                    // Save each input with its laps.
                    foreach (KeyValuePair<string, List<int>> pair in chartInfo.InputsLapMap)
                    {
                        XmlElement inputNode = XMLTools.AddSubNode(xmlDoc, inputsChartNode, strInput);
                        XMLTools.AddAttribute(xmlDoc, inputNode, XMLTags.strFileName, pair.Key);
                        XmlElement inputLaps = XMLTools.AddSubNode(xmlDoc, inputNode, strLaps);
                        foreach (int lap in pair.Value)
                        {
                            XmlElement lapNode = XMLTools.AddSubNode(xmlDoc, inputLaps, strLap);
                            XMLTools.AddAttribute(xmlDoc, lapNode, XMLTags.strNumber, lap);
                        }
                    }
                }

                // Serialize the MapChart, PlotChart and LineChart xml into the Charts node.
                XmlElement chartsNode = XMLTools.AddSubNode(xmlDoc, chartNode, strCharts);
                // The three charts write themselves into the shared Charts element, and
                // DeSerialize dispatches on each child's Name attribute.
                chartInfo.MapChart.Serialize(project, xmlDoc, chartsNode, isTemplate);
                chartInfo.PlotChart.Serialize(project, xmlDoc, chartsNode, isTemplate);
                chartInfo.LineChart.Serialize(project, xmlDoc, chartsNode, isTemplate);
            }
        }
    }
}
