using System.Collections.Generic;

namespace UltraGauge.Actions.GaugeDesignerActions
{
    /// <summary>
    /// Adds a new component of a registered type, with its type's defaults, as the last child of a
    /// component of the gauge (or of the gauge itself). The undo step finds it by its tree position.
    /// </summary>
    public class AddComponentAction : GaugeDesignerAction
    {
        private IList<int> parentTreeIndex = null;
        private Component prototype = null;
        private IList<int> addedTreeIndex = null;

        public AddComponentAction(IActionHandler actionHandler, IList<int> parentTreeIndex, Component prototype) : base (actionHandler)
        {
            this.parentTreeIndex = parentTreeIndex;
            this.prototype = prototype;
        }

        public override void Do()
        {
            Component parent = actionHandler.GetComponent(this.parentTreeIndex);
            Component newComponent = prototype.CreateInstance();
            newComponent.Parent = parent;
            newComponent.SetDefaults();

            parent.Children.Add(newComponent);
            addedTreeIndex = newComponent.TreeIndex;

            this.actionHandler.OnComponentTreeChanged(new Component[] { newComponent });
        }

        public override void Undo()
        {
            Component added = actionHandler.GetComponent(this.addedTreeIndex);
            added.Parent.Children.Remove(added);
            added.Dispose();

            Component parent = actionHandler.GetComponent(this.parentTreeIndex);
            this.actionHandler.OnComponentTreeChanged(new Component[] { parent });
        }

        public override string Tag
        {
            get
            {
                return @"AddComponentAction"; // don't translate
            }
        }
    }
}
