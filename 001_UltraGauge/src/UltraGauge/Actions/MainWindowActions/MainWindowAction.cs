using System;

namespace UltraGauge.Actions.MainWindowActions {
    public abstract class MainWindowAction : Action {
        protected IActionHandler actionHandler;

        public MainWindowAction(IActionHandler actionHandler) {
            this.actionHandler = actionHandler;
        }

        /// <summary>
        /// Returns the first dalteno profile with a known start time whose unique ID matches the
        /// video's, or null if none matches.
        /// </summary>
        protected DataProfile FindDataProfileTiedToVideoByUniqueID(Project project) {
            foreach (DataProfile dataProfile in project.DataLoggerList) {
                if (dataProfile.IsDalteNoData) {
                    // This is the case when either the video or the data profile are being opened, and we have the
                    // uniqueID for the video (either from the dalteno time or the project file).  We should find
                    // the data profile that was synced to the video.
                    if (dataProfile.DataStartTime != null && DataProfile.UniqueIDsEqual(project.VideoUniqueID, dataProfile.UniqueID)) {
                        return dataProfile;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Non-dalteno profiles, and dalteno profiles matching the video, sync by their own
        /// offset alone when AutoSync is on.
        /// </summary>
        protected void HandleAutoSync(Project project, DataProfile dataProfile, DataProfile referenceProfile) {
            if (dataProfile.IsDalteNoData) {
                if (dataProfile.AutoSync) {
                    if (DataProfile.UniqueIDsEqual(project.VideoUniqueID, dataProfile.UniqueID)) {
                        // This is the case when either the video or the data profile are being opened, and we have the
                        // uniqueID for the video (either from the dalteno time or the project file).  We should find
                        // the data profile that was synced to the video.
                        dataProfile.Sync(dataProfile.AutoSyncOffset);
                    } else {
                        // This is the case when the video is already loaded in the project, and now we are loading the
                        // data profile.
                        if (dataProfile.DataStartTime != null && referenceProfile != null && referenceProfile.Synced) {
                            // A dalteno profile not tied to the video is placed relative to the
                            // already synced reference profile. Example: data starting 12 s after
                            // the reference with an AutoSyncOffset of 1.5 syncs at 13.5.
                            TimeSpan offset = (dataProfile.DataStartTime.Value).Subtract(referenceProfile.DataStartTime.Value);
                            dataProfile.Sync(offset.TotalSeconds + dataProfile.AutoSyncOffset);
                        } else {
                            // Without both start times or a synced reference there is no relative
                            // shift, so only the profile's own offset applies.
                            dataProfile.Sync(dataProfile.AutoSyncOffset);
                        }
                    }
                }
            } else {
                if (dataProfile.AutoSync) {
                    dataProfile.Sync(dataProfile.AutoSyncOffset);
                }
            }
        }

        /// <summary>
        /// Undoes adding a gauge at the end of the list: the gauges are released so the gauge's
        /// files are free, its sandbox folder is deleted (failureMessage is thrown if that fails),
        /// and its settings are removed.
        /// </summary>
        protected void RemoveAddedGauge(string gaugeName, string failureMessage) {
            Project project = actionHandler.GetProject();

            actionHandler.ReleaseProjectGauges();
            if (!GaugeManager.Singleton.DeleteProjectGauge(project, gaugeName))
                throw new Exception(failureMessage);

            project.GaugeSettingsList.RemoveAt(project.GaugeSettingsList.Count - 1);
            actionHandler.OnGaugeListChanged(null);
        }

        public IActionHandler ActionHandler {
            get { return actionHandler; }
            set { actionHandler = value; }
        }
    }
}
