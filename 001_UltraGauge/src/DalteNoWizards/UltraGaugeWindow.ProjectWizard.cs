/*
 * Assembles the step list for the guided new-project walkthrough. The constructor sets the wizard
 * title, then appends eight steps to the base class's steps list in a fixed order. Each step is
 * built from resource text and given the window controls that belong to it. The welcomeDialog flag
 * changes only the first step: it picks that step's text and decides whether the File and Edit
 * menus are attached. Every control is read from the window passed in, so its tab items, menus,
 * buttons, combo boxes and the slider adorner's thumbs must exist before the wizard is built.
 */
using System.Windows;
using UltraGauge;
using UltraGauge.Help;
using UltraGauge.Properties;

namespace DalteNoWizards
{
	class CreateDalteNoProjectWizard : UltraGauge.Help.HowToWizard
	{
		public CreateDalteNoProjectWizard(UltraGaugeWindow window, bool welcomeDialog)
			: base(window)
		{
            this.title = Resources.Wizard_CreateDalteNoDataVideoProject;
            WizardStep dalteNoSettings = new WizardStep(welcomeDialog ? Resources.WizardStep_NewProjectFromWelcomeDialog : Resources.WizardStep_NewProject);
            // Started from the welcome dialog, the first step links no controls; otherwise it
            // points at the File and Edit menus.
            if (!welcomeDialog)
            {
                dalteNoSettings.RelatedControls.Add(window.fileMenuItem);
                dalteNoSettings.RelatedControls.Add(window.editMenuItem);
            }
            this.steps.Add(dalteNoSettings);

            WizardStep addVideo = new WizardStep(Resources.WizardStep_AddDalteNoDataVideoInputFile);
            addVideo.RelatedControls.Add(window.gaugeTabItem);
            addVideo.RelatedControls.Add(window.moveUpButton);
            this.steps.Add(addVideo);

            WizardStep setStartFinish = new WizardStep(Resources.WizardStep_DalteNoSetStartFinish);
            setStartFinish.RelatedControls.Add(window.dataTabItem);
            setStartFinish.RelatedControls.Add(window.loggerComboBox);
            setStartFinish.RelatedControls.Add(window.videoSlider);
            setStartFinish.RelatedControls.Add(window.closedCourseCheckBox);
            setStartFinish.RelatedControls.Add(window.playButton);
            setStartFinish.RelatedControls.Add(window.pauseButton);
            this.steps.Add(setStartFinish);

            WizardStep projectComplete = new WizardStep(Resources.WizardStep_DalteNoProjectComplete);
            projectComplete.RelatedControls.Add(window.gaugeTabItem);
            projectComplete.RelatedControls.Add(window.projectLoadButton);
            projectComplete.RelatedControls.Add(window.ProfileComboBox);
            projectComplete.RelatedControls.Add(window.fileMenuItem);
            projectComplete.RelatedControls.Add(window.helpMenuItem);
            this.steps.Add(projectComplete);

            // The analysis step links both sets of input, column and lap selectors, the first set
            // and the second.
            WizardStep analyze = new WizardStep(Resources.WizardStep_AnalyzeYourData);
            analyze.RelatedControls.Add(window.videoTabItem);
            analyze.RelatedControls.Add(window.analysisTabItem);
            analyze.RelatedControls.Add(window.FirstInputComboBox);
            analyze.RelatedControls.Add(window.FirstColumnComboBox);
            analyze.RelatedControls.Add(window.FirstLapComboBox);
            analyze.RelatedControls.Add(window.SecondInputComboBox);
            analyze.RelatedControls.Add(window.SecondColumnComboBox);
            analyze.RelatedControls.Add(window.SecondLapComboBox);
            this.steps.Add(analyze);

            WizardStep trim = new WizardStep(Resources.WizardStep_TrimVideo);
            trim.RelatedControls.Add(window.videoSlider);
            // The trim step links the slider itself and both thumbs of its adorner.
            trim.RelatedControls.Add(window.videoSliderAdorner.StartThumb);
            trim.RelatedControls.Add(window.videoSliderAdorner.EndThumb);
            this.steps.Add(trim);

            WizardStep titles = new WizardStep(Resources.WizardStep_EditTitles);
            titles.RelatedControls.Add(window.gaugeTabItem);
            titles.RelatedControls.Add(window.addGaugeButton);
            titles.RelatedControls.Add(window.removeGaugeButton);
            this.steps.Add(titles);

            WizardStep createVideo = new WizardStep(Resources.WizardStep_CreateVideo);
            createVideo.RelatedControls.Add(window.gaugeTabItem);
            createVideo.RelatedControls.Add(window.createVideoButton);
            createVideo.RelatedControls.Add(window.ProfileComboBox);
            createVideo.RelatedControls.Add(window.fileMenuItem);
            createVideo.RelatedControls.Add(window.helpMenuItem);
            this.steps.Add(createVideo);
            
		}
	}
}
