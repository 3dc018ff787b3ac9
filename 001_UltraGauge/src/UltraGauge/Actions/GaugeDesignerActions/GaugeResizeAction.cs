/*
 * Makes a resize of the handler's current component undoable, holding the old and new width and
 * height. Do writes the new size and Undo the old, each followed by OnGaugeChanged. Since
 * SupportsAggregation is true, AggregateWith can merge a later resize into this one, keeping this
 * action's old size and taking the other's new size.
 */
using System;

namespace UltraGauge.Actions.GaugeDesignerActions
{
	public class GaugeResizeAction : GaugeDesignerAction
	{
		private float oldWidth;
		private float oldHeight;
		private float newWidth;
		private float newHeight;

		public GaugeResizeAction( IActionHandler actionHandler, float oldWidth, float oldHeight, float newWidth, float newHeight )
			: base( actionHandler )
		{
			this.oldWidth = oldWidth;
			this.oldHeight = oldHeight;
			this.newWidth = newWidth;
			this.newHeight = newHeight;
		}

		public override void Do()
		{
			Component selectedComponent = actionHandler.GetComponent(null);
			selectedComponent.Width = newWidth;
			selectedComponent.Height = newHeight;
			actionHandler.OnGaugeChanged();
		}

		public override void Undo()
		{
			Component selectedComponent = actionHandler.GetComponent(null);
			selectedComponent.Width = oldWidth;
			selectedComponent.Height = oldHeight;
			actionHandler.OnGaugeChanged();
		}

		public override bool AggregateWith( Action action )
		{
			// A direct cast, so passing an action of any other type throws InvalidCastException.
			// For example, merging 100x50 to 120x60 with 120x60 to 140x70 gives 100x50 to 140x70.
			GaugeResizeAction gra = (GaugeResizeAction) action;
			newWidth = gra.newWidth;
			newHeight = gra.newHeight;
			return true;
		}

        public override string Tag
		{
			get { return "Gauge resize"; }
		}

		public override bool SupportsAggregation
		{
			get { return true; }
		}
	}
}
