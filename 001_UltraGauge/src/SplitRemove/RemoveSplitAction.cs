/*
 * Removes the split at a given position from one logger's list and puts it back at the same
 * position on Undo, calling OnSplitsChanged after each change.
 */
using System;
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace SplitRemove
{
    /// <summary>
    /// Removes the lap split at a position in a data logger's split list; Undo puts it back there.
    /// </summary>
    class RemoveSplitAction : MainWindowAction
    {
        private int loggerIndex;
        private int splitIndex;
        private DataProfile.SplitElement split;

        public RemoveSplitAction(IActionHandler actionHandler, int loggerIndex, int splitIndex)
            : base(actionHandler)
        {
            this.loggerIndex = loggerIndex;
            this.splitIndex = splitIndex;
        }

        public override void Do()
        {
            DataProfile logger = actionHandler.GetProject().DataLoggerList[loggerIndex];
            // The split is captured here, so Undo needs a preceding Do; until then the field is
            // null.
            split = logger.Splits[splitIndex];
            logger.Splits.RemoveAt(splitIndex);
            actionHandler.OnSplitsChanged(loggerIndex);
        }

        public override void Undo()
        {
            DataProfile logger = actionHandler.GetProject().DataLoggerList[loggerIndex];
            // Inserting at splitIndex restores the old order: removing index 1 of [a, b, c] leaves
            // [a, c], and inserting b at 1 gives [a, b, c].
            logger.Splits.Insert(splitIndex, split);
            actionHandler.OnSplitsChanged(loggerIndex);
        }

        public override String Tag
        {
            get { return @"RemoveSplitAction"; } // don't translate
        }
    }
}
