/*
 * Undoable designer step that moves one gauge input a single place up or down in the gauge's input
 * list, notifying the handler after each change.
 */
using System;

using UltraGauge.Actions.GaugeDesignerActions;

namespace GaugeInputActions
{
    internal class MoveInputAction : GaugeDesignerAction
    {
        public enum MoveDirection
        {
            MoveUp,
            MoveDown
        }

        public MoveInputAction(
            IActionHandler handler,
            int index,
            MoveDirection moveDirection)
            : base(handler)
        {
            this.inputIndex = -1;
            this.inputIndex = index;
            this.direction = moveDirection;
        }

        /// <summary>
        /// The target is computed from the original index: up subtracts one and down adds one.
        /// Moving up from 0 gives -1, so callers must keep the target in range.
        /// </summary>
        private int GetTargetIndex(
            )
        {
            switch (this.direction)
            {
                case MoveDirection.MoveUp:
                    return this.inputIndex - 1;
                case MoveDirection.MoveDown:
                    return this.inputIndex + 1;
                default:
                    return -1;
            }
        }

        public override void Do()
        {
            UltraGauge.Gauge gauge = (UltraGauge.Gauge)this.actionHandler.GetComponent(null);
            UltraGauge.Input input = gauge.Inputs[this.inputIndex];
            // Removing first means the insert index refers to the shortened list; with inputs
            // [A,B,C] and index 1 moving down, B is removed giving [A,C] and reinserted at 2
            // giving [A,C,B].
            gauge.Inputs.RemoveAt(this.inputIndex);
            int index = this.GetTargetIndex();
            gauge.Inputs.Insert(index, input);
            this.actionHandler.OnGaugeInputsChanged();
        }

        public override void Undo()
        {
            UltraGauge.Gauge gauge = (UltraGauge.Gauge)this.actionHandler.GetComponent(null);
            int index = this.GetTargetIndex();
            // Undo takes the input back out of the target slot and reinserts it at the original
            // index, so [A,C,B] returns to [A,B,C].
            UltraGauge.Input input = gauge.Inputs[index];
            gauge.Inputs.RemoveAt(index);
            gauge.Inputs.Insert(this.inputIndex, input);
            this.actionHandler.OnGaugeInputsChanged();
        }

        public override string Tag
        {
            get
            {
                switch (this.direction)
                {
                    case MoveDirection.MoveUp:
                        return "Move Input Up";
                    case MoveDirection.MoveDown:
                        return "Move Input Down";
                    default:
                        throw new Exception("Invalid move type");
                }
            }
        }


        private int inputIndex;
        private MoveDirection direction;
    }
}
