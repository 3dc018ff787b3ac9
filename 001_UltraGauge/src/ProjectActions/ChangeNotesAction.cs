/*
 * An undoable action that swaps the project's notes. Do writes the new text and Undo restores the
 * old one, each time on the handler's current project and followed by OnProjectAttributesChanged.
 */
using System.Windows.Controls;
using System.Windows;


using UltraGauge.Actions.MainWindowActions;


namespace ProjectActions
{
	class ChangeNotesAction : MainWindowAction
	{
		string oldNotes;
		string newNotes;

		/// <summary>
		/// Both texts are captured up front, so Do and Undo can be repeated in either order.
		/// </summary>
		public ChangeNotesAction(IActionHandler actionHandler, string oldNotes, string newNotes) : base(actionHandler)
		{
			this.oldNotes = oldNotes;
			this.newNotes = newNotes;
		}

		public override void Do()
		{
			UltraGauge.Project project = actionHandler.GetProject();
			project.Notes = newNotes;

			actionHandler.OnProjectAttributesChanged();
		}

		public override void Undo()
		{
			UltraGauge.Project project = actionHandler.GetProject();
			project.Notes = oldNotes;

			actionHandler.OnProjectAttributesChanged();
		}

		public override string Tag
		{
			get { return "NotesChanged"; }
		}
	}
}
