using System;

namespace UltraGauge.Actions.MainWindowActions
{
    /// <summary>
    /// Adds a new, empty gauge to the project under the name the user typed, placed at x, y.
    /// </summary>
    class AddGaugeAction : MainWindowAction
    {
        private string gaugeName;
        private float x;
        private float y;

        public AddGaugeAction(IActionHandler actionHandler, string gaugeName, float x, float y)
            : base(actionHandler)
        {
            this.gaugeName = gaugeName;
            this.x = x;
            this.y = y;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            GaugeManager.Singleton.CreateProjectGauge(gaugeName);

            GaugeSettings newGaugeSettings = new GaugeSettings(gaugeName);
            newGaugeSettings.X = x;
            newGaugeSettings.Y = y;
            // The gauge list is rebuilt from the settings, which loads the new gauge.
            project.GaugeSettingsList.Add(newGaugeSettings);
            actionHandler.OnGaugeListChanged(new int[] { project.GaugeSettingsList.Count - 1 });
        }

        public override void Undo()
        {
            RemoveAddedGauge(gaugeName, "Unable to delete the new gauge from the project's Gauges directory.");
        }

        public override String Tag
        {
            get { return @"AddGaugeAction"; } // don't translate
        }
    }
}
