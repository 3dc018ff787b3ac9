/*
 * Runs an external extractor process that turns a video file into one or two CSV files, and shows
 * its progress in a WPF dialog. The constructor works out the output paths, and the first
 * activation deletes any old outputs and starts ExtractData on a worker thread. That thread reads
 * the process output line by line and posts each line to OnXDataLine through the Dispatcher. When
 * the output ends, it records success from exit code 0 and posts OnXDataDone, which sets
 * DialogResult and closes the window. OnCancel kills the process and waits for the worker to
 * finish. A static helper runs the same executable to read a video's unique ID and whether it has
 * auxiliary data, and ConfirmOverwrite uses that ID to decide whether an existing CSV can be
 * reused.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Timers;
using System.IO;
using System.Threading;
using System.Windows.Interop;
namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Interaction logic for CSVExtractionDialog.xaml
    /// </summary>
    public partial class CSVExtractionDialog : Window
    {
        /// <summary>
        /// Activated fires on every focus change, so this flag makes sure extraction starts only
        /// once.
        /// </summary>
        bool extractionStarted;
        FileInfo videoFile = null;
        string videoUniqueID = null;
        string extractionDir = null;
        Thread extractionThread = null;
        /// <summary>
        /// The worker thread sets this field and OnCancel reads it from the UI thread in order to
        /// kill the process.
        /// </summary>
        Process extractorProcess = null;
        /// <summary>
        /// Only the worker sets this, on exit code 0; OnXDataDone reads it together with cancelled
        /// to choose DialogResult.
        /// </summary>
        bool extractionSucceeded = false;
        bool cancelled = false;
        string csvFilename = null;
        /// <summary>
        /// This stays null unless auxiliary extraction was requested, and ExtractData checks it to
        /// pick between its two argument lists.
        /// </summary>
        string auxCsvFilename = null;
        /// <summary>
        /// Gets the unique ID of a AlmeVos mpg video file created with chase cameras SDK, and if it contains
        /// auxiliary data. Returns true if successful, false otherwise.
        /// </summary>
        public static bool GetDalteNoeVideoDataFileID(string videoFilename, out string uniqueID, out bool hasAuxData)
        {
            // Both out values are set before anything can fail, so callers get an empty ID and
            // false on every failure path.
            uniqueID = "";
            hasAuxData = false;
            bool found = false;
            try
            {
                using (Process process =
                    new Process())
                {
                    // The executable run is whatever path SettingsDirectory returns, the same one
                    // ExtractData launches.
                    process.StartInfo.FileName = Configuration.LayoutSettings.Instance().SettingsDirectory();
                    process.StartInfo.Arguments =
                        StringTable.StringTable.vk34uiSlK(57450) + videoFilename +
                        StringTable.StringTable.vk34uiSlK(57464);
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardInput = true;
                    // Redirecting output requires UseShellExecute to be false; CreateNoWindow
                    // keeps a console window from appearing.
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();
                    using (StreamReader reader =
                        process.StandardOutput)
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            if (line.StartsWith(
                                StringTable.StringTable.vk34uiSlK(57470),
                                StringComparison.CurrentCultureIgnoreCase))
                            {
                                found = true;
                                // The ID is the text starting two characters after the first
                                // colon, trimmed, so "key: value" gives "value".
                                uniqueID =
                                    line.Substring(
                                    line.IndexOf(':') + 2).Trim();
                            }
                            else if (line.Equals(
                                StringTable.StringTable.vk34uiSlK(57494),
                                StringComparison.CurrentCultureIgnoreCase))
                            {
                                // A match on this exact line counts as found but leaves uniqueID
                                // empty.
                                found = true;
                            }
                            else if (line.StartsWith(
                                StringTable.StringTable.vk34uiSlK(57508),
                                StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Reading stops at this line, so any ID line printed after it is
                                // never seen.
                                hasAuxData =
                                    line.Contains(
                                    StringTable.StringTable.vk34uiSlK(57530));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Failures are shown to the user instead of being thrown, and the method returns
                // whatever found held when the error happened.
                System.Windows.MessageBox.Show(
                    StringTable.StringTable.vk34uiSlK(57548) + videoFilename +
                    StringTable.StringTable.vk34uiSlK(57626) + err.Message);
            }
            return found;
        }

        public CSVExtractionDialog(string mpgFilename, string videoUniqueID,
            string extractionDir, bool extractAuxData)
        {
            InitializeComponent();
            this.videoFile = new FileInfo(mpgFilename);
            this.videoUniqueID = videoUniqueID;
            this.extractionDir = extractionDir;
            // The CSV path is the video name without its extension plus a string-table suffix,
            // inside extractionDir; the video name must contain a dot, or Remove(-1) throws.
            csvFilename = System.IO.Path.Combine(this.extractionDir,
                this.videoFile.Name.Remove(this.videoFile.Name.LastIndexOf('.')) +
                StringTable.StringTable.vk34uiSlK(57636));
            if (extractAuxData)
            {
                // The auxiliary path exists only when extractAuxData is true, and the rest of the
                // class treats a null auxCsvFilename as "no auxiliary file".
                auxCsvFilename = System.IO.Path.Combine(this.extractionDir,
                    this.videoFile.Name.Remove(this.videoFile.Name.LastIndexOf('.')) +
                    StringTable.StringTable.vk34uiSlK(57648));
            }
        }

        /// <summary>
        /// Starts extracting the video's data into CSV files on a worker thread.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (!extractionStarted)
            {
                extractionStarted = true;
                // Old outputs are deleted first, so any file found after the run was written by
                // this run.
                if (File.Exists(csvFilename)) File.Delete(csvFilename);
                if ((!String.IsNullOrEmpty(auxCsvFilename)) && File.Exists(auxCsvFilename))
                    File.Delete(auxCsvFilename);
                // The extractor runs off the UI thread, so the dialog keeps repainting and can
                // take a Cancel click.
                extractionThread = new Thread(ExtractData);
                extractionThread.Name = StringTable.StringTable.vk34uiSlK(57674);
                extractionThread.Start();
            }
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }
        public void OnCancel(object sender, RoutedEventArgs args)
        {
            try
            {
                if (extractorProcess != null)
                {
                    // The process is killed only while it is running; a failed kill is traced and
                    // does not stop the cancel.
                    if (!extractorProcess.HasExited)
                    {
                        try
                        {
                            extractorProcess.Kill();
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(
                                StringTable.StringTable.vk34uiSlK(57720) + e);
                        }
                    }
                    extractorProcess.Dispose();
                }
                // This is set even when no process has started yet, so OnXDataDone shows no error
                // and sets DialogResult to false.
                cancelled = true;
            }
            catch (Exception)
            {
            }
            try
            {
                // Killing the process ends the worker's ReadLine loop, so Join returns. The worker
                // uses BeginInvoke, which does not wait for the UI thread, so it can finish while
                // the UI thread is blocked here. If the thread was never started, the exception is
                // swallowed.
                extractionThread.Join();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// If the csv file exists, we ask the user if they want to overwrite the file or select another filename.
        /// Returns false if the user cancels.  If the user accepts an overwrite, the existing csv file is deleted.
        /// </summary>
        bool ConfirmOverwrite(ref string csvPath)
        {
            // Nothing is asked and true is returned when no file exists at csvPath.
            if (File.Exists(csvPath))
            {
                FileInfo existingFile =
                    new FileInfo(csvPath);

                bool hasAuxData = false;
                // The video ID is fetched only when the constructor was given none; hasAuxData is
                // not used here.
                if (videoUniqueID == null) GetDalteNoeVideoDataFileID(
                    videoFile.FullName, out videoUniqueID, out hasAuxData);
                if (!String.IsNullOrEmpty(videoUniqueID))
                {
                    string dataUniqueID = null;
                    DateTime? dataTimestamp = null;
                    DataProfile.GetDalteNoDataInfo(csvPath, DataProfile.MATCH_LINE_COUNT, out dataUniqueID, out dataTimestamp);
                    // When the existing CSV's ID matches the video and the user agrees, the dialog
                    // closes with DialogResult true and returns false, so the existing file is
                    // used and no extraction runs.
                    if (DataProfile.UniqueIDsEqual(dataUniqueID, videoUniqueID) &&
                        System.Windows.MessageBox.Show(
                        StringTable.StringTable.vk34uiSlK(57782) +
                        existingFile.Name +
                        StringTable.StringTable.vk34uiSlK(57912),
                        StringTable.StringTable.vk34uiSlK(58054),
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        DialogResult = true;
                        Close();
                        return false;
                    }
                }
                // Declining the overwrite opens a save dialog; cancelling that dialog closes the
                // window and returns false.
                if (System.Windows.MessageBox.Show(
                    StringTable.StringTable.vk34uiSlK(58104) + existingFile.Name +
                    StringTable.StringTable.vk34uiSlK(58234),
                    StringTable.StringTable.vk34uiSlK(58300),
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    System.Windows.Forms.SaveFileDialog saveDialog =
                        new System.Windows.Forms.SaveFileDialog();
                    saveDialog.Title = StringTable.StringTable.vk34uiSlK(58324);
                    saveDialog.Filter = StringTable.StringTable.vk34uiSlK(58370);
                    saveDialog.InitialDirectory =
                        existingFile.Directory.FullName;
                    saveDialog.FileName = existingFile.Name;
                    saveDialog.RestoreDirectory = true;
                    if (saveDialog.ShowDialog() !=
                        System.Windows.Forms.DialogResult.OK)
                    {
                        Close();
                        return false;
                    }
                    // The chosen path goes back to the caller through the ref parameter; the
                    // csvFilename field is not changed.
                    csvPath = saveDialog.FileName;
                }
                // The file at the final path is deleted before returning true, whether the user
                // agreed to overwrite or picked an existing file in the save dialog.
                if (File.Exists(csvPath))
                    File.Delete(csvPath);
            }
            return true;
        }
        public delegate void XDataLineDelegate(string line);
        /// <summary>
        /// Receives a line of progress output from the extraction process.
        /// </summary>
        public void OnXDataLine(string line)
        {
            if ((!String.IsNullOrEmpty(line)) && (line.Length > 1))
            {
                // The last character is dropped and the rest is parsed as a whole percent, so
                // "42%" sets the bar to 42; lines of one character or that do not parse are
                // ignored.
                line = line.Substring(0, line.Length - 1);
                int percent = 0;
                if (int.TryParse(line, out percent))
                {
                    progressBar.Value = percent;
                }
            }
        }
        public delegate void XDataDoneDelegate();
        /// <summary>
        /// Invoked when XData thread has extracted video data from MPG.
        /// </summary>
        public void OnXDataDone()
        {
            // The error box appears only for a real failure, not after the user cancelled.
            if (!cancelled && !extractionSucceeded)
            {
                System.Windows.MessageBox.Show(
                    StringTable.StringTable.vk34uiSlK(58494),
                    StringTable.StringTable.vk34uiSlK(58544));
            }
            this.DialogResult = (!cancelled && extractionSucceeded);
            // The progress bar is filled only on success, so a failed or cancelled run does not
            // show 100%.
            if (this.DialogResult.GetValueOrDefault() && this.DialogResult.HasValue)
            {
                progressBar.Value = 100;
            }
            this.Close();
        }

        void ExtractData()
        {
            try
            {
                // The process is stored in the field before it starts, so OnCancel can kill it
                // while this thread is still reading.
                extractorProcess = new Process();
                extractorProcess.StartInfo.FileName = Configuration.LayoutSettings.Instance().SettingsDirectory();
                extractorProcess.StartInfo.RedirectStandardOutput = true;
                extractorProcess.StartInfo.RedirectStandardInput = true;
                extractorProcess.StartInfo.UseShellExecute = false;
                extractorProcess.StartInfo.CreateNoWindow = true;
                // A null auxiliary name selects the single-output argument list; otherwise both
                // output paths are passed to the extractor.
                if (String.IsNullOrEmpty(auxCsvFilename))
                {
                    extractorProcess.StartInfo.Arguments =
                        StringTable.StringTable.vk34uiSlK(58592) + csvFilename +
                        StringTable.StringTable.vk34uiSlK(58628) + videoFile.FullName +
                        StringTable.StringTable.vk34uiSlK(58638);
                }
                else
                {
                    extractorProcess.StartInfo.Arguments =
                        StringTable.StringTable.vk34uiSlK(58644) + csvFilename +
                        StringTable.StringTable.vk34uiSlK(58680) + auxCsvFilename +
                        StringTable.StringTable.vk34uiSlK(58740) + videoFile.FullName +
                        StringTable.StringTable.vk34uiSlK(58750);
                }
                extractorProcess.Start();
                using (StreamReader reader = extractorProcess.StandardOutput)
                {
                    string line;
                    // ReadLine returns null when the process closes its output, which ends the
                    // loop and allows the exit code to be checked.
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Progress lines are posted to the Dispatcher because only the UI thread
                        // may update progressBar.
                        this.Dispatcher.BeginInvoke(
                            new XDataLineDelegate(OnXDataLine),
                            new object[] { line });
                    }
                    int exitCode = -1;
                    try
                    {
                        // Any exception while reading ExitCode leaves it at -1, and that counts as
                        // a failure.
                        exitCode = extractorProcess.ExitCode;
                    }
                    catch (Exception)
                    {
                    }
                    if (exitCode == 0)
                    {
                        extractionSucceeded = true;
                    }
                }
            }
            catch (Exception err)
            {
                // Start-up and read errors are shown from this worker thread, with the video and
                // output paths in the message.
                System.Windows.MessageBox.Show(
                    StringTable.StringTable.vk34uiSlK(58756) + videoFile.FullName +
                    StringTable.StringTable.vk34uiSlK(58828) + csvFilename +
                    StringTable.StringTable.vk34uiSlK(58846) + auxCsvFilename +
                    StringTable.StringTable.vk34uiSlK(58886) + err.Message);
            }
            // OnXDataDone is always posted, after success, failure or an exception, so the dialog
            // always closes.
            this.Dispatcher.BeginInvoke(new XDataDoneDelegate(OnXDataDone),
                new object[0]);
        }

        /// <summary>
        /// This is the output path set in the constructor; AuxCSVFilename below is null when no
        /// auxiliary file was requested.
        /// </summary>
        public string CSVFilename
        {
            get
            {
                return csvFilename;
            }
        }

        public string AuxCSVFilename
        {
            get
            {
                return auxCsvFilename;
            }
        }
    }
}
