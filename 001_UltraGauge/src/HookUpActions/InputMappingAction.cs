/*
 * Records a change to one gauge's input mappings as an undoable main-window action. Do copies the
 * data file index, data column and fastest-lap flag from each new mapping onto the matching
 * mapping already held by the project's gauge settings. Undo copies the old values back the same
 * way. Both then raise the mappings-changed notification.
 */
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace HookUpActions
{
    class InputMappingAction : MainWindowAction
    {
        #region Member Variables

        /// <summary>
        /// Position in the project's gauge settings list, looked up again on each Do and Undo, so
        /// it must still address the same gauge when either runs.
        /// </summary>
        private int _editingGaugeSettingsIndex = -1;
        /// <summary>
        /// Both lists are held by reference, not copied, so changing them after construction
        /// changes what Do and Undo apply.
        /// </summary>
        private List<InputMapping> _oldMappings;
        private List<InputMapping> _newMappings;

        #endregion

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InputMappingAction(IActionHandler actionHandler, int editingGaugeSettingsIndex, List<InputMapping> oldMappings, List<InputMapping> newMappings) : base(actionHandler)
        {
            _editingGaugeSettingsIndex = editingGaugeSettingsIndex;
            _oldMappings = oldMappings;
            _newMappings = newMappings;
        }

        #endregion

        #region Do

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Do()
        {
            Project project = actionHandler.GetProject();

            GaugeSettings gaugeSettings = project.GaugeSettingsList[_editingGaugeSettingsIndex];

            // Values go into the existing mapping objects found by GaugeInput rather than
            // replacing them, so any other holder of those objects sees the change; other fields
            // of each mapping stay as they are.
            foreach (InputMapping mapping in _newMappings)
            {
                InputMapping destMapping = gaugeSettings.InputMappings[mapping.GaugeInput];
                destMapping.DataFileIndex = mapping.DataFileIndex;
                destMapping.DataColumn = mapping.DataColumn;
                destMapping.FromFastestLapSamePos = mapping.FromFastestLapSamePos;
            }

            actionHandler.OnGaugeInputMappingsChanged();
        }

        #endregion

        #region Undo

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            GaugeSettings gaugeSettings = project.GaugeSettingsList[_editingGaugeSettingsIndex];

            // Only inputs present in the old list are restored; an input that Do changed but that
            // is absent here keeps its new values.
            foreach (InputMapping mapping in _oldMappings)
            {
                InputMapping destMapping = gaugeSettings.InputMappings[mapping.GaugeInput];
                destMapping.DataFileIndex = mapping.DataFileIndex;
                destMapping.DataColumn = mapping.DataColumn;
                destMapping.FromFastestLapSamePos = mapping.FromFastestLapSamePos;
            }

            actionHandler.OnGaugeInputMappingsChanged();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Fixed identifier, the same for every instance of this action.
        /// </summary>
        public override string Tag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "SetMappingAction"; }
        }

        #endregion
    }
}
