using System;
using System.Collections.Generic;
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace ProfileEdit
{
    /// <summary>
    /// Changes the lap settings (DataSettings) or the course markers (the other kinds) of one or
    /// more data loggers in one undo step. Each logger comes with a copy of its profile before and
    /// after the change; only the fields of the action's kind are copied back into the project's
    /// profile, so the profile object the project holds stays the same.
    /// </summary>
    class ProfileAction : MainWindowAction
    {
        public enum ProfileActionKind
        {
            DataSettings,
            ManualSetOpenCourseStart,
            ManualSetOpenCourseFinish,
            ManualSetClosedCourseStartFinish,
            ManualSetOpenOrClosedCourse
        }

        private ProfileActionKind kind;
        private int selectedLoggerIndex;
        private double currentTime;
        private List<int> loggerIndices = new List<int>();
        private List<DataProfile> previousProfiles = new List<DataProfile>();
        private List<DataProfile> newProfiles = new List<DataProfile>();

        public ProfileAction(IActionHandler actionHandler, ProfileActionKind kind, int selectedLoggerIndex, double currentTime)
            : base(actionHandler)
        {
            this.kind = kind;
            this.selectedLoggerIndex = selectedLoggerIndex;
            this.currentTime = currentTime;
        }

        /// <summary>
        /// Adds a logger to the step with its profile before and after the change.
        /// </summary>
        public void UpdateData(int loggerIndex, DataProfile previousProfile, DataProfile newProfile)
        {
            loggerIndices.Add(loggerIndex);
            previousProfiles.Add(previousProfile);
            newProfiles.Add(newProfile);
        }

        public override void Do()
        {
            Apply(newProfiles);
        }

        public override void Undo()
        {
            Apply(previousProfiles);
        }

        private void Apply(IList<DataProfile> sources)
        {
            Project project = actionHandler.GetProject();

            for (int i = 0; i < loggerIndices.Count; ++i)
            {
                DataProfile target = project.DataLoggerList[loggerIndices[i]];
                DataProfile source = sources[i];

                // The setters of the threshold and of the course work the laps out again.
                if (kind == ProfileActionKind.DataSettings)
                {
                    target.ShowDistanceThreshold = source.ShowDistanceThreshold;
                    target.IgnoreFirstLap = source.IgnoreFirstLap;
                    target.IgnoreLastLap = source.IgnoreLastLap;
                    target.LapTimeHoldSecs = source.LapTimeHoldSecs;
                    // Last, so the laps and the calculators see the settings above.
                    target.StartFinishDistanceThreshold = source.StartFinishDistanceThreshold;
                }
                else
                {
                    target.ClosedCourse = source.ClosedCourse;
                    target.LapStart = source.LapStart;
                    target.LapEnd = source.LapEnd;
                    target.StartFinishSetInUI = source.StartFinishSetInUI;
                }
            }

            actionHandler.OnDataSettingsChanged(loggerIndices, selectedLoggerIndex, currentTime);
        }

        public override String Tag
        {
            get { return kind.ToString(); }
        }
    }
}
