using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms.Integration;
using SD = System.Drawing;

using ZedGraph;

namespace UltraGauge
{
    /// <summary>
    /// Base of the analysis charts: one ZedGraph control holding a graph per logger and graph name,
    /// with one curve per lap. The WPF host of the control is only made when it is first asked for,
    /// so the chart itself holds no WPF object.
    /// </summary>
    public abstract class Chart
    {
        /// <summary>
        /// The chart set a chart belongs to; the numbers are the ChartManager slots. A difference in
        /// time chart is the time chart.
        /// </summary>
        public enum ChartType
        {
            TimeChart = 0,
            DistanceChart = 1,
            DifferenceInTime = TimeChart
        }

        /// <summary>
        /// The visible region asked for, in axis units. A region with no width or height means
        /// "show all the data".
        /// </summary>
        public class ZoomInfo
        {
            public double minX;
            public double maxX;
            public double minY;
            public double maxY;

            public ZoomInfo()
            {
            }

            public ZoomInfo(ZoomInfo other)
            {
                minX = other.minX;
                maxX = other.maxX;
                minY = other.minY;
                maxY = other.maxY;
            }
        }

        /// <summary>
        /// One graph: a logger's data of one graph name in one pane, with a curve for each lap.
        /// </summary>
        public class GraphInfo
        {
            public DataProfile logger;
            public GraphPane pane;
            public string graphName;
            public string category;
            public int xColumn;
            public int yColumn;
            public Dictionary<int, CurveItem> curveItems = new Dictionary<int, CurveItem>();
            public EllipseObj marker;
        }

        private const string ChartNodeName = "Chart";
        private const string GraphNodeName = "Graph";
        // Marker diameter in pixels; ResizeMarker keeps it that size at any zoom.
        private const float MarkerPixelSize = 10;

        protected ZedGraphControl z1;
        protected List<GraphInfo> graphList = new List<GraphInfo>();
        protected SD.Color[] lineColors = new SD.Color[] {
            SD.Color.Blue, SD.Color.Red, SD.Color.Green, SD.Color.DarkOrange, SD.Color.Purple, SD.Color.Teal,
            SD.Color.Brown, SD.Color.Magenta, SD.Color.Olive, SD.Color.Navy, SD.Color.Crimson, SD.Color.DarkCyan };

        private ChartType chartType;
        private ZoomInfo zoom;
        // Kept as object so loading this class needs no WPF assembly.
        private object windowsFormsHost;

        protected Chart(ChartType chartType)
        {
            this.chartType = chartType;
            zoom = new ZoomInfo();
            z1 = new ZedGraphControl();
            z1.GraphPane.Title.IsVisible = false;
            z1.GraphPane.Legend.IsVisible = false;
        }

        protected int MarkerIndex { get; set; }

        public ChartType Type
        {
            get { return chartType; }
        }

        public ZoomInfo Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }

        public ZedGraphControl ChartControl
        {
            get { return z1; }
        }

        public WindowsFormsHost WindowsFormsHost
        {
            get
            {
                if (windowsFormsHost == null)
                {
                    WindowsFormsHost host = new WindowsFormsHost();
                    host.Child = z1;
                    windowsFormsHost = host;
                }
                return (WindowsFormsHost)windowsFormsHost;
            }
        }

        #region Overridables

        public abstract void ParseGraph(Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList);

        public abstract void AddChartAttributes(XmlDocument xmldoc, XmlElement node);

        public abstract void ConfigureAxes();

