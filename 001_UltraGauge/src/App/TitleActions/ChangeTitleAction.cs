/*
 * Undoable edit that replaces a project's start or end title with a new one and can put the old
 * one back. Each Do or Undo disposes the project's current title, installs a fresh TitleData built
 * from the stored one, and then calls OnTitleChanged on the handler.
 */
using System.Windows;
using UltraGauge.Actions.MainWindowActions;

namespace App.TitleActions
{
	internal class ChangeTitleAction : MainWindowAction
	{
		public ChangeTitleAction(IActionHandler actionHandler, bool isStartTitle, UltraGauge.TitleData oldTitle, UltraGauge.TitleData newTitle) : base(actionHandler)
		{
			this.isStartTitle = isStartTitle;
			this.oldTitle = new UltraGauge.TitleData(oldTitle);
			this.newTitle = new UltraGauge.TitleData(newTitle);
		}

		/// <summary>
		/// Gives the action's label, which depends only on which of the two titles it edits.
		/// </summary>
		public override string Tag
		{
			get
			{
				string result;
				if (this.isStartTitle)
				{
					result = UltraGauge.Resources.Strings.ChangeStartTitle;
				}
				else
				{
					result = UltraGauge.Resources.Strings.ChangeEndTitle;
				}
				return result;
			}
		}

		public override void Do()
		{
			UltraGauge.Project project = this.actionHandler.GetProject();
			if (this.isStartTitle)
			{
				project.StartTitle.Dispose();
				// The project always receives a new instance and never the stored newTitle itself,
				// so disposing the project's title on a later Undo or Do leaves the stored copy
				// untouched.
				project.StartTitle = new UltraGauge.TitleData(this.newTitle);
			}
			else
			{
				project.EndTitle.Dispose();
				project.EndTitle = new UltraGauge.TitleData(this.newTitle);
			}
			this.actionHandler.OnTitleChanged();
		}

		public override void Undo()
		{
			UltraGauge.Project project = this.actionHandler.GetProject();
			if (this.isStartTitle)
			{
				project.StartTitle.Dispose();
				project.StartTitle = new UltraGauge.TitleData(this.oldTitle);
			}
			else
			{
				project.EndTitle.Dispose();
				project.EndTitle = new UltraGauge.TitleData(this.oldTitle);
			}
			this.actionHandler.OnTitleChanged();
		}

		private bool isStartTitle = true;

		private UltraGauge.TitleData oldTitle;

		private UltraGauge.TitleData newTitle;
	}
}
