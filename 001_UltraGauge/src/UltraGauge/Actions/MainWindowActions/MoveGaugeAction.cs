using System;

namespace UltraGauge.Actions.MainWindowActions
{
    /// <summary>
    /// Moves one gauge within the project's draw order; later gauges draw on top. offset is
    /// relative to the gauge's index, negative toward the front of the list.
    /// </summary>
    class MoveGaugeAction : MainWindowAction
    {
        private int gaugeIndex;
        private int offset;

        public MoveGaugeAction(IActionHandler actionHandler, int gaugeIndex, int offset)
            : base(actionHandler)
        {
            this.gaugeIndex = gaugeIndex;
            this.offset = offset;
        }

        public override void Do()
        {
            Move(gaugeIndex, gaugeIndex + offset);
        }

        public override void Undo()
        {
            Move(gaugeIndex + offset, gaugeIndex);
        }

        private void Move(int from, int to)
        {
            Project project = actionHandler.GetProject();
            GaugeSettings settings = project.GaugeSettingsList[from];
            project.GaugeSettingsList.RemoveAt(from);
            project.GaugeSettingsList.Insert(to, settings);

            // The gauge list is rebuilt from the settings, so the gauges follow the new order.
            actionHandler.OnGaugeListChanged(new int[] { to });
        }

        public override String Tag
        {
            get { return @"MoveGaugeAction"; } // don't translate
        }
    }
}