        /// <summary>
        /// A template graph names no input; the subclasses add what they need to rebuild it.
        /// </summary>
        public virtual void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, string name, string category)
        {
        }

        public virtual void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, GraphInfo gi)
        {
            XMLTools.AddAttribute(xmldoc, node, XMLTags.strFileName, gi.logger.DataFilename);
        }

        /// <summary>
        /// Returns 1 when the lap's curve was removed, -1 when the graph or lap is not shown.
        /// </summary>
        public virtual int RemoveLapFromGraph(string graphName, DataProfile refLogger, string inputName, int lap)
        {
            GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null || !gi.curveItems.ContainsKey(lap))
                return -1;
            gi.pane.CurveList.Remove(gi.curveItems[lap]);
            gi.curveItems.Remove(lap);
            return 1;
        }

        /// <summary>
        /// Removes every lap curve but keeps the graph, so laps can be inserted again. Returns the
        /// number of curves removed, or -1 when the graph is not shown.
        /// </summary>
        public virtual int RemoveAllLapsFromGraph(string graphName, string inputName)
        {
            GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null)
                return -1;
            int removed = gi.curveItems.Count;
            RemoveCurves(gi);
            return removed;
        }

        public virtual GraphInfo RemoveGraph(string graphName, string inputName)
        {
            GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null)
                return null;
            RemoveCurves(gi);
            if (gi.marker != null)
                gi.pane.GraphObjList.Remove(gi.marker);
            graphList.Remove(gi);
            return gi;
        }

        /// <summary>
        /// Graphs into the control's first pane. Returns the color index, or -1 when nothing was
        /// added.
        /// </summary>
        public virtual int AddGraph(DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            return AddGraph(logger, refLogger, z1.GraphPane, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList);
        }

        /// <summary>
        /// Adds curves for the laps the graph does not show yet. Returns the index of the last curve
        /// in the pane, or -1 when the graph is not shown.
        /// </summary>
        public virtual int InsertLapIntoGraph(DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            GraphInfo gi = FindGraph(graphName, logger.DataFilename);
            if (gi == null)
                return -1;
            foreach (int lap in lapList)
            {
                if (!gi.curveItems.ContainsKey(lap))
                    AddCurve(gi, lap, colorIndex);
            }
            return gi.pane.CurveList.Count - 1;
        }

        public virtual void Refresh()
        {
            z1.Refresh();
        }

        /// <summary>
        /// Rebuilds the graph's curves from the logger's data, showing its fastest lap.
        /// </summary>
        protected virtual void UpdateGraph(GraphInfo gi, DataProfile logger, DataProfile refLogger, int loggerIndex)
        {
            gi.logger = logger;
            RemoveCurves(gi);
            AddCurve(gi, logger.FastestLap, loggerIndex);
        }

        /// <summary>
        /// The rows of the laps in order; a time X axis counts from the start of each lap so laps
        /// lie over each other.
        /// </summary>
        protected virtual FilteredPointList BuildFilteredPointList(DataProfile logger, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            int count = 0;
            foreach (int lap in lapList)
            {
                count += logger.GetLapRowCount(lap);
            }

            double[] x = new double[count];
            double[] y = new double[count];
            int index = 0;
            foreach (int lap in lapList)
            {
                int rowOffset = logger.GetLapOffset(lap);
                int totalRows = rowOffset + logger.GetLapRowCount(lap);
                double startX = LapStartX(logger, xColumnIndex, lap);
                for (int row = rowOffset; row < totalRows; row++, index++)
                {
                    x[index] = logger.GetDataValueAtRowIndex(row, xColumnIndex) - startX;
                    y[index] = logger.GetDataValueAtRowIndex(row, yColumnIndex);
                }
            }
            return new FilteredPointList(x, y);
        }

        protected virtual double GetMarkerX(ChartType chartType, GraphInfo gi, int referenceRow, int closestRow)
        {
            DataProfile logger = gi.logger;
            int lap = logger.GetLapNumberAtRowIndex(closestRow);
            return logger.GetDataValueAtRowIndex(closestRow, gi.xColumn) - LapStartX(logger, gi.xColumn, lap);
        }

        protected virtual double GetMarkerY(ChartType chartType, GraphInfo gi, int referenceRow, int closestRow, double markerX, int lap)
        {
            return gi.logger.GetDataValueAtRowIndex(closestRow, gi.yColumn);
        }

        /// <summary>
        /// Puts the selected logger's marker on (markerX, markerY), filled with the lap's color.
        /// </summary>
        protected virtual void DrawMarkerObjects(GraphInfo gi, DataProfile selectedLogger, double markerX, double markerY, int lapIndex)
        {
            if (gi.logger != selectedLogger)
                return;
            if (gi.marker == null)
            {
                gi.marker = new EllipseObj(markerX, markerY, 0, 0, SD.Color.DarkSlateGray, SD.Color.DarkSlateGray);
                gi.marker.IsClippedToChartRect = true;
                gi.marker.ZOrder = ZOrder.A_InFront;
                gi.pane.GraphObjList.Add(gi.marker);
            }
            gi.marker.Fill = new Fill(CurveColor(gi, lapIndex));
            gi.marker.IsVisible = true;
            PlaceMarker(gi, markerX, markerY);
        }

        #endregion

        #region Graphs

        protected int AddGraph(DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            if (xColumnIndex == -1 || yColumnIndex == -1)
                return -1;

            GraphInfo gi = new GraphInfo();
            gi.logger = logger;
            gi.pane = pane;
            gi.graphName = graphName;
            gi.category = category;
            gi.xColumn = xColumnIndex;
            gi.yColumn = yColumnIndex;
            graphList.Add(gi);

            foreach (int lap in lapList)
            {
                AddCurve(gi, lap, colorIndex);
            }
            return colorIndex;
        }

        public GraphInfo FindGraph(string graphName, string inputName)
        {
            int index = GetGraphIndex(graphName, inputName);
            return index == -1 ? null : graphList[index];
        }

        public int GetGraphIndex(string graphName, string inputName)
        {
            for (int i = 0; i < graphList.Count; i++)
            {
                if (graphList[i].graphName == graphName && graphList[i].logger.DataFilename == inputName)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Each logger gets its own color and each of its laps the colors after it.
        /// </summary>
        public int CalculateColorIndex(int colorIndex, int lap)
        {
            return (colorIndex + lap) % lineColors.Length;
        }

        public void UpdateAllGraphs(DataProfile logger, DataProfile refLogger, int loggerIndex)
        {
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger.DataFilename == logger.DataFilename)
                    UpdateGraph(gi, logger, refLogger, loggerIndex);
            }
            Refresh();
        }

        public void UpdateGraphColor(DataProfile logger, int colorIndex)
        {
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger != logger)
                    continue;
                foreach (KeyValuePair<int, CurveItem> pair in gi.curveItems)
                {
                    pair.Value.Color = lineColors[CalculateColorIndex(colorIndex, pair.Key)];
                }
            }
        }

        /// <summary>
        /// Rebuilds every graph's curves for the laps it shows, so they follow the new reference.
        /// </summary>
        public void ChangeReferenceLogger(DataProfile refLogger, Project project)
        {
            foreach (GraphInfo gi in graphList)
            {
                List<int> laps = new List<int>(gi.curveItems.Keys);
                RemoveCurves(gi);
                foreach (int lap in laps)
                {
                    AddCurve(gi, lap, project.DataLoggerList.IndexOf(gi.logger));
                }
            }
            Refresh();
        }

        private void AddCurve(GraphInfo gi, int lap, int colorIndex)
        {
            FilteredPointList points = BuildFilteredPointList(gi.logger, gi.xColumn, gi.yColumn, new List<int>(new int[] { lap }));
            string label = System.IO.Path.GetFileNameWithoutExtension(gi.logger.DataFilename) + " #" + (lap + 1);
            LineItem curve = gi.pane.AddCurve(label, points, lineColors[CalculateColorIndex(colorIndex, lap)], SymbolType.None);
            gi.curveItems[lap] = curve;
        }

        private void RemoveCurves(GraphInfo gi)
        {
            foreach (CurveItem curve in gi.curveItems.Values)
            {
                gi.pane.CurveList.Remove(curve);
            }
            gi.curveItems.Clear();
        }

        private SD.Color CurveColor(GraphInfo gi, int lap)
        {
            CurveItem curve;
            return gi.curveItems.TryGetValue(lap, out curve) ? curve.Color : SD.Color.DarkSlateGray;
        }

        // A time column counts from the start of the lap; any other column keeps its values.
        private static double LapStartX(DataProfile logger, int xColumnIndex, int lap)
        {
            if (xColumnIndex != logger.TimeColumnIndex)
                return 0.0;
            return logger.GetDataValueAtRowIndex(logger.GetLapOffset(lap), xColumnIndex);
        }

        #endregion

        #region Scales

        /// <summary>
        /// Shows the Zoom region (or all the data when no zoom is set) with one axis unit taking the
        /// same number of pixels on both axes: the shorter side of the region is widened about its
        /// centre.
        /// </summary>
        public void CorrectAspectRatio()
        {
            GraphPane pane = z1.GraphPane;
            double minX = zoom.minX, maxX = zoom.maxX, minY = zoom.minY, maxY = zoom.maxY;
            if (maxX <= minX || maxY <= minY)
            {
                if (!GetDataRange(pane, out minX, out maxX, out minY, out maxY))
                    return;
            }

            SD.RectangleF rect = pane.Chart.Rect;
            if (rect.Width <= 0 || rect.Height <= 0)
                rect = pane.Rect;
            if (rect.Width > 0 && rect.Height > 0)
            {
                double xPerPixel = (maxX - minX) / rect.Width;
                double yPerPixel = (maxY - minY) / rect.Height;
                if (xPerPixel > yPerPixel)
                {
                    double half = xPerPixel * rect.Height / 2.0;
                    double centre = (minY + maxY) / 2.0;
                    minY = centre - half;
                    maxY = centre + half;
                }
                else
                {
                    double half = yPerPixel * rect.Width / 2.0;
                    double centre = (minX + maxX) / 2.0;
                    minX = centre - half;
                    maxX = centre + half;
                }
            }
            pane.XAxis.Scale.Min = minX;
            pane.XAxis.Scale.Max = maxX;
            pane.YAxis.Scale.Min = minY;
            pane.YAxis.Scale.Max = maxY;
            ResizeMarker();
        }

        public void UpdateAxis()
        {
            z1.AxisChange();
            ResizeMarker();
            z1.Invalidate();
        }

        /// <summary>
        /// Keeps each marker MarkerPixelSize pixels across at the current scales.
        /// </summary>
        public void ResizeMarker()
        {
            foreach (GraphInfo gi in graphList)
            {
                if (gi.marker == null)
                    continue;
                SD.RectangleF r = gi.marker.Location.Rect;
                PlaceMarker(gi, r.X + r.Width / 2.0, r.Y - r.Height / 2.0);
            }
        }

        /// <summary>
        /// Back to automatic scales on every pane, with no zoom.
        /// </summary>
        public void ResetScaleToDefault()
        {
            zoom = new ZoomInfo();
            foreach (GraphPane pane in z1.MasterPane.PaneList)
            {
                pane.XAxis.Scale.MinAuto = true;
                pane.XAxis.Scale.MaxAuto = true;
                pane.YAxis.Scale.MinAuto = true;
                pane.YAxis.Scale.MaxAuto = true;
            }
            UpdateAxis();
        }

        /// <summary>
        /// Limits the points drawn of every curve to those between min and max on X, at most maxPts.
        /// </summary>
        public void SetGraphBounds(double min, double max, int maxPts)
        {
            foreach (GraphInfo gi in graphList)
            {
                foreach (CurveItem curve in gi.curveItems.Values)
                {
                    ((FilteredPointList)curve.Points).SetBounds(min, max, maxPts);
                }
            }
        }

        private static bool GetDataRange(GraphPane pane, out double minX, out double maxX, out double minY, out double maxY)
        {
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;
            foreach (CurveItem curve in pane.CurveList)
            {
                double cMinX, cMaxX, cMinY, cMaxY;
                curve.GetRange(out cMinX, out cMaxX, out cMinY, out cMaxY, true, false, pane);
                minX = Math.Min(minX, cMinX);
                maxX = Math.Max(maxX, cMaxX);
                minY = Math.Min(minY, cMinY);
                maxY = Math.Max(maxY, cMaxY);
            }
            return maxX > minX && maxY > minY;
        }

        private void PlaceMarker(GraphInfo gi, double x, double y)
        {
            SD.RectangleF chartRect = gi.pane.Chart.Rect;
            double width = 0, height = 0;
            if (chartRect.Width > 0 && chartRect.Height > 0)
            {
                width = MarkerPixelSize * (gi.pane.XAxis.Scale.Max - gi.pane.XAxis.Scale.Min) / chartRect.Width;
                height = MarkerPixelSize * (gi.pane.YAxis.Scale.Max - gi.pane.YAxis.Scale.Min) / chartRect.Height;
            }
            // The location is the top left corner, and Y grows upwards on the scale.
            gi.marker.Location.X = x - width / 2.0;
            gi.marker.Location.Y = y + height / 2.0;
            gi.marker.Location.Width = width;
            gi.marker.Location.Height = height;
        }

        #endregion

        #region Marker

        /// <summary>
        /// Moves the logger's markers to slider value sliderTime. On the distance chart it counts the
        /// reference logger's fastest lap time once for each selected lap, and the logger's row is
        /// the one nearest the reference position; otherwise it is the time through the selected
        /// laps laid end to end.
        /// </summary>
        public void MoveMarker(double sliderTime, DataProfile refLogger, DataProfile logger, List<int> laps)
        {
            if (laps.Count == 0)
                return;

            int slot = 0;
            int referenceRow;
            int closestRow;
            if (Type == ChartType.DistanceChart && refLogger != null)
            {
                double fastestLapTime = refLogger.GetLapTime(refLogger.FastestLap);
                slot = Math.Min((int)Math.Floor(sliderTime / fastestLapTime), laps.Count - 1);
                double refStart = LapStartX(refLogger, refLogger.TimeColumnIndex, refLogger.FastestLap);
                referenceRow = refLogger.GetRowIndexFromTime(refStart + sliderTime - fastestLapTime * slot);
                closestRow = GetReferenceRow(logger, laps[slot], refLogger, referenceRow);
            }
            else
            {
                double offset = sliderTime;
                while (slot < laps.Count - 1 && offset > logger.GetLapTime(laps[slot]))
                {
                    offset -= logger.GetLapTime(laps[slot]);
                    slot++;
                }
                double lapStart = LapStartX(logger, logger.TimeColumnIndex, laps[slot]);
                closestRow = logger.GetRowIndexFromTime(lapStart + offset);
                referenceRow = closestRow;
            }

            int lap = laps[slot];
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger != logger || !gi.curveItems.ContainsKey(lap))
                    continue;
                double x = GetMarkerX(Type, gi, referenceRow, closestRow);
                double y = GetMarkerY(Type, gi, referenceRow, closestRow, x, lap);
                DrawMarkerObjects(gi, logger, x, y, lap);
            }
            z1.Invalidate();
        }

        /// <summary>
        /// The row of the logger's lap whose GPS position is nearest the reference logger's
        /// position at referenceRow.
        /// </summary>
        public static int GetReferenceRow(DataProfile logger, int lap, DataProfile refLogger, int referenceRow)
        {
            double refX = refLogger.GetDataValueAtRowIndex(referenceRow, refLogger.GpsXColumnIndex);
            double refY = refLogger.GetDataValueAtRowIndex(referenceRow, refLogger.GpsYColumnIndex);
            int firstRow = logger.GetLapOffset(lap);
            int endRow = firstRow + logger.GetLapRowCount(lap);
            int bestRow = firstRow;
            double bestDistance = double.MaxValue;
            for (int row = firstRow; row < endRow; row++)
            {
                double dx = logger.GetDataValueAtRowIndex(row, logger.GpsXColumnIndex) - refX;
                double dy = logger.GetDataValueAtRowIndex(row, logger.GpsYColumnIndex) - refY;
                double distance = dx * dx + dy * dy;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestRow = row;
                }
            }
            return bestRow;
        }

        /// <summary>
        /// While enabled, the marker follows the mouse to the nearest plotted point.
        /// </summary>
        public void EnableMouseMove()
        {
            z1.MouseMoveEvent -= OnChartMouseMove;
            z1.MouseMoveEvent += OnChartMouseMove;
        }

        public void DisableMouseMove()
        {
            z1.MouseMoveEvent -= OnChartMouseMove;
        }

        private bool OnChartMouseMove(ZedGraphControl sender, System.Windows.Forms.MouseEventArgs e)
        {
            SD.PointF mousePoint = new SD.PointF(e.X, e.Y);
            GraphPane pane = sender.MasterPane.FindChartRect(mousePoint);
            CurveItem nearestCurve;
            int nearestIndex;
            if (pane == null || !pane.FindNearestPoint(mousePoint, out nearestCurve, out nearestIndex))
                return false;
            foreach (GraphInfo gi in graphList)
            {
                foreach (KeyValuePair<int, CurveItem> pair in gi.curveItems)
                {
                    if (pair.Value == nearestCurve)
                    {
                        PointPair point = nearestCurve.Points[nearestIndex];
                        DrawMarkerObjects(gi, gi.logger, point.X, point.Y, pair.Key);
                        sender.Invalidate();
                        return false;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes a Chart node named by the class (as ChartManager.DeSerialize reads it) with a
        /// Graph node per graph; a template keeps only the graph names.
        /// </summary>
        public void Serialize(Project project, XmlDocument xmlDoc, XmlElement chartsNode, bool isTemplate)
        {
            XmlElement chartNode = XMLTools.AddSubNode(xmlDoc, chartsNode, ChartNodeName);
            XMLTools.AddAttribute(xmlDoc, chartNode, XMLTags.strName, GetType().Name);
            AddChartAttributes(xmlDoc, chartNode);

            List<string> written = new List<string>();
            foreach (GraphInfo gi in graphList)
            {
                if (isTemplate)
                {
                    string key = gi.graphName + "\n" + gi.category;
                    if (written.Contains(key))
                        continue;
                    written.Add(key);
                    XmlElement templateGraphNode = XMLTools.AddSubNode(xmlDoc, chartNode, GraphNodeName);
                    AddGraphAttributes(xmlDoc, templateGraphNode, gi.graphName, gi.category);
                }
                else
                {
                    XmlElement graphNode = XMLTools.AddSubNode(xmlDoc, chartNode, GraphNodeName);
                    AddGraphAttributes(xmlDoc, graphNode, gi);
                }
            }
        }

        /// <summary>
        /// Rebuilds the graphs of a full layout; stored file names are renamed through
        /// dataProfileMap, and each logger shows the laps of its lap map entry.
        /// </summary>
        public void Deserialize(Project project, XPathNavigator chartNode, Dictionary<string, string> dataProfileMap, Dictionary<string, List<int>> inputsLapMap)
        {
            XPathNodeIterator graphs = chartNode.Select(GraphNodeName);
            while (graphs.MoveNext())
            {
                string fileName = XMLTools.GetRequiredStringAttribute(graphs.Current, XMLTags.strFileName);
                if (dataProfileMap.ContainsKey(fileName))
                    fileName = dataProfileMap[fileName];

                DataProfile logger = null;
                foreach (DataProfile dataProfile in project.DataLoggerList)
                {
                    if (dataProfile.DataFilename == fileName)
                    {
                        logger = dataProfile;
                        break;
                    }
                }
                List<int> laps;
                if (!inputsLapMap.TryGetValue(fileName, out laps))
                    laps = new List<int>();
                ParseGraph(project, logger, project.ChartManager.RefLogger, graphs.Current, laps);
            }
        }

        /// <summary>
        /// Rebuilds a template's graphs, which have no logger.
        /// </summary>
        public void DeserializeTemplate(Project project, XPathNavigator chartNode)
        {
            XPathNodeIterator graphs = chartNode.Select(GraphNodeName);
            while (graphs.MoveNext())
            {
                ParseGraph(project, null, null, graphs.Current, new List<int>());
            }
        }

        #endregion
    }
}
