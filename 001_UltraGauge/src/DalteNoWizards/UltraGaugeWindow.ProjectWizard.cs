using System.Windows;
using UltraGauge;
using UltraGauge.Help;
using UltraGauge.Properties;

namespace DalteNoWizards
{
	/// <summary>
	/// Guided how-to that walks the user through building a chase-camera data video project; each
	/// step lists the window controls it relates to.
	/// </summary>
	class CreateDalteNoProjectWizard : UltraGauge.Help.HowToWizard
	{
		public CreateDalteNoProjectWizard(UltraGaugeWindow p, bool welcomeDialog)
			: base(p)
		{
            this.title = Resources.Wizard_CreateDalteNoDataVideoProject;
            // Started from the welcome dialog the step text differs and no menu items are linked,
            // since the user has not reached the menus yet.
            WizardStep dalteNoSettings = new WizardStep(welcomeDialog ? Resources.WizardStep_NewProjectFromWelcomeDialog : Resources.WizardStep_NewProject);
            if (!welcomeDialog)
            {
                dalteNoSettings.RelatedControls.Add(p.fileMenuItem);
                dalteNoSettings.RelatedControls.Add(p.editMenuItem);
            }
            // Steps are shown in the order they are added here, so this order is the order of the
            // walkthrough.
            this.steps.Add(dalteNoSettings);

            WizardStep addVideo = new WizardStep(Resources.WizardStep_AddDalteNoDataVideoInputFile);
            addVideo.RelatedControls.Add(p.gaugeTabItem);
            addVideo.RelatedControls.Add(p.moveUpButton);
            this.steps.Add(addVideo);

            // Setting start/finish needs the data tab, logger choice, the slider and playback
            // controls together, because the user scrubs the video to mark the points.
            WizardStep setStartFinish = new WizardStep(Resources.WizardStep_DalteNoSetStartFinish);
            setStartFinish.RelatedControls.Add(p.dataTabItem);
            setStartFinish.RelatedControls.Add(p.loggerComboBox);
            setStartFinish.RelatedControls.Add(p.videoSlider);
            setStartFinish.RelatedControls.Add(p.closedCourseCheckBox);
            setStartFinish.RelatedControls.Add(p.playButton);
            setStartFinish.RelatedControls.Add(p.pauseButton);
            this.steps.Add(setStartFinish);

            WizardStep projectComplete = new WizardStep(Resources.WizardStep_DalteNoProjectComplete);
            projectComplete.RelatedControls.Add(p.gaugeTabItem);
            projectComplete.RelatedControls.Add(p.projectLoadButton);
            projectComplete.RelatedControls.Add(p.ProfileComboBox);
            projectComplete.RelatedControls.Add(p.fileMenuItem);
            projectComplete.RelatedControls.Add(p.helpMenuItem);
            this.steps.Add(projectComplete);

            WizardStep analyze = new WizardStep(Resources.WizardStep_AnalyzeYourData);
            analyze.RelatedControls.Add(p.videoTabItem);
            analyze.RelatedControls.Add(p.analysisTabItem);
            analyze.RelatedControls.Add(p.FirstInputComboBox);
            analyze.RelatedControls.Add(p.FirstColumnComboBox);
            analyze.RelatedControls.Add(p.FirstLapComboBox);
            analyze.RelatedControls.Add(p.SecondInputComboBox);
            analyze.RelatedControls.Add(p.SecondColumnComboBox);
            analyze.RelatedControls.Add(p.SecondLapComboBox);
            this.steps.Add(analyze);

            WizardStep trim = new WizardStep(Resources.WizardStep_TrimVideo);
            trim.RelatedControls.Add(p.videoSlider);
            // The trim thumbs live on the slider adorner, so they are linked apart from the slider
            // itself.
            trim.RelatedControls.Add(p.videoSliderAdorner.StartThumb);
            trim.RelatedControls.Add(p.videoSliderAdorner.EndThumb);
            this.steps.Add(trim);

            WizardStep titles = new WizardStep(Resources.WizardStep_EditTitles);
            titles.RelatedControls.Add(p.gaugeTabItem);
            titles.RelatedControls.Add(p.addGaugeButton);
            titles.RelatedControls.Add(p.removeGaugeButton);
            this.steps.Add(titles);

            WizardStep createVideo = new WizardStep(Resources.WizardStep_CreateVideo);
            createVideo.RelatedControls.Add(p.gaugeTabItem);
            createVideo.RelatedControls.Add(p.projectLoadButton);
            createVideo.RelatedControls.Add(p.ProfileComboBox);
            createVideo.RelatedControls.Add(p.fileMenuItem);
            createVideo.RelatedControls.Add(p.helpMenuItem);
            this.steps.Add(createVideo);
            
		}
	}
}
