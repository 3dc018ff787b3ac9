/*
 * Renames one gauge as an undoable step: Do renames it from the old to the new name in the
 * GaugeManager singleton and in the project's settings entry at the stored index. Undo runs the
 * same steps with the two names swapped.
 */
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace GaugeActions2
{
    class RenameGaugeAction : MainWindowAction
    {
        int gaugeIndex = -1;
        string oldName;
        string newName;

        public RenameGaugeAction(IActionHandler actionHandler, int gaugeIndex, string oldName, string newName)
            : base(actionHandler)
        {
            this.gaugeIndex = gaugeIndex;
            this.oldName = oldName;
            this.newName = newName;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();
            // Project gauges are released before the manager rename and the settings update. Both
            // Do and Undo then report only the one changed index to OnGaugeListChanged.
            actionHandler.ReleaseProjectGauges();
            GaugeManager.Singleton.RenameProjectGauge(oldName, newName);
            GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];
            gaugeSettings.GaugeName = newName;
            int[] gaugeIndices = { gaugeIndex };
            actionHandler.OnGaugeListChanged(gaugeIndices);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();
            actionHandler.ReleaseProjectGauges();
            GaugeManager.Singleton.RenameProjectGauge(newName, oldName);
            GaugeSettings gaugeSettings = project.GaugeSettingsList[gaugeIndex];
            gaugeSettings.GaugeName = oldName;
            int[] gaugeIndices = { gaugeIndex };
            actionHandler.OnGaugeListChanged(gaugeIndices);
        }


        public override string Tag
        {
            get { return "Rename Gauge"; }
        }

    }
}
