/*
 * Draws a G-meter, a chart that plots lateral G against acceleration G on axes crossing at (0, 0),
 * with a symmetric range and dashed concentric rings at equal G steps. Every graph change ends in
 * Refresh, which rebuilds the rings through ConfigureAxes, corrects the aspect ratio and
 * recomputes the axes. Removing laps also calls UpdateAxis, which sets axisMax and ringCount from
 * the remaining data. Because UpdateAxis runs after Refresh, the new rings appear only on the next
 * Refresh. The rings are ordinary curves kept in the rings array, so code that counts data curves
 * or takes their range skips them.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows;
using ZedGraph;
using UltraGauge.Resources;

namespace UltraGauge
{
    public class PlotChart : Chart
    {
        public const String PLOT_NAME = "G-Plot";
        private const String category = "G-Plot";
         
        /// <summary>
        /// ringCount and axisMax are set by UpdateAxis and read by ConfigureAxes; rings holds the
        /// ring curves currently in the pane.
        /// </summary>
        int ringCount = 0;
        LineItem[] rings;
        Double axisMax = 0.0;

        GraphPane paneP;

        public PlotChart(ChartType chartType) : base(chartType)
        {
            rings = new LineItem[0];
            z1.Resize += Plot_Resize;
        }

        private GraphPane PlotPane
        {
            get { return paneP; }
            set { paneP = value; }
        }

        class GPoint
        {
            public EllipseObj Ellipse;
            public Double X = 0.0;
            public Double Y = 0.0;
            public Double Width = 30.0;
            public Double Height = 30.0;
            public GPoint(EllipseObj p)
            {
                Ellipse = p;
                X = 0.0;
                Y = 0.0;
            }
        }
         
        /// <summary>
        /// Returns null when the graph is missing. Otherwise the base removes it, the chart is
        /// redrawn, and the info found before removal is returned.
        /// </summary>
        public override Chart.GraphInfo RemoveGraph(string graphName, string inputName)
        {
            Chart.GraphInfo gi = FindGraph(graphName, inputName);
            if (gi == null)
                return null;
            base.RemoveGraph(graphName, inputName);
            Refresh();
            return gi;
        }
         
        /// <summary>
        /// Nothing is plotted without a logger. The graph uses lateral G for x, acceleration G for
        /// y, and the logger's position in the project's list as its color index.
        /// </summary>
        public override void ParseGraph(Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList)
        {           
            if (logger == null)
                return;
            AddGraph(logger, refLogger, Strings.Get("ui.chart.gmeter"), null, project.DataLoggerList.IndexOf(logger), logger.GetMappedColumnIndex(DataProfileManager.Singleton.LatGDataType), logger.GetMappedColumnIndex(DataProfileManager.Singleton.AccelGDataType), lapList);
            Refresh();
        }       

        public override void ConfigureAxes()
        {  
            GraphPane gpPlot = z1.GraphPane;

            gpPlot.XAxis.Scale.FormatAuto = false;
            gpPlot.XAxis.Scale.MaxGrace = 0.01;
            gpPlot.YAxis.Scale.FormatAuto = false;
            gpPlot.YAxis.Scale.MaxGrace = 0.01;

            gpPlot.XAxis.Title.Text = "";              //  Don't use DisplayUnits to set this text,
            gpPlot.YAxis.Title.Text = "";              //  because this should always be in G.
            
            gpPlot.XAxis.Cross = 0.0;                 //  Plot axes run through (0, 0)
            gpPlot.YAxis.Cross = 0.0;
            
            gpPlot.XAxis.MajorTic.IsAllTics = true;   //  Show all scale labels, because plot scale
            gpPlot.XAxis.MinorTic.IsAllTics = true;   //  is symmetric, but not all labels are included
            gpPlot.YAxis.MajorTic.IsAllTics = true;
            gpPlot.YAxis.MinorTic.IsAllTics = true;

            gpPlot.XAxis.Scale.IsVisible = true;           //  Show tic labels on axes
            gpPlot.XAxis.Scale.IsSkipLastLabel = true;     //  Override default behavior to hide all
            gpPlot.XAxis.Scale.IsSkipFirstLabel = true;    //  tic labels when the axis crosses the line plot
            gpPlot.YAxis.Scale.IsVisible = true;
            gpPlot.YAxis.Scale.IsSkipLastLabel = true;
            gpPlot.YAxis.Scale.IsSkipFirstLabel = true;
            z1.GraphPane.YAxis.Scale.IsSkipLastLabel = true;

            // Rings go from axisMax inward in equal steps; with a radius of 2 and 4 rings they
            // fall at 2, 1.5, 1 and 0.5.
            RadarPointList[] ringPoints = new RadarPointList[ringCount];
            Double radius = axisMax;
            Double radiusStep = Convert.ToDouble(radius / ringCount);
            
            // Old rings are taken out of the pane first, since each Refresh adds a new set.
            for (int j = 0; j < rings.Count(); j++)
                gpPlot.CurveList.Remove(rings[j]);

            // When ringCount is 0 the loop below does nothing and rings becomes empty.
            rings = new LineItem[ringCount];
            for (int i = 0; i < ringCount; i++)
            {
                ringPoints[i] = new RadarPointList();
                // Each ring is 20 points at the same radius, which the smoothed dashed line joins
                // into a circle.
                for (int k = 0; k < 20; k++)
                    ringPoints[i].Add(radius, 1);

                rings[i] = gpPlot.AddCurve("", ringPoints[i], Color.Black, SymbolType.None);
                rings[i].Line.IsSmooth = true;
                rings[i].Line.SmoothTension = 0.6f;
                rings[i].Line.Style = DashStyle.Custom;
                rings[i].Line.DashOff = 2.0f;
                rings[i].Line.DashOn = 4.0f;

                radius -= radiusStep;
      
            }
     

            
        }

        public override void AddChartAttributes(XmlDocument xmldoc, XmlElement node)
        {
            XMLTools.AddAttribute(xmldoc, node, "ta", "gPlot");
        }

         
        public override int RemoveLapFromGraph(string graphName, DataProfile refLogger, string inputName, int lap)
        {
            int index = base.RemoveLapFromGraph(graphName, refLogger, inputName, lap);

            if (index == -1)
                return -1;

            Refresh();
            UpdateAxis();

            return index;

        }
     
        public override int RemoveAllLapsFromGraph(string graphName, string inputName)
        {
            int curveIndex = base.RemoveAllLapsFromGraph(graphName, inputName);
            if (curveIndex == -1)
                return -1;

            Refresh();
            UpdateAxis();
            return curveIndex;
        }
     
        public override int InsertLapIntoGraph(DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            int curveIndex = base.InsertLapIntoGraph(logger, refLogger, z1.GraphPane, graphName, colorIndex, xColumnIndex, yColumnIndex, lapList);
            // A -1 from the base means nothing was inserted, and no redraw happens.
            if (curveIndex == -1)
                return -1;

            Refresh();
            return curveIndex;
        }        

        private void UpdateAxis()
        {
            // With only rings left, ringCount drops to 0 and the axis limits stay as they were.
            if (z1.GraphPane.CurveList.Count(c => !rings.Contains(c)) == 0)
            {
                ringCount = 0;
                return;
            }

            Double curveMinX, curveMinY, curveMaxX, curveMaxY;
            // Starting min and max at 0 keeps the origin inside the range even when all data lies
            // on one side.
            Double min = 0, max = 0;
            foreach (CurveItem curve in z1.GraphPane.CurveList)
            {
                if (rings.Contains(curve))
                    continue;
                curve.GetRange(out curveMinX, out curveMaxX, out curveMinY, out curveMaxY, true, false, z1.GraphPane);
                min = Math.Min(min, curveMinX);
                min = Math.Min(min, curveMinY);
                max = Math.Max(max, curveMaxX);
                max = Math.Max(max, curveMaxY);
            }
            min = Math.Floor(min);
            max = Math.Ceiling(max);


            // Example: x from -1.3 to 0.8 and y from -0.4 to 1.6 round to -2 and 2, so axisMax is
            // 2 and ringCount is 4.
            axisMax = Math.Max(Math.Abs(min), Math.Abs(max));
            // The lower limit is the negated outer radius, not the rounded minimum.
            Double axisMin = -axisMax;
            ringCount = Convert.ToInt32(axisMax) * 2;

     

            // The cap applies from axisMax 6 upward, which would otherwise give 12 rings.
            if (ringCount > 10)
                ringCount = 10;
        
            z1.GraphPane.XAxis.Scale.Min = axisMin;
            z1.GraphPane.XAxis.Scale.Max = axisMax;
            z1.GraphPane.YAxis.Scale.Max = axisMax;
            z1.GraphPane.YAxis.Scale.Min = axisMin;
            // The same symmetric limits are copied to Zoom.
            Zoom.minX = axisMin;
            Zoom.maxX = axisMax;
            Zoom.minY = axisMin;
            Zoom.maxY = axisMax;
        }

        protected override void UpdateGraph(Chart.GraphInfo gi, DataProfile logger, DataProfile refLogger, int loggerIndex)
        {
            base.UpdateGraph(gi, logger, refLogger, loggerIndex);
            CorrectAspectRatio();
        }
     
        public override int AddGraph(DataProfile logger, DataProfile refLogger, String graphName, String category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            int index = base.AddGraph(logger, refLogger, graphName, category, colorIndex, xColumnIndex, yColumnIndex, lapList);
            if (index == -1)
                return -1;           
            
            new EllipseObj(0, 0, 30, 30, Color.DarkSlateGray, lineColors[CalculateColorIndex(colorIndex, lapList[0])]);
          
            Refresh();
            
            // Index among data curves only: with 4 rings and 2 data curves this returns 6 - 1 - 4
            // = 1.
            return z1.GraphPane.CurveList.Count - 1 - rings.Length;
        }
         
        /// <summary>
        /// Resizing repositions the marker and redraws, which also rebuilds the rings.
        /// </summary>
        private void Plot_Resize(object sender, EventArgs e)
        {
            ResizeMarker();
            Refresh();
        }
         
        /// <summary>
        /// Rings are rebuilt and the aspect ratio corrected before AxisChange recalculates the
        /// scales, then base.Refresh redraws.
        /// </summary>
        public override void Refresh()
        {
            ConfigureAxes();
            CorrectAspectRatio();

            z1.AxisChange();
            base.Refresh();
        }
    }
}
