/*
 * Plots GPS tracks for data loggers: for each chosen lap it plots the GPS Y column against the GPS
 * X column, shifting every point by the logger's LapStart. It overrides Chart's add, insert,
 * remove, update and marker hooks to add that offset and to redo axis setup and CorrectAspectRatio
 * after each change. Handlers on z1's GraphPane axis change and on z1's size change reapply the
 * axis settings and layout, so the map keeps its shape when resized. Loggers without both GPS
 * columns mapped are ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZedGraph;
using System.Xml;
using System.Xml.XPath;
using UltraGauge.Resources;

namespace UltraGauge
{
    public class MapChart : Chart
    {
        /// <summary>
        /// MapElementStr is the value saved as the chart-type attribute when the project is
        /// written.
        /// </summary>
        const string InputElementStr = "Input";
        const string MapElementStr = "Map";
        public const string MAP_NAME = "Map";
        GraphPane graphPane;

        /// <summary>
        /// Hooks ConfigureAxes into every axis recomputation and LayoutPane into every size change.
        /// </summary>
        public MapChart(ChartType chartType) : base(chartType)
        {
            z1.GraphPane.AxisChangeEvent += AxisChangeEventHandler;
            z1.SizeChanged += LayoutPane;
        }

        GraphPane Pane
        {
            get { return graphPane; }
            set { graphPane = value; }
        }

        /// <summary>
        /// A GPS column index of -1 means that column is not mapped, so nothing is plotted. The
        /// logger's position in the project list is passed as the colour index.
        /// </summary>
        public override void ParseGraph(Project project, DataProfile logger, DataProfile refLogger, XPathNavigator graphNode, List<int> lapList)
        {
            if (logger == null || (logger.GpsXColumnIndex == -1) || (logger.GpsYColumnIndex == -1))
            {
                return;
            }

            AddGraph(logger, refLogger, Strings.Get("ui.chart.gps"), null, project.DataLoggerList.IndexOf(logger), logger.GetMappedColumnIndex(DataProfileManager.Singleton.GpsXDataType), 
                logger.GetMappedColumnIndex(DataProfileManager.Singleton.GpsYDataType), lapList);
        }

        public override int RemoveLapFromGraph(string graphName, DataProfile refLogger, string inputName,int lap)
        {
            // A result of -1 means nothing was removed, so the redraw is skipped.
            int results = base.RemoveLapFromGraph(graphName, refLogger, inputName, lap);
            if (results == -1)
                return results;

            Refresh();
            UpdateAxis();
            return results;
        }

        public override int RemoveAllLapsFromGraph(string graphName, string inputName)
        {
            // A result of -1 skips the redraw, the same as when a single lap is removed.
            int results = base.RemoveAllLapsFromGraph(graphName, inputName);
            if (results == -1)
                return results;

            Refresh();
            UpdateAxis();
            return results;
        }

        /// <summary>
        /// Returns the index of the last curve in z1's GraphPane instead of the base result. The
        /// base call gets null for refLogger and z1's GraphPane as the pane.
        /// </summary>
        public override int AddGraph(DataProfile logger, DataProfile refLogger, string graphName, string category, int colorIndex, int xColumnIndex, int yColumnIndex, List<int> lapList)
        {
            if (logger.GpsXColumnIndex == -1 || logger.GpsYColumnIndex == -1)
                return -1;
            int results = base.AddGraph(logger,null,z1.GraphPane, graphName,category, colorIndex, xColumnIndex,yColumnIndex, lapList);
            if (results == -1)
                return results;

            CorrectAspectRatio();
            Refresh();
            return z1.GraphPane.CurveList.Count - 1;
        }

        /// <summary>
        /// Order matters: axis settings first, then the aspect correction, then z1.AxisChange to
        /// recompute scales, and only then the base redraw.
        /// </summary>
        public override void Refresh()
        {
            ConfigureAxes();

            CorrectAspectRatio();
            z1.AxisChange();
            base.Refresh();
        }

        public override Chart.GraphInfo RemoveGraph(string graphName, string inputName)
        {
            // An unknown graph returns null without a redraw.
            int index = GetGraphIndex(graphName, inputName);
            if (index == -1)
                return null;

            Refresh();
            return base.RemoveGraph(graphName, inputName);
        }


        protected override void UpdateGraph(GraphInfo gi,DataProfile logger, DataProfile refLogger,int loggerIndex)
        {
            base.UpdateGraph(gi,logger, refLogger,loggerIndex);

            CorrectAspectRatio();
        }

        /// <summary>
        /// Works in two passes: first it sums the row counts of the laps to size the arrays, then
        /// it fills them lap after lap in lapList order. For laps [2, 3] with 100 and 50 rows, the
        /// result has 150 points, and lap 2 fills indexes 0 to 99. An empty lapList gives an empty
        /// point list.
        /// </summary>
        protected override FilteredPointList BuildFilteredPointList(DataProfile logger, int xColumnIndex, int yColumnIndex, List<int> lapList)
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

                // positions are relative to the lap start
                double startTimeX = logger.LapStart.X;
                double startTimeY = logger.LapStart.Y;

                for (int row = rowOffset; row < totalRows; row++,index++)
                {
                    x[index] = logger.GetDataValueAtRowIndex(row, xColumnIndex) - startTimeX;
                    y[index] = logger.GetDataValueAtRowIndex(row, yColumnIndex) - startTimeY;
                }
            }
            return new FilteredPointList(x, y);
        }

        /// <summary>
        /// Both axes cross at 0, and the points are offset by LapStart, so the axes meet at the
        /// logger's LapStart position.
        /// </summary>
        public override void ConfigureAxes()
        {
            // x axis scale

            z1.GraphPane.XAxis.Scale.FormatAuto = true;
            z1.GraphPane.XAxis.Title.IsVisible = false;
            z1.GraphPane.XAxis.Scale.IsVisible = true;
            z1.GraphPane.XAxis.Scale.IsLabelsInside = true;
            z1.GraphPane.XAxis.Scale.IsSkipFirstLabel = true;
            z1.GraphPane.XAxis.Scale.IsSkipLastLabel = true;
            z1.GraphPane.XAxis.Scale.IsLabelsInside = true;
            // Cross = 0.0 draws the X axis where Y is 0, not at the bottom edge of the pane.
            z1.GraphPane.XAxis.Cross = 0.0;
            z1.GraphPane.XAxis.MajorTic.IsOutside = false;
            z1.GraphPane.XAxis.MajorTic.IsOpposite = false;
            z1.GraphPane.XAxis.MajorTic.IsCrossInside = true;
            z1.GraphPane.XAxis.MajorTic.IsCrossOutside = false;
            z1.GraphPane.XAxis.MinorTic.IsAllTics = false;
            z1.GraphPane.XAxis.MinorTic.IsOutside = false;
            z1.GraphPane.XAxis.MinorTic.IsOpposite = false;
            z1.GraphPane.XAxis.MajorGrid.IsVisible = false;
            z1.GraphPane.XAxis.MinorGrid.IsVisible = false;
            z1.GraphPane.XAxis.Scale.MaxGrace = 0.0; // dont leaver a margin to show between curve ends and axis define, keeps left right equal

            // y axis scale
            z1.GraphPane.YAxis.Scale.FormatAuto = true;
            z1.GraphPane.YAxis.Title.IsVisible = false;
            z1.GraphPane.YAxis.Scale.IsVisible = true;
            z1.GraphPane.YAxis.Scale.IsLabelsInside = true;
            z1.GraphPane.YAxis.Scale.IsSkipFirstLabel = true; ;
            z1.GraphPane.YAxis.Scale.IsSkipLastLabel = true;
            z1.GraphPane.YAxis.Scale.IsLabelsInside = true;
            z1.GraphPane.YAxis.Cross = 0.0;
            z1.GraphPane.YAxis.MajorTic.IsOutside = false;
            z1.GraphPane.YAxis.MajorTic.IsOpposite = false;
            z1.GraphPane.YAxis.MajorTic.IsCrossInside = true;
            z1.GraphPane.YAxis.MajorTic.IsCrossOutside = false;
            z1.GraphPane.YAxis.MinorTic.IsAllTics = false;
            z1.GraphPane.YAxis.MinorTic.IsOpposite = false;
            z1.GraphPane.YAxis.MinorTic.IsOutside = false;
            z1.GraphPane.YAxis.MajorGrid.IsVisible = false;
            z1.GraphPane.YAxis.MinorGrid.IsVisible = false;
            z1.GraphPane.YAxis.Scale.MaxGrace = 0.0;  // dont leaver a margin to show between curve ends and axis define, keeps left right equal
        }

        public override void AddGraphAttributes(XmlDocument xmldoc, XmlElement node, GraphInfo gi)
        {
            base.AddGraphAttributes(xmldoc, node, gi);
        }

        public override void AddChartAttributes(XmlDocument xmldoc, XmlElement node)
        {
            // Writes only the chart type and does not call the base, so no other chart-level
            // attributes are saved for a map.
            XMLTools.AddAttribute(xmldoc, node, ProjectFile.CHART_TYPE_ATTRIB, MapElementStr);
        }

        public override int InsertLapIntoGraph(DataProfile logger, DataProfile refLogger, GraphPane pane, string graphName, int colorIndex, int xColumnIndex, int yColumnIndex,List<int> lapList)
        {
            if (logger.GpsXColumnIndex == -1 || logger.GpsYColumnIndex == -1)
                return -1;

            // The base call gets z1's GraphPane in place of the pane argument.
            int results = base.InsertLapIntoGraph(logger, refLogger, z1.GraphPane, graphName, colorIndex, xColumnIndex, yColumnIndex, lapList);

            UpdateAxis();
            Refresh();
            return results;
        }

        # region Resizing and other UI checks on Map

        /// <summary>
        /// Runs on every axis recomputation, so the map's axis style is reapplied after each
        /// AxisChange.
        /// </summary>
        public void AxisChangeEventHandler(GraphPane pane)
        {
            ConfigureAxes();
        }

        /// <summary>
        /// On resize, the aspect is corrected before the axes are recomputed. The marker is then
        /// resized before the base redraw.
        /// </summary>
        void LayoutPane(object sender, EventArgs e)
        {
            CorrectAspectRatio();
            z1.AxisChange();
            ResizeMarker();
            base.Refresh();

        }
        #endregion

        # region Marker

        /// <summary>
        /// Applies the same LapStart offset as BuildFilteredPointList, so the marker lands on the
        /// plotted track. Only closestRow is used.
        /// </summary>
        protected override double GetMarkerX(ChartType chartType, GraphInfo gi, int refRow, int closestRow)
        {
                DataProfile logger = gi.logger;

            return logger.GetDataValueAtRowIndex(closestRow, logger.GpsXColumnIndex) - logger.LapStart.X;
        }

        /// <summary>
        /// Uses the Y value at closestRow minus LapStart.Y. The x and lap arguments are not used.
        /// </summary>
        protected override double GetMarkerY(ChartType chartType, GraphInfo gi,int refRow, int closestRow,double x,int lap)
        {
            DataProfile logger = gi.logger;
            return logger.GetDataValueAtRowIndex(closestRow, logger.GpsYColumnIndex) - logger.LapStart.Y;
        }

        #endregion
    }
}
