using UltraGauge.Actions.MainWindowActions;

namespace LapActions {
    /// <summary>
    /// Adds a lap to the charts of an analysis tab (a lap check box was checked): RemoveLapAction
    /// run the other way round. lapIndex -1 stands for all laps and -2 for the fastest lap.
    /// </summary>
    class ChartGraphToggleAction : RemoveLapAction {
        public ChartGraphToggleAction(IActionHandler actionHandler, UltraGauge.Chart.ChartType chartType, UltraGauge.UltraGaugeWindow.AnalysisTabInfo tabInfo, int lapIndex)
            : base(actionHandler, chartType, tabInfo, lapIndex) {
        }

        public override void Do() {
            base.Undo();
        }

        public override void Undo() {
            base.Do();
        }

        public override string Tag {
            get { return "AddLapAction"; }
        }
    }
}
