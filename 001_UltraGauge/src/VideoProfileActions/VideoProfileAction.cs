/*
 * Makes a change of the project's VideoProfileName undoable: Do sets the new name and Undo
 * restores the old one, and OnVideoProfileChanged is raised after each write so listeners see the
 * updated name.
 */
using UltraGauge;
using UltraGauge.Actions;
using UltraGauge.Actions.MainWindowActions;

namespace VideoProfileActions
{
	// An action that sets the project's VideoProfileName property and notifies the listeners of the change
	internal class VideoProfileAction : MainWindowAction
	{
		private string newProfileName;
		private string oldProfileName;

		public VideoProfileAction( IActionHandler actionHandler, string oldProfileName, string newProfileName )
			: base( actionHandler )
		{
			this.newProfileName = newProfileName;
			this.oldProfileName = oldProfileName;
		}

		public override void Do()
		{
			// The project is fetched on every call instead of being stored, so Do and Undo act on
			// whichever project the handler returns at that moment.
			Project project = actionHandler.GetProject();
			project.VideoProfileName = newProfileName;
			actionHandler.OnVideoProfileChanged();
		}

		public override void Undo()
		{
			Project project = actionHandler.GetProject();
			project.VideoProfileName = oldProfileName;
			actionHandler.OnVideoProfileChanged();
		}

		public override string Tag
		{
			get { return "Change Video Profile"; }
		}
	}

}
