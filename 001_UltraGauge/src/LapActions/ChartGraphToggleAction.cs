using UltraGauge.Actions.MainWindowActions;

namespace LapActions {
    /// <summary>
    /// Adds a lap to the charts of an analysis tab (a lap check box was checked); the mirror of
    /// RemoveLapAction. lapIndex -1 stands for all laps and -2 for the fastest lap.
    /// </summary>
    class ChartGraphToggleAction : MainWindowAction {
        int lapIndex;
        UltraGauge.Chart.ChartType chartType;
        UltraGauge.UltraGaugeWindow.AnalysisTabInfo tabInfo;

        public ChartGraphToggleAction(IActionHandler actionHandler, UltraGauge.Chart.ChartType chartType, UltraGauge.UltraGaugeWindow.AnalysisTabInfo tabInfo, int lapIndex) : base(actionHandler) {
            this.lapIndex = lapIndex;
            this.chartType = chartType;
            this.tabInfo = tabInfo;
        }

        public override void Do() {
            actionHandler.ChartOnAddLap(chartType, tabInfo, lapIndex);
        }

        public override void Undo() {
            actionHandler.ChartOnRemoveLap(chartType, tabInfo, lapIndex);
        }

        public override string Tag {
            get { return "AddLapAction"; }
        }
    }
}
