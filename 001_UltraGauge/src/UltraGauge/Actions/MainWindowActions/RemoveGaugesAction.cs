/*
 * Undoable removal of gauges from the project's gauge list, with the indices collected through
 * AddIndex before Do runs. Do pushes each removed gauge's settings and the name returned when its
 * files move to backup. Undo pops both stacks while walking the indices forward, so each pair goes
 * back to its own index. Listeners are told of the change after each pass.
 */
using System;
using System.Collections.Generic;

namespace UltraGauge.Actions.MainWindowActions
{
    class RemoveGaugesAction : MainWindowAction
    {
        private IList<int> changes = null;
        private Stack<GaugeSettings> gaugeSettingCache;
        private Stack<string> backupNames;

        public RemoveGaugesAction(IActionHandler actionHandler) : base(actionHandler) 
        {
            changes = new List<int>();
            gaugeSettingCache = new Stack<GaugeSettings>();
            backupNames = new Stack<string>();
        }

        public void AddIndex(int deletedIndex)
        {
            changes.Add(deletedIndex);
        }


        public override void Do()
        {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();

            // Removing from the highest index first keeps the lower indices valid when they were
            // added in ascending order. For example, with A,B,C,D and indices 1,3, D goes first
            // and then B, which leaves A,C.
            for (int i = changes.Count - 1; i >= 0; --i)
            {
                int index = changes[i];
                GaugeSettings setting = project.GaugeSettingsList[index];

                gaugeSettingCache.Push(setting);
                String backupGuid = GaugeManager.Singleton.MoveProjectGaugeToBackup(setting.GaugeName);
                backupNames.Push(backupGuid);

                project.GaugeSettingsList.RemoveAt(index);
            }
            actionHandler.OnGaugeListChanged(null); // don't cause any other refreshing
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();
            // Inserting in ascending order rebuilds the list. B goes back at 1 to give A,B,C, then
            // D at 3 gives A,B,C,D.
            foreach (int index in changes)
            {
                GaugeSettings setting = gaugeSettingCache.Pop();
                String backupGuid = backupNames.Pop();
                GaugeManager.Singleton.MoveBackupGaugeToProject(setting.GaugeName, backupGuid);

                project.GaugeSettingsList.Insert(index, setting);
            }
            actionHandler.OnGaugeListChanged(changes);
        }

        public override String Tag
        {
            get
            {
                // When zero or one index is recorded, the tag is singular.
                if (changes.Count > 1)
                    return @"DeleteGaugesAction"; // don't translate
                else
                    return @"DeleteGaugeAction"; // don't translate
            }
        }
    }


}
