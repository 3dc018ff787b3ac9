using System;
using UltraGauge;
using UltraGauge.Actions.MainWindowActions;

namespace VideoFileCopier
{
    /// <summary>
    /// Sets or clears (an empty file name) the project's video. A new video starts untrimmed; Undo
    /// brings back the old video with its unique ID and the trim it had.
    /// </summary>
    class VideoInputAction : MainWindowAction
    {
        private string oldFile;
        private string oldUniqueID;
        private double oldStartTrim;
        private double oldEndTrim;
        private string newFile;
        private string newUniqueID;

        public VideoInputAction(IActionHandler actionHandler, string oldFile, string oldUniqueID, double oldStartTrim, double oldEndTrim, string newFile, string newUniqueID)
            : base(actionHandler)
        {
            this.oldFile = oldFile;
            this.oldUniqueID = oldUniqueID;
            this.oldStartTrim = oldStartTrim;
            this.oldEndTrim = oldEndTrim;
            this.newFile = newFile;
            this.newUniqueID = newUniqueID;
        }

        public override void Do()
        {
            // An end trim of -1 means the end of the video; it is resolved once the video opens.
            SetVideo(newFile, newUniqueID, 0, -1);
        }

        public override void Undo()
        {
            SetVideo(oldFile, oldUniqueID, oldStartTrim, oldEndTrim);
        }

        private void SetVideo(string file, string uniqueID, double startTrim, double endTrim)
        {
            Project project = actionHandler.GetProject();
            project.VideoInputFile = file;
            project.VideoUniqueID = uniqueID;
            project.VideoStartTrim = startTrim;
            project.VideoEndTrim = endTrim;

            // A data profile recorded with this video is synced to it again.
            DataProfile tiedProfile = FindDataProfileTiedToVideoByUniqueID(project);
            if (tiedProfile != null)
            {
                HandleAutoSync(project, tiedProfile, null);
            }

            actionHandler.OnProjectVideoInputFileChanged();
        }

        public override String Tag
        {
            get { return String.IsNullOrEmpty(newFile) ? @"RemoveVideoAction" : @"SetVideoAction"; } // don't translate
        }
    }
}
