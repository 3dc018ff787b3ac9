using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace ChartZoomActions {
  /// <summary>
  /// Zooms in/out or pans a FixedAspectChart using various constraints.
  /// </summary>
  class ChartZoomAction : MainWindowAction {
    ZedGraph.ZedGraphControl zedGraphControl;
    Chart.ZoomInfo preOpZoomState;
    Chart.ZoomInfo postOpZoomState;
    Chart chart;

    /// <summary>
    /// Constructs a ChartZoomAction object.
    /// </summary>
    /// <param name="actionHandler">The actionHandler to use.</param>
    /// <param name="zedGraphControl">The ZedGraphControl to zoom in on.</param>
    /// <param name="chart">the chart to zoom in on.</param>
    /// <param name="preOpZoomState">The zoom state applied by Do.</param>
    /// <param name="postOpZoomState">The zoom state applied by Undo.</param>
    public ChartZoomAction(IActionHandler actionHandler, ZedGraph.ZedGraphControl zedGraphControl, Chart chart, Chart.ZoomInfo preOpZoomState, Chart.ZoomInfo postOpZoomState)
      : base(actionHandler) {
      ZedGraphControl = zedGraphControl;
      // The zoom states are copied so that later changes to the caller's objects cannot alter what
      // Do and Undo apply.
      PreOpZoomState = new Chart.ZoomInfo(preOpZoomState);
      PostOpZoomState = new Chart.ZoomInfo(postOpZoomState);
      this.Chart = chart;
    }

    /// <summary>
    /// A member of the MainWindowAction pure virtual functions.
    /// </summary>
    public override void Do() {
      // Do applies the state passed as preOpZoomState and Undo applies postOpZoomState, as the
      // constructor documents; callers must pass them in that order.
      actionHandler.OnFixedAspectChartZoom(ZedGraphControl, Chart, PreOpZoomState);
    }

    /// <summary>
    /// A member of the MainWindowAction pure virtual functions.
    /// </summary>
    public override void Undo() {
      actionHandler.OnFixedAspectChartZoom(ZedGraphControl, Chart, PostOpZoomState);
    }

    /// <summary>
    /// A member of the MainWindowAction pure virtual functions.
    /// </summary>
    public override string Tag {
      get { return "FixedAspectChartZoomAction"; }
    }

    ZedGraph.ZedGraphControl ZedGraphControl {
      get { return zedGraphControl; }
      set { zedGraphControl = value; }
    }

    Chart.ZoomInfo PreOpZoomState {
      get { return preOpZoomState; }
      set { preOpZoomState = value; }
    }

    Chart.ZoomInfo PostOpZoomState {
      get { return postOpZoomState; }
      set { postOpZoomState = value; }
    }

    Chart Chart {
      get { return chart; }
      set { chart = value; }
    }
  }
}
