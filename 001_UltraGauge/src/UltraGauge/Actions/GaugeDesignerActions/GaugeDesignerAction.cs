/*
 * Base for designer undo steps: stores the action handler for subclasses and, by default, redoes a
 * step by running Do again.
 */
using System.Windows.Forms;

namespace UltraGauge.Actions.GaugeDesignerActions
{
	public abstract class GaugeDesignerAction : UltraGauge.Actions.Action
	{
		public GaugeDesignerAction(IActionHandler handler)
		{
			this.actionHandler = handler;
		}

		//subclasses must implement the do/undo and describe themselves.

		public bool ThrowDesignerChangedEvent {get; set;}
		
		public virtual void Redo()
		{
			this.Do();
		}

		protected IActionHandler actionHandler;
		
    }
}
