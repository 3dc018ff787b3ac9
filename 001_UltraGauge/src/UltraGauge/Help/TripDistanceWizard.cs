using UltraGauge;
using UltraGauge.Help;

namespace HelpWizard
{
	/// <summary>
	/// Guided how-to that walks the user through making a project template: open or create a
	/// project, pick the analysis graphs and the video profile, then save it as a template.
	/// </summary>
	class TripDistanceWizard : HowToWizard
	{
		public TripDistanceWizard(UltraGaugeWindow window)
			: base(window)
		{
			title = UltraGauge.Properties.Resources.Wizard_CreateProjectTemplate;

			// What a template keeps and what it leaves out; no control to point at yet.
			steps.Add(new WizardStep(UltraGauge.Properties.Resources.WizardStep_ExplainTemplate));

			WizardStep step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_CreateOrOpenProjectForTemplate);
			step.RelatedControls.Add(window.fileMenuItem);
			steps.Add(step);

			step = new WizardStep(UltraGauge.Properties.Resources.WizartStep_AnalysisGraphsForTemplate);
			step.RelatedControls.Add(window.videoTabItem);
			step.RelatedControls.Add(window.analysisTabItem);
			step.RelatedControls.Add(window.FirstColumnComboBox);
			step.RelatedControls.Add(window.SecondColumnComboBox);
			steps.Add(step);

			step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_SelectVideoProfile);
			step.RelatedControls.Add(window.gaugeTabItem);
			step.RelatedControls.Add(window.ProfileComboBox);
			steps.Add(step);

			step = new WizardStep(UltraGauge.Properties.Resources.WizardStep_SaveAsTemplate);
			step.RelatedControls.Add(window.fileMenuItem);
			steps.Add(step);
		}
	}
}
