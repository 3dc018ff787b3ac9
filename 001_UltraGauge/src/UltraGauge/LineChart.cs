/*
 * Draws lap data as line curves in ZedGraph panes stacked in a single column inside a Windows
 * Forms host, with one pane per graph name. ParseGraph and AddGraph resolve the X and Y columns of
 * a data profile, find or create the pane whose Y axis title equals the graph name, and pass the
 * curve to the base chart. The pane's Y and Y2 axis titles hold the graph name and category, and
 * FindPaneForGraph and FindUniqueDataTypes read them back. Difference-in-time charts plot against
 * the Time column with minutes:seconds tick labels; other charts plot against Distance From Start.
 * Removal methods delegate to the base chart and then refresh and rescale, and RemoveGraph also
 * drops a pane once it has no curves left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using WF = System.Windows.Forms;
using SD = System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

using ZedGraph;
using System.Windows.Forms.Integration;

namespace UltraGauge
{
    public class LineChart : Chart
    {
        private const string DataTypeAttribute = "DataType";
        private const string DataCategoryAttribute = "DataCategory";
        private const string ChartTypeName = "LineChart";

        /// <summary>
        /// Exposed through the ZoomState property and set back to null by RemovePane when the last
        /// pane goes.
        /// </summary>
        private ZoomState zoomState;
        /// <summary>
        /// Index of the marker label TextObj in a pane's GraphObjList. AddPane overwrites it, like
        /// MarkerIndex, for each new pane, so every pane must add the line and then the label in
        /// the same order.
        /// </summary>
        int markerLabelIndex;

        public LineChart(ChartType chartType) : base(chartType)
        {
            // Panes are added one per graph name, so the control's default pane goes.
            z1.MasterPane.PaneList.Clear();
            // A resize repositions the marker and then redraws.
            z1.SizeChanged += z1_SizeChanged;
        }

        /// <summary>
        /// AddPane subscribes this to each pane's AxisChangeEvent, and it takes no action.
        /// </summary>
        public void AxisChangeEventHandler(GraphPane pane)
        {
        }

        public string XScaleFormatEvent(GraphPane pane, Axis axis, double value, int index)
        {
            // The pane, axis and tick index are ignored, so each tick label depends only on its
            // value.
            return ConvertDoubleToLapLabel(value);  // return make do for seconds -> lap time
        }

        private void z1_SizeChanged(object sender, EventArgs e)
        {
            ResizeMarker();
            Refresh();
        }

        // assumes value in seconds
        private static string ConvertDoubleToLapLabel( double v )
        {
            // Works on a copy so the sign can be stripped and written separately. For example,
            // -75.2 gives "-", then Truncate(75.2/60) = 1 gives "1:", then 75.2 % 60 formatted as
            // 00.0 gives "15.2", for "-1:15.2". An input of 5 gives "0:05.0". The seconds part
            // uses the current culture's decimal separator.
            double val = v;
            string label = "";
            if (val < 0)
            {
                label = "-";
                val = -val;
            }
            label += Math.Truncate(val/60.0) + ":";
            label += string.Format("{0:00.0}", val%60.0);
            return label;
        }

        protected override double GetMarkerY(ChartType chartType, GraphInfo gi, int referenceRow, int closestRow, double markerX, int lap)
        {
            // Walks the lap's points until the first X at or past markerX and returns that point's
            // Y, so the value shown is the next sample rather than an interpolated one. The lap's
            // points must be sorted by X, and a marker beyond the last point gives the last
            // point's Y.
            double tempTime = gi.curveItems[lap].Points[0].X;
            // Reading Points[0] requires the lap's curve to hold at least one point.
            int i = 0;
            while (tempTime < markerX && i < gi.curveItems[lap].Points.Count - 1)
            {
                i++;
                tempTime = gi.curveItems[lap].Points[i].X;
            }
            return gi.curveItems[lap].Points[i].Y;
        }

        public override void ParseGraph(Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList)
        {
            // The name is required; an absent or empty category becomes null so the lookups below
            // use the plain column name.
            string graphName = XMLTools.GetRequiredStringAttribute(graphNode, "name");
            string category = XMLTools.GetStringAttribute(graphNode, "category", "");
            if (category == "")
                category = null;
            // Without a logger only an empty pane with its axis titles is created, so the layout
            // is restored without data.
            if (logger == null)
            {
                AddPane(graphName, category);
                return;
            }

            if (Type == ChartType.DifferenceInTime)
            {
                //add graph
                int xColumnIndex = logger.GetColumnIndex("Time");
                // Falls back to the profile's own time column when no column is named "Time".
                if (xColumnIndex == -1)
                    xColumnIndex = logger.TimeColumnIndex;
                // A category switches from a lookup by column name to a mapped lookup by category
                // and name.
                int yColumnIndex = (category != null) ? logger.GetMappedColumnIndex(new DataProfileManager.DataType(category, graphName, true)) : logger.GetColumnIndex(graphName);
                // AddGraph chooses its own X column again; the index passed here only has to pass
                // its -1 check. The logger's position in the project's list serves as the color
                // index.
                AddGraph(logger, refLogger, graphName, category, project.DataLoggerList.IndexOf(logger), xColumnIndex, yColumnIndex, lapList);
            }
            else
            {
                //add graph
                int xColumnIndex = project.ChartManager.RefLogger.GetColumnIndex("Time");
                // The X column here comes from the chart manager's reference logger rather than
                // the given logger.
                int yColumnIndex = (category != null) ? logger.GetMappedColumnIndex(new DataProfileManager.DataType(category, graphName, true)) : logger.GetColumnIndex(graphName);
                AddGraph(logger, refLogger, graphName, category, project.DataLoggerList.IndexOf(logger), xColumnIndex, yColumnIndex, lapList);
            }
        }

        public override void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, string name, string category)
        {
            // The base chart writes its attributes first. This overload always writes category,
            // even when it is null.
            base.AddGraphAttributes(xmldoc, node, name, category);
            XMLTools.AddAttribute(xmldoc, node, "name", name);
            XMLTools.AddAttribute(xmldoc, node, "category", category);
        }

        public override void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, GraphInfo gi)
        {
            // Unlike the overload above, category is written only when present. ParseGraph reads a
            // missing category back as null.
            base.AddGraphAttributes(xmldoc, node, gi);
            XMLTools.AddAttribute(xmldoc, node, "name", gi.graphName);
            if (gi.category != null)
                XMLTools.AddAttribute(xmldoc, node, "category", gi.category);
        }

        public override void AddChartAttributes(XmlDocument xmldoc, XmlElement node)
        {
            // Written without calling the base method, so this is the only chart-level attribute.
            XMLTools.AddAttribute(xmldoc, node, "type", "LineChart");
        }

        public override int RemoveLapFromGraph( string graphName, DataProfile refLogger, string inputName, int lap)
        {
            // do not need to regenerate copies of base, current, reference info objects
            // they are generated dynamically when accessed

            int removedLaps = base.RemoveLapFromGraph(graphName, refLogger, inputName, lap);

            //refresh
            Refresh();
            // Refresh comes before UpdateAxis here, the reverse of InsertLapIntoGraph.
            UpdateAxis();
            
            return removedLaps;
        }

        public override GraphInfo RemoveGraph(string graphName, string inputName )
        {
            // The GraphInfo is fetched before the base removal so its pane stays reachable
            // afterwards.
            GraphInfo gi = FindGraph( graphName, inputName);

            // do not need to regenerate copies of base, current, reference info objects
            // they are generated dynamically when accessed

            base.RemoveGraph(graphName, inputName);

            // A pane is shared by every curve with the same graph name, so it is removed only when
            // its last curve is gone.
            if (gi.pane.CurveList.Count == 0)
            {
                RemovePane(gi.pane, WindowsFormsHost );
            }

            return gi;
        }

        /// <summary>
        /// Finds or creates the pane for a graph without adding a curve. ParseGraph uses it when
        /// there is no logger.
        /// </summary>
        public void AddPane( string graphName, string category)
        {
            // Create chart pane
            GraphPane pane = FindPaneForGraph(graphName);
            if (pane == null)
            {
                pane = AddPane(WindowsFormsHost);

                // set pane axis names to graphName and category
                pane.YAxis.Title.Text = graphName;
                // The Y2 title stores the category, and FindUniqueDataTypes reads it back.
                // AddGraph does not set it on the panes it creates.
                pane.Y2Axis.Title.Text = category;
            }
        }

        // return color index
        public override int AddGraph(DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            // The lapList check must come first because lapList[0] picks the color below.
            // Returning -1 tells callers that nothing was added.
            if (xColumnIndex == -1 || yColumnIndex == -1 || lapList.Count == 0)
                return -1;
            // Create chart pane
            GraphPane pane = FindPaneForGraph(graphName);
            if (pane == null)
            {
                pane = AddPane(WindowsFormsHost);

                // set pane axis names to graphName
                pane.YAxis.Title.Text = graphName;
            }

            // The ellipse takes the line color of the first lap.
            EllipseObj ellipse = new EllipseObj(0, 0, 30, 30, SD.Color.DarkSlateGray, lineColors[CalculateColorIndex(colorIndex, lapList[0])]);

            if (Type == ChartType.DifferenceInTime)
            {
                // Whatever X column the caller passed is replaced here.
                xColumnIndex = logger.GetColumnIndex("Time");
            }
            else  //ChartType == normal
            {
                // With a reference logger, distance comes from the reference's column rather than
                // the logger's own.
                if (refLogger == null)
                    xColumnIndex = logger.GetColumnIndex("Distance From Start");            
                else
                    xColumnIndex = refLogger.GetColumnIndex("Distance From Start");            
            }

            // add line
            int rc = base.AddGraph(logger, refLogger, pane, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList);
            // On failure the method returns before rescaling and redrawing.
            if (rc == -1)
                return -1;

            ellipse.IsClippedToChartRect = true;
            
            // The ellipse is reduced to zero size.
            ellipse.Location.Width = 0;
            ellipse.Location.Height = 0;
            
            // ensure xaxis appropriately scaled
            z1.AxisChange();

            // refresh
            Refresh();

            // Returns the base chart's color index.
            return rc;
        }

        public override int RemoveAllLapsFromGraph( string graphName, string inputName)
        {
            //restore all laps from selected graph
            int removedLaps = base.RemoveAllLapsFromGraph( graphName, inputName);

            //update and refresh
            Refresh();
            // Same refresh-then-rescale order as RemoveLapFromGraph.
            UpdateAxis();
            
            return removedLaps;
        }

        /// <summary>
        /// Shared by AddPane for new panes and by ConfigureAxes for existing ones.
        /// </summary>
        void ConfigureGraphPaneAxes(GraphPane pane)
        {
            // X axis
            pane.XAxis.Scale.FontSpec.Size = 10;
            pane.XAxis.Title.IsVisible = false;
            // Difference-in-time X values are seconds, and XScaleFormatEvent turns each tick into
            // minutes:seconds text.
            if (Type == ChartType.DifferenceInTime)
            {
                pane.XAxis.ScaleFormatEvent += new Axis.ScaleFormatHandler(this.XScaleFormatEvent);
                pane.XAxis.Type = AxisType.Date;
                pane.XAxis.Scale.Format = "F2";
            }
            else
            {
                pane.XAxis.Scale.FormatAuto = true;
                pane.XAxis.Type = AxisType.Linear;
            }
            pane.XAxis.MajorTic.IsAllTics = true;
            pane.XAxis.MinorGrid.IsVisible = true;
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.XAxis.Scale.IsVisible = true;
            pane.XAxis.MajorTic.IsOutside = false;
            pane.XAxis.MinorTic.IsOutside = false;
            pane.XAxis.MajorGrid.IsVisible = true;
            pane.XAxis.Scale.IsUseTenPower = false;
            pane.XAxis.Scale.MagAuto = false;
            // X grace of 0.1 pads each end of the X range by a tenth of the data span.
            pane.XAxis.Scale.MaxGrace = 0.1;
            pane.XAxis.Scale.MinGrace = 0.1;

            // Y axis
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MinorGrid.IsVisible = false;
            pane.YAxis.Title.FontSpec.Size = 10;
            pane.YAxis.Scale.FontSpec.Size = 10;
            pane.YAxis.Scale.IsSkipLastLabel = true;
            pane.YAxis.MajorGrid.IsVisible = true;
            // Zero max grace places the top of the Y scale at the data maximum.
            pane.YAxis.Scale.MaxGrace = 0.0;
            pane.YAxis.MajorTic.IsOutside = false;
            pane.YAxis.MinorTic.IsOutside = false;
       }

        public override void  ConfigureAxes()
        {
            // Reapplies the axis settings to every pane currently in the master pane.
            foreach (var gp in z1.MasterPane.PaneList)
            {
                ConfigureGraphPaneAxes(gp);
            }
        }

        public List<DataProfileManager.DataType> FindUniqueDataTypes()
        {
            List<DataProfileManager.DataType> dataTypeList = new List<DataProfileManager.DataType>();

            foreach (var pane in z1.MasterPane.PaneList)
            {
                // Deduplicates on the (Y title, Y2 title) pair, which AddPane sets to graph name
                // and category.
                if (!dataTypeList.Exists(x => x.Name == pane.YAxis.Title.Text && x.Category == pane.Y2Axis.Title.Text))
                {
                    // The category is passed first and the name second, the same order ParseGraph
                    // uses.
                    DataProfileManager.DataType dataType = new DataProfileManager.DataType(pane.Y2Axis.Title.Text, pane.YAxis.Title.Text, true);
                    dataTypeList.Add(dataType);
                }

            }

            return dataTypeList;
        }

        /// <summary>
        /// Plain get/set over zoomState. RemovePane nulls it when no panes remain.
        /// </summary>
        public ZedGraph.ZoomState ZoomState
        {
            get
            {
                return zoomState;
            }
            set
            {
                zoomState = value;
            }
        }
        
        public void RemovePane(GraphPane pane, WindowsFormsHost winFormHost)
        {
            z1.MasterPane.PaneList.Remove(pane);
            var master = z1.MasterPane;
            // With no panes left, a stored zoom state no longer refers to anything.
            if (z1.MasterPane.PaneList.Count == 0)
                ZoomState = null;
            // The remaining panes are laid out again in one column, using a Graphics object
            // created from the host window's handle, with the same scroll and X-axis sync settings
            // AddPane applies.
            using (SD.Graphics g = SD.Graphics.FromHwnd(winFormHost.Handle))
            {
                master.SetLayout(g, PaneLayout.SingleColumn);
                z1.IsAutoScrollRange = true;
                z1.IsShowHScrollBar = true;
                z1.IsSynchronizeXAxes = true;
            }
        }

        /// <summary>
        /// Adds the given laps to every graph of this logger, using each graph's own pane, name and
        /// Y column.
        /// </summary>
        public void InsertLapIntoGraph( DataProfile logger, DataProfile refLogger, int colorIndex, int xColumnIndex, List<int> lapList)
        {
            // The X column is chosen the same way as in AddGraph, and the caller's value is
            // replaced.
            if (Type == ChartType.DifferenceInTime)
            {
                xColumnIndex = logger.GetColumnIndex("Time");
            }
            else //(ChartType == normal)
            {
                if (refLogger == null)
                    xColumnIndex = logger.GetColumnIndex("Distance From Start");            
                else
                    xColumnIndex = refLogger.GetColumnIndex("Distance From Start");            
            }

            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger == logger)
                    InsertLapIntoGraph(logger, refLogger, gi.pane, gi.graphName, colorIndex, xColumnIndex, gi.yColumn, lapList);
            }

            // ensure xaxis appropriately scaled
            UpdateAxis();

            // refresh
            Refresh();
        }

        /// <summary>
        /// Adds the same set of graphs for another logger. Graph names are deduplicated, keeping
        /// the first GraphInfo per name.
        /// </summary>
        public void AddGraphToAllPanes(DataProfile logger, DataProfile refLogger, int colorIndex, int xColumnIndex, List<int> lapList)
        {
            //create graph list that doesn't contain duplicate graph names
            List<GraphInfo> uniqueGraphs = new List<GraphInfo>();
            List<string> seenGraphNames = new List<string>();
            foreach (var gi in graphList)
            {
                if (!seenGraphNames.Contains(gi.graphName))
                {
                    uniqueGraphs.Add(gi);
                    seenGraphNames.Add(gi.graphName);
                }
            }

            foreach (GraphInfo gi in uniqueGraphs)
            {
                // The Y column is looked up in the new logger by category and name. If it is
                // missing, AddGraph returns -1 and that graph is skipped for this logger.
                int yColumnIndex = logger.GetMappedColumnIndex(new DataProfileManager.DataType(gi.category, gi.graphName, true));
                AddGraph(logger, refLogger, gi.graphName, gi.category, colorIndex, xColumnIndex, yColumnIndex, lapList);
            }
        }

        /// <summary>
        /// Graphs are matched to an input by their logger's data file name.
        /// </summary>
        public void RemoveLapFromAllGraphs(string inputName, DataProfile refLogger, int lap)
        {
            // get list of graphs for this project
            List<GraphInfo> temp = new List<GraphInfo>();
            foreach (GraphInfo gi in graphList)
            {
                // Matches are gathered into a separate list first, so the removal loop below does
                // not enumerate graphList itself.
                if (gi.logger.DataFilename == inputName)
                    temp.Add(gi);
            }

            // update remaining graphs with new input profile
            foreach (GraphInfo gi in temp)
            {
                RemoveLapFromGraph(gi.graphName, refLogger, inputName, lap);
            }
        }

        public void RemoveAllGraphs(string inputName)
        {
            // get list of graphs for this project
            List<GraphInfo> temp = new List<GraphInfo>();
            foreach( GraphInfo gi in graphList )
            {
                // Matches are gathered before removal, as in RemoveLapFromAllGraphs.
                if( gi.logger.DataFilename == inputName )
                    temp.Add(gi);
            }

            // update remaining graphs with new input profile
            foreach( GraphInfo gi in temp )
            {
                // Calls base.RemoveGraph directly, so this class's empty-pane check in RemoveGraph
                // does not run here.
                base.RemoveGraph(gi.graphName, gi.logger.DataFilename);
            }
        }

        /// <summary>
        /// Unlike the two methods above, this iterates graphList directly while calling
        /// RemoveAllLapsFromGraph.
        /// </summary>
        public void RemoveAllLapsFromAllGraphs(string inputName)
        {
            // update all graphs containing this input (select lap becomes only lap)
            foreach (GraphInfo gi in graphList)
            {
                if (gi.logger.DataFilename == inputName)
                    RemoveAllLapsFromGraph(gi.graphName, inputName);
            }
        }

        //do atttach marker to single graph and draw the verticle line graph item 
        protected override void DrawMarkerObjects(GraphInfo gi, DataProfile selectedLogger, double markerX, double markerY, int lapIndex)
        {
            // The base chart runs first. The line and label are then placed only in panes whose
            // graph belongs to the selected logger.
            base.DrawMarkerObjects(gi, selectedLogger, markerX, markerY, lapIndex);

            // check if this is the correct graph
            if (gi.logger == selectedLogger)
            {
                // draw line
                LineObj markerLine = (LineObj)gi.pane.GraphObjList[MarkerIndex];
                // Draws a zero-width rectangle at markerX spanning the current Y scale, which
                // gives a vertical line from the scale minimum to the maximum.
                markerLine.Location.Rect = new SD.RectangleF((float)markerX, (float)gi.pane.YAxis.Scale.Min, 0, (float)(gi.pane.YAxis.Scale.Max - gi.pane.YAxis.Scale.Min));
                markerLine.ZOrder = ZOrder.E_BehindCurves;
                
                // draw label
                TextObj myTextObj = (TextObj)gi.pane.GraphObjList[markerLabelIndex];
                myTextObj.Location.X = markerX;
                // The label flips to right alignment past half of the X scale maximum, so it grows
                // toward the middle of the chart. With a maximum of 4000, the switch happens at
                // 2000.
                if (myTextObj.Location.X < gi.pane.XAxis.Scale.Max / 2)
                    myTextObj.Location.AlignH = AlignH.Left;
                else
                    myTextObj.Location.AlignH = AlignH.Right;
                myTextObj.Location.Y = gi.pane.YAxis.Scale.Min;
                myTextObj.Location.AlignV = AlignV.Bottom;
                myTextObj.IsVisible = true;
                // lapIndex is zero-based. For example, lapIndex 2, markerX 83.456 and markerY 12.3
                // give "Lap #3", "Time: 83.46" and "Value: 12.30". The invariant culture keeps '.'
                // as the decimal separator.
                myTextObj.Text = "Lap #" + (lapIndex + 1) + "\nTime: " + markerX.ToString("F2", CultureInfo.InvariantCulture) +
                    "\nValue: " + markerY.ToString("F2", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Builds a styled pane, adds the marker line and label to it, appends it to the master
        /// pane, and re-lays out every pane.
        /// </summary>
        public GraphPane AddPane(WindowsFormsHost winformHost)
        {
            GraphPane pane = new GraphPane();
            pane.Title.Text = "";
            pane.Title.FontSpec.Size = 8;
            pane.IsFontsScaled = false;
            pane.Fill.IsVisible = false;
            pane.Chart.Fill = new Fill(SD.Color.White, SD.Color.LightYellow, 45F);
            pane.Legend.IsVisible = true;
            pane.Legend.IsShowLegendSymbols = false;
            pane.Legend.Gap = 0;
            


            // The legend sits transparent and borderless inside the top-left corner, with no line
            // symbols.
            pane.Legend.Position = LegendPos.InsideTopLeft;
            pane.Legend.Border.IsVisible = false;
            pane.Legend.Fill = new Fill(SD.Color.Transparent);
            pane.Legend.FontSpec.Fill = new Fill(SD.Color.Transparent);

            pane.Border.IsVisible = false;
            pane.Title.IsVisible = false;
            pane.Margin.All = 0;

            // Setup the axes
            ConfigureGraphPaneAxes(pane);
            pane.AxisChangeEvent += new GraphPane.AxisChangeEventHandler(AxisChangeEventHandler);
            pane.XAxis.Scale.IsLabelsInside = true;
            pane.XAxis.Scale.Align = AlignP.Inside;
            pane.XAxis.Scale.IsSkipFirstLabel = true;
            pane.XAxis.Scale.IsSkipLastLabel = true;
            // Gives the Y axis at least 45 units of space for its labels.
            pane.YAxis.MinSpace = 45;
            pane.Y2Axis.MinSpace = 5;

            // add marker line 
            LineObj markerLine = new LineObj(SD.Color.DarkSlateGray, 0, 0, 0, 1000);
            markerLine.IsClippedToChartRect = true;
            pane.GraphObjList.Add(markerLine);
            // Records where the marker line sits so DrawMarkerObjects can cast that entry back to
            // LineObj.
            MarkerIndex = pane.GraphObjList.Count - 1;

            // The empty label is placed in axis scale coordinates and stays hidden until the
            // marker is drawn.
            TextObj myTextObj = new TextObj("", 0, 0, CoordType.AxisXYScale, AlignH.Center, AlignV.Top);
            myTextObj.IsVisible = false;
            pane.GraphObjList.Add(myTextObj);
            markerLabelIndex = pane.GraphObjList.Count - 1;

            // Add the pane to the master pane
            z1.MasterPane.Add(pane);

            // lay out the panes in a single column
            MasterPane master = z1.MasterPane;

            using (SD.Graphics g = SD.Graphics.FromHwnd(winformHost.Handle))
            {
                master.SetLayout(g, PaneLayout.SingleColumn);
                z1.IsAutoScrollRange = true;
                z1.IsShowHScrollBar = true;
                z1.IsSynchronizeXAxes = true;
            }

            // update the pane's axes 
            foreach (GraphPane gp in z1.MasterPane.PaneList)
            {
                // set InActionStack to true for next call to z1.RestoreScale only
                UltraGaugeWindow.inActionStack = true;
                // Resets each pane's scale to fit its data after the layout change.
                z1.RestoreScale(gp);
                UltraGaugeWindow.inActionStack = false;
            }

            return pane;
        }

        /// <summary>
        /// Lines up the chart areas by finding the widest chart rectangle among the panes, then
        /// raising the Y axis MinSpace of each narrower pane.
        /// </summary>
        private void MoveRightAxisLeft()
        {

            // move the axis rightwards for the longest entry
            float longest = 0;
            foreach (GraphPane gp in z1.MasterPane.PaneList)
            {
                if (gp.Chart.Rect.Width > longest)
                    longest = gp.Chart.Rect.Width;
            }

            foreach (GraphPane gp in z1.MasterPane.PaneList)
            {
                float x = gp.Chart.Rect.Width;
                if (x < longest)
                {
                    // For example, a pane 600 wide with a widest chart of 500 and Y2 MinSpace 5
                    // gets a Y axis MinSpace of 105.
                    float diff = gp.Rect.Width - longest;
                    gp.YAxis.MinSpace = diff + gp.Y2Axis.MinSpace;
                }
            }
        }

        /// <summary>
        /// Panes are keyed only by Y axis title text, and the first match wins. Null means no pane
        /// has this graph name yet.
        /// </summary>
        private GraphPane FindPaneForGraph(string graphName)
        {
            GraphPane foundPane = null;
            foreach (GraphPane pane in z1.MasterPane.PaneList)
            {
                if (pane.YAxis.Title.Text == graphName)
                {
                    foundPane = pane;
                    break;
                }
            }
            return foundPane;

        }

        /// <summary>
        /// Holds an ellipse and its pane with a position and size.
        /// </summary>
        private class EllipseLayout
        {
            public EllipseObj Ellipse;
            public GraphPane Pane;
            public double X;
            public double Y;
            public double Width;
            public double Height;

            public EllipseLayout(EllipseObj ellipse, GraphPane pane)
            {
                // The 30 by 30 default matches the ellipse size created in AddGraph.
                Width = 30;
                Height = 30;
                Ellipse = ellipse;
                Pane = pane;
                X = 0;
                Y = 0;
            }
        }

    }
}
