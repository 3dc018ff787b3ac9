using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using UltraGauge;
using MainWindowActions = UltraGauge.Actions.MainWindowActions;

namespace App.DataLoggerActions
{
    /// <summary>
    /// Removes one or more data logger profiles from the project and deletes their saved files that
    /// no other data file of the project uses.
    /// mIndexes, mProfiles and mDataFilePaths are parallel lists; the same position in each
    /// describes the same profile.
    /// </summary>
    internal partial class DataLoggerInputAction : MainWindowActions.MainWindowAction
    {
        /// <summary>
        /// Indexes of profiles to remove.
        /// </summary>
        private IList<int> mIndexes;

        /// <summary>
        /// Profiles to remove.
        /// </summary>
        private IList<DataProfile> mProfiles;

        /// <summary>
        /// Save a copy of the file path now in case it changes later.
        /// </summary>
        private IList<String> mDataFilePaths;

        /// <summary>
        /// Save auxiliary input mapping data for undo.
        /// </summary>
        private IList<AuxData> mAuxData;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DataLoggerInputAction(MainWindowActions.IActionHandler actionHandler) : base(actionHandler)
        {
            mIndexes = new List<int>();
            mProfiles = new List<DataProfile>();
            mDataFilePaths = new List<String>();
            mAuxData = new List<AuxData>();
        }

        /// <summary>
        /// Adds an index to remove. Call before Do().
        /// </summary>
        public void AddDataLoggerIndex(int index)
        {
            Project project = actionHandler.GetProject();
            DataProfile profile = project.DataLoggerList[index];

            // Insert them in sorted index order, in case removed profiles overlap.
            // Will make Undo() easier, too.
            int i = 0;
            // Find the first stored index larger than the new one. The new entry goes just before
            // it, so the four parallel lists stay sorted ascending by index.
            for (; i < mIndexes.Count; ++i)
            {
                if (index < mIndexes[i])
                    break;
            }

            mIndexes.Insert(i, index);
            // Keep a copy instead of the live profile, so undo can rebuild it after the original
            // is deleted.
            mProfiles.Insert(i, new DataProfile(profile));
            mDataFilePaths.Insert(i, profile.DataFilename);
        }

        /// <summary>
        /// Perform the action.
        /// </summary>
        public override void Do()
        {
            Project project = actionHandler.GetProject();

            // Cache the input mapping of all gauges here for fast undo lookup.
            if (mAuxData.Count == 0)
                CacheAuxData(project);

            // Walk from the highest index down: each removal shifts later list entries, and
            // mIndexes is kept ascending, so removing from the top keeps the lower indexes valid.
            for (int i = mIndexes.Count - 1; i >= 0; --i)
            {
                DataProfile profile = project.DataLoggerList[mIndexes[i]];
                project.ChartManager.RemoveInput(profile);

                project.RemoveDataProfile(mIndexes[i], false);

                DataProfileManager.Singleton.DeleteUnusedSandboxDataProfile(project, mProfiles[i].Name);
            }

            project.InitializeAllGPSData();
            project.InitializeAllLapOffsets();

            actionHandler.OnProjectDataInputFilesChanged();
        }

        /// <summary>
        /// Undo the action.
        /// </summary>
        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            List<int> indexesFailed = new List<int>();
            
            int i;
            DataProfile profile;
            String error;
            // Reinsert in ascending order so every profile lands back at the index it had before
            // removal. Inserting index 5 before index 2 would put it at the wrong position.
            for (i = 0; i < mIndexes.Count; ++i)
            {
                profile = new DataProfile(mProfiles[i]);
                profile.Save(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, TrackLayoutsDirName));

                error = profile.OpenDataFile(mDataFilePaths[i]);
                if (error != null)
                {
                    MessageBox.Show("Unable to undo " + Tag + 
                        DataLoggerListFile.BrokenReferenceMessage + error, 
                        "Unable to undo " + Tag + DataLoggerListFile.BrokenReferenceCaption);

                    // A profile whose data file can't be reopened is still inserted for now. This
                    // keeps the indexes of the profiles after it correct while the loop runs, and
                    // it is taken out again below.
                    indexesFailed.Add(mIndexes[i]);
                }

                project.InsertDataProfile(mIndexes[i], profile);
            }

            // Also revert to original input mapping for all gauges.
            GaugeSettings gaugeSettings;
            foreach (AuxData auxData in mAuxData)
            {
                gaugeSettings = project.GaugeSettingsList[auxData.GaugeIndex];
                // Only overwrite keys the gauge still has. A mapping whose input no longer exists
                // on the gauge is skipped instead of being added back.
                if (gaugeSettings.InputMappings.ContainsKey(auxData.Mapping.GaugeInput))
                {
                    gaugeSettings.InputMappings[auxData.Mapping.GaugeInput] =
                        new InputMapping(auxData.Mapping);
                }
            }

            // Remove from the highest index down so earlier removals don't shift later ones.
            indexesFailed.Reverse();
            foreach (int dataProfileIndex in indexesFailed)
            {
                project.RemoveDataProfile(dataProfileIndex, false);
            }

            project.InitializeAllGPSData();
            project.InitializeAllLapOffsets();

            // Now refresh graphs and other things after the above work is done.
            // Don't do those chores in the previous loop, or the profiles removed by broken file paths won't get
            // accounted for.
            for (i = 0; i < mIndexes.Count; ++i)
            {
                int dataLoggerIndex = mIndexes[i];
                // Profiles dropped for a broken path are no longer in the list, so they get no
                // chart input.
                if (indexesFailed.Contains(dataLoggerIndex))
                    continue;

                // Failed profiles removed below this index shift it down by one each.
                int shift = 0;
                foreach (int failedIndex in indexesFailed)
                {
                    if (failedIndex < dataLoggerIndex)
                        ++shift;
                }

                project.ChartManager.AddInput(project.DataLoggerList[dataLoggerIndex - shift]);
            }

            project.SetupGauges(false);

            actionHandler.OnProjectDataInputFilesChanged();
        }

        /// <summary>
        /// Cache input mapping references of all gauges to mapped data loggers about to be removed.
        /// </summary>
        private void CacheAuxData(Project project)
        {
            for (int i = 0; i < project.Gauges.Count; ++i)
            {
                GaugeSettings gaugeSettings = project.GaugeSettingsList[i];
                foreach (KeyValuePair<String, InputMapping> kv in gaugeSettings.InputMappings)
                {
                    InputMapping inputMapping = kv.Value;
                    // Only mappings that point at a logger being removed are cached. Mappings to
                    // other loggers are left alone.
                    if (!mIndexes.Contains(inputMapping.DataFileIndex))
                        continue;

                    // Keep a copy of this mapping so undo can restore it.
                    AuxData auxData;
                    auxData.GaugeIndex = i;
                    auxData.Mapping = new InputMapping(inputMapping);

                    mAuxData.Add(auxData);
                }
            }
        }

        /// <summary>
        /// Action tag.
        /// </summary>
        public override String Tag
        {
            // The tag is singular only when exactly one index has been added.
            get { return mIndexes.Count == 1 ? RemoveDataTag : RemoveDataPluralTag; }
        }

        private struct AuxData
        {
            public int GaugeIndex;
            public InputMapping Mapping;
        }
    }
}
