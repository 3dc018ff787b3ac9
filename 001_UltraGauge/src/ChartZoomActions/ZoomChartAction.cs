using System.Collections.Generic;
using UltraGauge.Actions.MainWindowActions;
using ZedGraph;

namespace ChartZoomActions {
  /// <summary>
  /// Records a zoom or pan that the user already made on a line chart. It is created from the
  /// chart's ZoomEvent: each pane's current scale is the new state and the top of the pane's zoom
  /// stack, where the control saved the scale before the zoom, is the old one.
  /// </summary>
  class ZoomChartAction : MainWindowAction {
    ZedGraphControl zedGraphControl;
    List<ZoomState> oldZoomStates = new List<ZoomState>();
    List<ZoomState> newZoomStates = new List<ZoomState>();

    public ZoomChartAction(IActionHandler actionHandler, ZedGraphControl zedGraphControl)
      : base(actionHandler) {
      this.zedGraphControl = zedGraphControl;
      foreach (GraphPane pane in zedGraphControl.MasterPane.PaneList) {
        newZoomStates.Add(new ZoomState(pane, ZoomState.StateType.Zoom));
        // A pane with nothing saved gets null, which unzooms it fully on undo.
        oldZoomStates.Add(pane.ZoomStack.IsEmpty ? null : pane.ZoomStack.Top.Clone());
      }
    }

    public override void Do() {
      actionHandler.OnChartZoom(zedGraphControl, newZoomStates);
    }

    public override void Undo() {
      actionHandler.OnChartUnzoom(zedGraphControl, oldZoomStates);
    }

    public override string Tag {
      get { return "ChartZoomAction"; }
    }
  }
}
