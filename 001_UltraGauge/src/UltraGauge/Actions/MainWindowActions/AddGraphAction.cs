using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;

namespace UltraGauge.Actions.MainWindowActions
{
    /// <summary>
    /// Toggles one line graph (a data column of one logger) on a line chart: Do adds the graph when
    /// the chart does not show it yet and removes it when it does, Undo reverses what Do did.
    /// </summary>
    class AddGraphAction : MainWindowAction
    {
        private LineChart chart;
        private DataProfile logger;
        private DataProfile refLogger;
        private int colorIndex;
        private int xColumnIndex;
        private string graphName;
        private string category;
        private List<int> lapList;
        private bool added;

        /// <param name="host">The chart's host; the chart lays its panes out in it itself.</param>
        /// <param name="colorIndex">The logger's index in the project, which picks the line colours.</param>
        /// <param name="graphName">The data column to graph.</param>
        /// <param name="category">The column's data category, or null.</param>
        public AddGraphAction(IActionHandler actionHandler, LineChart chart, WindowsFormsHost host, DataProfile logger, DataProfile refLogger, int colorIndex, int xColumnIndex, string graphName, string category, List<int> lapList)
            : base(actionHandler)
        {
            this.chart = chart;
            this.logger = logger;
            this.refLogger = refLogger;
            this.colorIndex = colorIndex;
            this.xColumnIndex = xColumnIndex;
            this.graphName = graphName;
            this.category = category;
            // Copied, so later lap selections do not change what a redo draws.
            this.lapList = new List<int>(lapList);
        }

        public override void Do()
        {
            added = chart.FindGraph(graphName, logger.DataFilename) == null;
            if (added)
                AddGraph();
            else
                RemoveGraph();
        }

        public override void Undo()
        {
            if (added)
                RemoveGraph();
            else
                AddGraph();
        }

        private void AddGraph()
        {
            actionHandler.OnAddChartGraph(chart, logger, refLogger, graphName, category, colorIndex, xColumnIndex, logger.GetColumnIndex(graphName), lapList);
        }

        private void RemoveGraph()
        {
            actionHandler.OnRemoveChartGraph(chart, graphName, logger.DataFilename);
        }

        public override String Tag
        {
            get { return added ? @"AddGraphAction" : @"RemoveGraphAction"; } // don't translate
        }
    }
}
