/*
 * Undoable action that copies one component in the gauge designer tree and places the copy under
 * the same parent. Do finds the original by its tree index, clones it, clears selection on the
 * whole copy, adds it and records the copy's tree index. Undo uses that index to remove and
 * dispose the copy, then reports the change against the original.
 */
using System.Collections.Generic;

namespace UltraGauge.Actions.GaugeDesignerActions
{
    public class CloneComponentAction : GaugeDesignerAction
    {
        private IList<int> originalTreeIndex = null;
        private IList<int> clonedTreeIndex = null;

        public CloneComponentAction(IActionHandler actionHandler, IList<int> treeIndex) : base (actionHandler)
        {
            this.originalTreeIndex = treeIndex;
        }

        public override void Do()
        {
            Component original = actionHandler.GetComponent(this.originalTreeIndex);
            Component newComponent = (Component)original.Clone();
            newComponent.Parent = original.Parent;

            MakeUnselected(newComponent);

            original.Parent.Children.Add(newComponent);

            // Recorded once the copy is in the tree, because Undo looks it up by position.
            clonedTreeIndex = newComponent.TreeIndex;

            this.actionHandler.OnComponentTreeChanged(new Component[] { newComponent });
        }

        public override void Undo()
        {
            Component clone = actionHandler.GetComponent(this.clonedTreeIndex);
            clone.Parent.Children.Remove(clone);

            destroy(clone);

            Component original = actionHandler.GetComponent(this.originalTreeIndex);
            this.actionHandler.OnComponentTreeChanged(new Component[] { original });
        }

        private void MakeUnselected(Component comp)
        {
            comp.Selected = false;
            foreach (Component child in comp.Children)
            {
                MakeUnselected(child);
            }
        }

        /// <summary>
        /// Disposes the children before their parent, all the way down the subtree.
        /// </summary>
        private void destroy(Component comp)
        {
            foreach (Component child in comp.Children)
            {
                destroy(child);
            }
            comp.Dispose();
        }

        public override string Tag
        {
            get
            {
                return @"CloneComponentAction"; // don't translate
            }
        }
    }
}
