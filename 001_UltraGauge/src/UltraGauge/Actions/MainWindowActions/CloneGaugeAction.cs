using System;
using System.Collections.Generic;

namespace UltraGauge.Actions.MainWindowActions
{
    /// <summary>
    /// Copies a project gauge's folder under a new name and places the copy at the original's
    /// position, bound to the same data as the original's inputs.
    /// </summary>
    class CloneGaugeAction : MainWindowAction
    {
        private string gaugeName;
        private string newGaugeName;
        private float x;
        private float y;
        private IList<InputMapping> inputMappings;

        public CloneGaugeAction(IActionHandler actionHandler, string gaugeName, float x, float y, IList<Input> gaugeInputs, string newGaugeName)
            : base(actionHandler)
        {
            this.gaugeName = gaugeName;
            this.newGaugeName = newGaugeName;
            this.x = x;
            this.y = y;

            inputMappings = new List<InputMapping>();
            foreach (Input input in gaugeInputs)
            {
                inputMappings.Add(new InputMapping(input.Name, input.DataFileIndex, input.DataColumnName, input.FromFastestLapSamePos));
            }
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            GaugeManager.Singleton.CopyProjectGauge(gaugeName, newGaugeName);

            GaugeSettings newGaugeSettings = new GaugeSettings(newGaugeName);
            newGaugeSettings.X = x;
            newGaugeSettings.Y = y;
            foreach (InputMapping map in inputMappings)
            {
                newGaugeSettings.InputMappings.Add(map.GaugeInput, new InputMapping(map));
            }
            // The gauge list is rebuilt from the settings, which loads the copy.
            project.GaugeSettingsList.Add(newGaugeSettings);
            actionHandler.OnGaugeListChanged(new int[] { project.GaugeSettingsList.Count - 1 });
        }

        public override void Undo()
        {
            RemoveAddedGauge(newGaugeName, "Unable to delete the cloned gauge from the project's Gauges directory.");
        }

        public override String Tag
        {
            get { return @"CloneGaugeAction"; } // don't translate
        }
    }
}
