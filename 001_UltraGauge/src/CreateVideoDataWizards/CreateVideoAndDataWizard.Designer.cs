namespace CreateVideoDataWizards
{
    internal class CreateVideoAndDataWizard : UltraGauge.Help.HowToWizard
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CreateVideoAndDataWizard(
              UltraGauge.UltraGaugeWindow window,
	      bool fromWelcomeDialog)
	      : base(window)
	    {
                    // For the wizard window title bar
		    title = UltraGauge.Properties.Resources.Wizard_CreateVideoAndDataProject;

		    // Create the wizard steps
		    UltraGauge.Help.WizardStep ws;

		    ws = new UltraGauge.Help.WizardStep(
			    fromWelcomeDialog ? UltraGauge.Properties.Resources.WizardStep_NewProjectFromWelcomeDialog : UltraGauge.Properties.Resources.WizardStep_NewProject);
		    if (!fromWelcomeDialog)
		    {
			    ws.RelatedControls.Add(window.fileMenuItem);
			    ws.RelatedControls.Add(window.editMenuItem);
		    }
		    steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(
                UltraGauge.Properties.Resources.WizardStep_AddVideoInputFile);
            ws.RelatedControls.Add(window.gaugeTabItem);
            ws.RelatedControls.Add(window.moveUpButton);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_AddDataInputFile);
            ws.RelatedControls.Add(window.gaugeTabItem);
            ws.RelatedControls.Add(window.moveDownButton);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_AddGaugesToProject);
            ws.RelatedControls.Add(window.creditsTabItem);
            ws.RelatedControls.Add(window.DataInputListBox);
            ws.RelatedControls.Add(window.addTitleButton);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_SynchronizeVideoAndData);
            ws.RelatedControls.Add(window.dataTabItem);
            ws.RelatedControls.Add(window.loggerComboBox);
            ws.RelatedControls.Add(window.videoSlider);
            ws.RelatedControls.Add(window.timeSlider);
            ws.RelatedControls.Add(window.previewSnapCheckBox);

            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_SetStartFinish);
            ws.RelatedControls.Add(window.dataTabItem);
            ws.RelatedControls.Add(window.loggerComboBox);
            ws.RelatedControls.Add(window.videoSlider);
            ws.RelatedControls.Add(window.timeSlider);
            ws.RelatedControls.Add(window.closedCourseCheckBox);
            ws.RelatedControls.Add(window.playButton);
            ws.RelatedControls.Add(window.pauseButton);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_AnalyzeYourData); // Analyze your data
            ws.RelatedControls.Add(window.videoTabItem);
            ws.RelatedControls.Add(window.analysisTabItem);
            ws.RelatedControls.Add(window.FirstInputComboBox);
            ws.RelatedControls.Add(window.FirstColumnComboBox);
            ws.RelatedControls.Add(window.FirstLapComboBox);
            ws.RelatedControls.Add(window.SecondInputComboBox);
            ws.RelatedControls.Add(window.SecondColumnComboBox);
            ws.RelatedControls.Add(window.SecondLapComboBox);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_TrimVideo);
            ws.RelatedControls.Add(window.videoSlider);
            ws.RelatedControls.Add(window.videoSliderAdorner.StartThumb);
            ws.RelatedControls.Add(window.videoSliderAdorner.EndThumb);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_EditTitles);
            ws.RelatedControls.Add(window.gaugeTabItem);
            ws.RelatedControls.Add(window.addGaugeButton);
            ws.RelatedControls.Add(window.removeGaugeButton);
            steps.Add(ws);

            ws = new UltraGauge.Help.WizardStep(UltraGauge.Properties.Resources.WizardStep_CreateVideo);
            ws.RelatedControls.Add(window.gaugeTabItem);
            ws.RelatedControls.Add(window.createVideoButton);
            ws.RelatedControls.Add(window.ProfileComboBox);
            ws.RelatedControls.Add(window.fileMenuItem);
            ws.RelatedControls.Add(window.helpMenuItem);
            steps.Add(ws);

        }
    }
}
