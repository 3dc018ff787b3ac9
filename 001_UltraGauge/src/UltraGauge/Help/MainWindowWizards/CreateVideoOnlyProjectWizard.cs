using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UltraGauge.Help.MainWindowWizards
{
	/// <summary>A wizard that walks the user through the steps to create a Video Only Project.</summary>
	public class CreateVideoOnlyProjectWizard : HowToWizard
	{
		/// <summary>Initialize the wizard instance.</summary>
		/// <param name="window">The main window that spawned the wizard.</param>
		/// <param name="fromWelcomeDialog">True if the wizard was spawn from the Welcome dialog.</param>
		public CreateVideoOnlyProjectWizard(UltraGaugeWindow window, bool fromWelcomeDialog) : base(window)
		{
			title = UltraGauge.Properties.Resources.Wizard_CreateVideoOnlyProject;

			// Create a new project:
			WizardStep step = new WizardStep(fromWelcomeDialog ? 
				UltraGauge.Properties.Resources.WizardStep_NewProjectFromWelcomeDialog :
				UltraGauge.Properties.Resources.WizardStep_NewProject);
			// Projects started from the Welcome dialog skip the File and Edit menu highlights
			// because that step tells the user to act in the dialog instead.
			if (!fromWelcomeDialog)
			{
				step.RelatedControls.Add(window.fileMenuItem);
				step.RelatedControls.Add(window.editMenuItem);
			}
			steps.Add(step);

			// Add Video Input File:
			step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_AddVideoInputFile);
			step.RelatedControls.Add(window.gaugeTabItem);
			step.RelatedControls.Add(window.moveUpButton);
			steps.Add(step);

			// Trim Video to a Specific Clip:
			step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_TrimVideo);
			// The slider and both adorner thumbs are highlighted together, since trimming uses the
			// thumbs to set the clip's start and end.
			step.RelatedControls.Add(window.videoSlider);
			step.RelatedControls.Add(window.videoSliderAdorner.StartThumb);
			step.RelatedControls.Add(window.videoSliderAdorner.EndThumb);
			steps.Add(step);

			// Edit Titles:
			step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_EditTitles);
			step.RelatedControls.Add(window.gaugeTabItem);
			step.RelatedControls.Add(window.addGaugeButton);
			step.RelatedControls.Add(window.removeGaugeButton);
			steps.Add(step);

			// Create Gauge Video.
			step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_CreateVideo);
			// Steps are shown in the order they are added to the list, so this final step assumes
			// the earlier ones have set up inputs and titles.
			step.RelatedControls.Add(window.gaugeTabItem);
			step.RelatedControls.Add(window.createVideoButton);
			step.RelatedControls.Add(window.ProfileComboBox);
			step.RelatedControls.Add(window.fileMenuItem);
			step.RelatedControls.Add(window.helpMenuItem);
			steps.Add(step);
		}
	}
}
