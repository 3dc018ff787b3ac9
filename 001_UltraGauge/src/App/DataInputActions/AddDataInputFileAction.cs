using System;
using System.IO;
using System.Windows;
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace App.DataInputActions
{
    /// <summary>
    /// Adds a data file, read through a copy of the given profile, as the project's last data
    /// logger. The profile is saved into the project sandbox and synced to the video when its data
    /// allows. When the file cannot be opened nothing changes and HasChanges() is false.
    /// </summary>
    internal class AddDataInputFileAction : MainWindowAction
    {
        private object owner;
        private string fileName;
        private DataProfile dataProfile;
        private DataProfile addedProfile;
        private int addedIndex = -1;

        /// <param name="owner">The window that owns the error message box.</param>
        public AddDataInputFileAction(IActionHandler actionHandler, object owner, string fileName, DataProfile dataProfile)
            : base(actionHandler)
        {
            this.owner = owner;
            this.fileName = fileName;
            this.dataProfile = dataProfile;
        }

        public override void Do()
        {
            Project project = actionHandler.GetProject();

            DataProfile profile = new DataProfile(dataProfile);
            string error = profile.OpenDataFile(fileName);
            if (error != null)
            {
                MessageBox.Show(owner as Window, "Unable to open the data file '" + fileName + "': " + error, "Data file could not be loaded");
                return;
            }

            profile.Save(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, DataProfileManager.TrackLayoutsDirName));

            project.AddDataProfile(profile, true);
            HandleAutoSync(project, profile, FindDataProfileTiedToVideoByUniqueID(project));
            project.ChartManager.AddInput(profile);

            addedProfile = profile;
            addedIndex = project.DataLoggerList.Count - 1;

            actionHandler.OnProjectDataInputFilesChanged();
        }

        public override void Undo()
        {
            Project project = actionHandler.GetProject();

            project.ChartManager.RemoveInput(addedProfile);
            project.RemoveDataProfile(addedIndex, true);
            DataProfileManager.Singleton.DeleteUnusedSandboxDataProfile(project, addedProfile.Name);
            addedProfile = null;
            addedIndex = -1;

            project.InitializeAllGPSData();

            actionHandler.OnProjectDataInputFilesChanged();
        }

        /// <summary>
        /// True when the last Do added the data file.
        /// </summary>
        public bool HasChanges()
        {
            return addedProfile != null;
        }

        public override String Tag
        {
            get { return @"AddDataInputFileAction"; } // don't translate
        }
    }
}
