using System;
using System.Collections.Generic;
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace ActionFactory
{
    /// <summary>
    /// Moves a set of project gauges by the same offset. Consecutive moves of the same gauges merge
    /// into one undo step unless aggregation is blocked.
    /// </summary>
    class GaugeMoveAction : MainWindowAction
    {
        private float dx;
        private float dy;
        private List<int> gaugeIndices = new List<int>();

        public GaugeMoveAction(IActionHandler actionHandler, float dx, float dy)
            : base(actionHandler)
        {
            this.dx = dx;
            this.dy = dy;
        }

        public void AddGaugeIndex(int gaugeIndex)
        {
            gaugeIndices.Add(gaugeIndex);
        }

        public override void Do()
        {
            MoveBy(dx, dy);
        }

        public override void Undo()
        {
            MoveBy(-dx, -dy);
        }

        private void MoveBy(float offsetX, float offsetY)
        {
            Project project = actionHandler.GetProject();
            List<Gauge> gauges = new List<Gauge>();

            foreach (int index in gaugeIndices)
            {
                // The settings keep the position, so a rebuild of the gauges keeps the move.
                GaugeSettings settings = project.GaugeSettingsList[index];
                settings.X += offsetX;
                settings.Y += offsetY;

                Gauge gauge = actionHandler.GetGauge(index);
                gauge.X = settings.X;
                gauge.Y = settings.Y;
                gauge.UpdateTag();
                gauges.Add(gauge);
            }

            actionHandler.OnGaugesChanged(gauges);
        }

        /// <summary>
        /// Merges only a move of exactly the same gauges; the offsets add up.
        /// </summary>
        public override bool AggregateWith(UltraGauge.Actions.Action action)
        {
            GaugeMoveAction other = (GaugeMoveAction)action;
            if (other.gaugeIndices.Count != gaugeIndices.Count)
                return false;
            for (int i = 0; i < gaugeIndices.Count; ++i)
            {
                if (other.gaugeIndices[i] != gaugeIndices[i])
                    return false;
            }

            dx += other.dx;
            dy += other.dy;
            return true;
        }

        public override bool SupportsAggregation
        {
            get { return true; }
        }

        public override String Tag
        {
            get { return @"MoveGaugesAction"; } // don't translate
        }
    }
}
