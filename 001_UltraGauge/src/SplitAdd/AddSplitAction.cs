/*
 * Appends one split to a logger's split list on Do and removes the last entry on Undo, calling
 * OnSplitsChanged for that logger after each change.
 */
using System;
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace SplitAdd
{
    /// <summary>
    /// Adds a lap split to the end of a data logger's split list.
    /// </summary>
    class AddSplitAction : MainWindowAction
    {
        private int loggerIndex;
        private DataProfile.SplitElement split;

        public AddSplitAction(IActionHandler actionHandler, int loggerIndex, DataProfile.SplitElement split)
            : base(actionHandler)
        {
            this.loggerIndex = loggerIndex;
            this.split = split;
        }

        public override void Do()
        {
            DataProfile logger = actionHandler.GetProject().DataLoggerList[loggerIndex];
            logger.Splits.Add(split);
            actionHandler.OnSplitsChanged(loggerIndex);
        }

        public override void Undo()
        {
            DataProfile logger = actionHandler.GetProject().DataLoggerList[loggerIndex];
            // Undo removes by position, not by object, so it relies on the split Do appended still
            // being the last entry when Undo runs.
            logger.Splits.RemoveAt(logger.Splits.Count - 1);
            actionHandler.OnSplitsChanged(loggerIndex);
        }

        public override String Tag
        {
            get { return @"AddSplitAction"; } // don't translate
        }
    }
}
