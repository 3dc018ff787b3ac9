/*
 * Records an undoable edit of property groups on one or more gauge tree components, keeping for
 * each component its tree path, the groups before the edit and the groups after it. Do and Undo
 * walk those records in the order they were added, resolve each path to a component through the
 * action handler, apply either the new or the old groups, and then report all touched components
 * in a single OnComponentsChanged call.
 */
namespace GaugeTreeActions
{
    internal class PropertyChangeAction : UltraGauge.Actions.GaugeDesignerActions.GaugeDesignerAction
    {
        #region Local Variables
        /// <summary>
        /// Parallel to oldProps and newProps: entry i of each of the three lists describes the same
        /// component, so the three lists must always grow together.
        /// </summary>
        private System.Collections.Generic.IList<System.Collections.Generic.IList<int>> treeIndex;

        private System.Collections.Generic.IList<System.Collections.Generic.IList<UltraGauge.Property.PropertyGroup>> oldProps;
        private System.Collections.Generic.IList<System.Collections.Generic.IList<UltraGauge.Property.PropertyGroup>> newProps;
        #endregion Local Variables

        #region Constructors (1)
        public PropertyChangeAction(UltraGauge.Actions.GaugeDesignerActions.IActionHandler actionHandler)
            : base(actionHandler)
        {
            treeIndex = new System.Collections.Generic.List<System.Collections.Generic.IList<int>>();

            oldProps = new System.Collections.Generic.List<System.Collections.Generic.IList<UltraGauge.Property.PropertyGroup>>();
            newProps = new System.Collections.Generic.List<System.Collections.Generic.IList<UltraGauge.Property.PropertyGroup>>();
        }
        #endregion Constructors

        #region AddChange
        /// <summary>
        /// Appends one component's change to all three lists at once, which keeps the shared index
        /// aligned; if the same path is added twice, Do and Undo apply both entries in turn.
        /// </summary>
        public void AddChange(System.Collections.Generic.IList<int> treeIndex, System.Collections.Generic.IList<UltraGauge.Property.PropertyGroup> oldProps, System.Collections.Generic.IList<UltraGauge.Property.PropertyGroup> newProps)
        {
            this.treeIndex.Add(treeIndex);
            this.oldProps.Add(oldProps);
            this.newProps.Add(newProps);
        }
        #endregion AddChange

        #region Do
        public override void Do()
        {
            // Sized to the number of recorded changes, so the handler gets one array entry per
            // change, in AddChange order.
            UltraGauge.Component[] comps = new UltraGauge.Component[treeIndex.Count];

            int index = 0;
            foreach (System.Collections.Generic.IList<int> indicies in treeIndex)
            {
                UltraGauge.Component component = actionHandler.GetComponent(indicies);
                comps[index] = component;

                foreach (UltraGauge.Property.PropertyGroup p in newProps[index])
                {
                    p.ApplyTo(component);
                }

                ++index;
            }

            actionHandler.OnComponentsChanged(comps);
        }
        #endregion Do

        #region Undo
        public override void Undo()
        {
            // Mirrors Do but applies the old groups, putting each component back to its recorded
            // earlier state.
            UltraGauge.Component[] comps = new UltraGauge.Component[treeIndex.Count];

            int index = 0;
            foreach (System.Collections.Generic.IList<int> indicies in treeIndex)
            {
                UltraGauge.Component component = actionHandler.GetComponent(indicies);
                comps[index] = component;

                foreach (UltraGauge.Property.PropertyGroup p in oldProps[index])
                {
                    p.ApplyTo(component);
                }

                ++index;
            }

            actionHandler.OnComponentsChanged(comps);
        }
        #endregion Undo

        #region PROPERTY Tag
        public override string Tag
        {
            get
            {
                // Picks one of two display strings: one for a single recorded change, the other
                // for zero or several.
                if (treeIndex.Count == 1)
                {
                    return StringTable.StringTable.GetString(109648);
                }
                else
                {
                    return StringTable.StringTable.GetString(109608);
                }
            }
        }
        #endregion PROPERTY Tag
    }
}
