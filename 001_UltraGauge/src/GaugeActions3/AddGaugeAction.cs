using System;
using System.Collections.Generic;
using UltraGauge.Actions.MainWindowActions;
using UltraGauge.Actions;
using System.IO;

namespace GaugeActions3
{
    /// <summary>Class for a action to add a gauge from the toolbox</summary>
    class AddGaugeAction : UltraGauge.Actions.MainWindowActions.MainWindowAction
    {
        // The id of gauge to add
        private string gaugeId;

        // The string id of the gauge in the project sandbox
        private string sandboxGaugeId;

        // The x origin of the new gauge
        private float x;

        // The y origin of the new gauge
        private float y;
        
        // The string of the temporary directory containing the gauge being added
        private string tempDir;

        // The new gauge's input mappings
        private IList<UltraGauge.InputMapping> gaugeInputMappings;


        /// <summary> Constructor </summary>
        public AddGaugeAction(UltraGauge.Actions.MainWindowActions.IActionHandler actionHandler, string gaugeId, float x, float y, 
            IList<UltraGauge.Input> gaugeInputs) : base(actionHandler)
        {
            gaugeInputMappings = new List<UltraGauge.InputMapping>();

            this.gaugeId = gaugeId;
            this.x = x;
            this.y = y;

            // The toolbox gauge is copied when the action is built, not in Do, so a missing
            // toolbox directory fails before the action is run.
            tempDir = UltraGauge.GaugeManager.Singleton.CopyToolboxGaugeToTempDir(gaugeId);
            if (tempDir == null)
                throw new Exception("Unable to copy selected toolbox gauge: the gauge's directory could not be found.");

            foreach (UltraGauge.Input input in gaugeInputs)
            {
                // Each mapping starts with data file index -1 and a null column, so new gauge
                // inputs are not bound to any data. AutoHookUpGauge in Do may bind them later.
                gaugeInputMappings.Add(new UltraGauge.InputMapping(input.Name, -1, null, input.FromFastestLapSamePos));
            }
        }

        /// <summary> Override of UltraGauge.UndoActionAction method </summary>
        public override void Do()
        {
            // toolbox ids are just the directory under the root toolbox folder, so copy the ID directly
            UltraGauge.Project project = actionHandler.GetProject();

            // copy from the temp directory to the sandbox, but let us know the new id in the sandbox
            sandboxGaugeId = UltraGauge.GaugeManager.Singleton.CopyTempDirGaugeToProjectSandbox(this.tempDir, gaugeId);
            if (sandboxGaugeId == null)
                throw new Exception("Unable to copy gauge from the toolbox to the project's sandbox.");

            // create the new gauge entry
            UltraGauge.GaugeSettings newGaugeSettings = new UltraGauge.GaugeSettings(sandboxGaugeId);
            newGaugeSettings.X = x;
            newGaugeSettings.Y = y;
            foreach (UltraGauge.InputMapping map in gaugeInputMappings)
            {
                // A fresh copy of each mapping is made, so running Do again after Undo never
                // shares mapping objects between gauge settings.
                newGaugeSettings.InputMappings.Add(map.GaugeInput, new UltraGauge.InputMapping(map.GaugeInput, map.DataFileIndex, map.DataColumn, map.FromFastestLapSamePos));
            }

            // add the new gauge to the list of gauge metadata
            project.GaugeSettingsList.Add(newGaugeSettings);
            
            // create the new gauge
            string gaugeDir = Path.Combine(Path.Combine(UltraGauge.ProjectManager.Singleton.ProjectSandboxDir, UltraGauge.Gauge.GaugesRootDir), sandboxGaugeId);
            UltraGauge.Gauge newGauge = new UltraGauge.Gauge(gaugeDir);
            project.Gauges.Add(newGauge);
            actionHandler.AutoHookUpGauge(newGauge);                
            
            // notify listeners of the change
            actionHandler.OnGaugeListChanged(new int[1] { project.GaugeSettingsList.Count - 1 });
        }

        /// <summary> Override of UltraGauge.UndoActionAction method </summary>
        public override void Undo()
        {
            UltraGauge.Project project = actionHandler.GetProject();

            // first release our project (this is required so delete can delete files)
            actionHandler.ReleaseProjectGauges();

            // then delete this gauge
            if (!UltraGauge.GaugeManager.Singleton.DeleteProjectGauge(project, sandboxGaugeId))
                throw new Exception("Unable to delete gauge from the project's Gauges directory.");

            // remove the gauge from the list of gauge metadata
            project.GaugeSettingsList.RemoveAt(project.GaugeSettingsList.Count - 1);
            
            // notify listeners of the change
            actionHandler.OnGaugeListChanged(null);            
        }

        /// <summary>Override of UltraGauge.Actions.UndoActionAction class</summary>
        public override string Tag
        {
            get
            {
                return "add_face";
            }
        }
    }
}
