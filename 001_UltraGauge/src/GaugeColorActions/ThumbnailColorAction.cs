/*
 * Makes a change of the gauge thumbnail background color undoable. The old and new colors are
 * captured once at construction, and Do and Undo write one or the other to the gauge's
 * ThumbnailBackgroundColorSettings.PreColor and then notify the handler.
 */
using System.Drawing;

using UltraGauge;
using UltraGauge.Actions.GaugeDesignerActions;

namespace GaugeColorActions
{
	// An action that sets the GaugeThumbnailBackgroundColor property and notifies the listeners of the change
	internal class ThumbnailColorAction : GaugeDesignerAction
	{
		Color oldColor;
		Color newColor;

		public ThumbnailColorAction( IActionHandler actionHandler, Color oldColor, Color newColor ) : base( actionHandler )
		{
			this.oldColor = oldColor;
			this.newColor = newColor;
		}

		public override void Do()
		{
			// The component is cast to Gauge, so a handler returning a component of another type
			// makes this throw InvalidCastException.
			Gauge gauge = (Gauge) actionHandler.GetComponent(null);
			gauge.ThumbnailBackgroundColorSettings.PreColor = newColor;
			// The notification follows the write so listeners read the color just set.
			actionHandler.OnGaugeThumbnailBackgroundColorChanged();
		}

		public override void Undo()
		{
			Gauge gauge = (Gauge) actionHandler.GetComponent(null);
			gauge.ThumbnailBackgroundColorSettings.PreColor = oldColor;
			actionHandler.OnGaugeThumbnailBackgroundColorChanged();
		}

		public override string Tag
		{
			get { return "Change Gauge Thumbnail Color"; }
		}
	}
}
