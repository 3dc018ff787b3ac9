/*
 * An undoable action that takes one lap off a chart in an analysis tab. Do has the action handler
 * remove the lap at lapIndex for the given chart type and tab.
 */
using UltraGauge.Actions.MainWindowActions;

namespace LapActions {
    class RemoveLapAction : MainWindowAction {
        int lapIndex;
        UltraGauge.Chart.ChartType chartType;
        UltraGauge.UltraGaugeWindow.AnalysisTabInfo tabInfo;

        public RemoveLapAction(IActionHandler actionHandler, UltraGauge.Chart.ChartType chartType, UltraGauge.UltraGaugeWindow.AnalysisTabInfo tabInfo, int lapIndex) : base(actionHandler) {
            this.lapIndex = lapIndex;
            this.chartType = chartType;
            this.tabInfo = tabInfo;
        }

        public override void Do() {
            actionHandler.ChartOnRemoveLap(chartType, tabInfo, lapIndex);
        }

        public override void Undo() {
            // Undo adds a lap back at the same index for the same chart type and tab, so the pair
            // restores the lap's position.
            actionHandler.ChartOnAddLap(chartType, tabInfo, lapIndex);
        }

        public override string Tag {
			get { return "RemoveLapAction"; }
		}
    }
}
