using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace LapEdits
{
    class SetLapToDrawAction : MainWindowAction
    {
        // data is not saved to minimize memory usage. Not like the undo path for components is all that bad.. it just stores a serialization of the component.
        int m_dataLoggerIndex = -1;
        int m_oldLapToDraw = -1;
        int m_newLapToDraw = -1;

        #region Constructors
        /// <summary>
        /// The old and new lap are captured by the caller, so Undo restores the value as it was
        /// when the action was created.
        /// </summary>
        public SetLapToDrawAction(IActionHandler actionHandler, int dataLoggerIndex, int oldLapToDraw, int newLapToDraw)
            : base(actionHandler)
        {
            m_dataLoggerIndex = dataLoggerIndex;
            m_oldLapToDraw = oldLapToDraw;
            m_newLapToDraw = newLapToDraw;
        }
        #endregion

        public override void Do()
        {
            // retrieve the project
            Project project = actionHandler.GetProject();

            // Get the target logger
            DataProfile logger = project.DataLoggerList[m_dataLoggerIndex];
            // Listeners are notified after the lap is set, so that redraws read the new lap.
            logger.LapToDraw = m_newLapToDraw;

            actionHandler.OnLapToDrawChanged(m_dataLoggerIndex);
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            // The logger is looked up by index, so the logger list must not be reordered between
            // Do and Undo.
            DataProfile logger = project.DataLoggerList[m_dataLoggerIndex];
            logger.LapToDraw = m_oldLapToDraw;

            actionHandler.OnLapToDrawChanged(m_dataLoggerIndex);
        }


        public override string Tag
        {
            get { return "ChildLapToDrawAction"; }
        }
    }
}
