using System;
using System.Collections.Generic;
using UltraGauge.Property;

namespace UltraGauge.Actions.MainWindowActions
{
    /// <summary>
    /// Resize of the selected project gauges on the video. The property snapshots hold one list
    /// per resized component, each gauge followed by all of its nested components in depth-first
    /// order (the order of the window's SelectedComponents), gauge by gauge in the order the gauges
    /// were added with SetOldComponentProperties.
    /// </summary>
    class GaugeResizeAction2 : MainWindowAction
    {
        private IList<IList<PropertyGroup>> preResizeProps;
        private IList<IList<PropertyGroup>> postResizeProps;
        private List<int> gaugeIndices = new List<int>();
        private List<System.Drawing.PointF> oldPositions = new List<System.Drawing.PointF>();
        private List<System.Drawing.PointF> newPositions = new List<System.Drawing.PointF>();

        public GaugeResizeAction2(IActionHandler actionHandler, IList<IList<PropertyGroup>> preResizeProps, IList<IList<PropertyGroup>> postResizeProps)
            : base(actionHandler)
        {
            this.preResizeProps = preResizeProps;
            this.postResizeProps = postResizeProps;
        }

        /// <summary>
        /// Call while the gauge's settings still hold its old position: the old position is taken
        /// from the settings and the new one from the resized gauge.
        /// </summary>
        public void SetOldComponentProperties(int gaugeIndex)
        {
            GaugeSettings settings = actionHandler.GetProject().GaugeSettingsList[gaugeIndex];
            Gauge gauge = actionHandler.GetGauge(gaugeIndex);

            gaugeIndices.Add(gaugeIndex);
            oldPositions.Add(new System.Drawing.PointF(settings.X, settings.Y));
            newPositions.Add(new System.Drawing.PointF(gauge.X, gauge.Y));
        }

        public override void Do()
        {
            Apply(postResizeProps, newPositions);
        }

        public override void Undo()
        {
            Apply(preResizeProps, oldPositions);
        }

        private void Apply(IList<IList<PropertyGroup>> props, IList<System.Drawing.PointF> positions)
        {
            Project project = actionHandler.GetProject();
            List<Gauge> gauges = new List<Gauge>();
            int propsIndex = 0;

            for (int i = 0; i < gaugeIndices.Count; ++i)
            {
                Gauge gauge = actionHandler.GetGauge(gaugeIndices[i]);

                List<Component> components = new List<Component>();
                components.Add(gauge);
                UltraGaugeWindow.AddChildComponents(components, gauge);
                foreach (Component component in components)
                {
                    foreach (PropertyGroup group in props[propsIndex++])
                    {
                        group.ApplyTo(component);
                    }
                }

                GaugeSettings settings = project.GaugeSettingsList[gaugeIndices[i]];
                settings.X = gauge.X = positions[i].X;
                settings.Y = gauge.Y = positions[i].Y;

                // The gauge file keeps the sizes, so a later rebuild of the gauges shows them.
                gauge.Save();
                gauges.Add(gauge);
            }

            actionHandler.OnGaugesChanged(gauges);
        }

        public override String Tag
        {
            get { return @"GaugeResizeAction"; } // don't translate
        }
    }
}
