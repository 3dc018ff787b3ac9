/*
 * Extracts a video's first subtitle stream, which holds NMEA GPS sentences, into a .NMEA file by
 * running ffmpeg, and shows progress in a dialog. On first activation a worker thread runs ffmpeg,
 * reads its standard error and posts each line to the UI thread, where the duration and then the
 * current time become a percentage. When the stream ends the worker records whether ffmpeg exited
 * with 0 and posts OnFFMpegDone, which sets DialogResult and closes. Cancelling or closing kills
 * ffmpeg and joins the worker. Two static helpers run ffmpeg the same way.
 */
#region -- using --

using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;

using LayoutSettings = Configuration.LayoutSettings;
using Resources = UltraGauge.Properties.Resources;

#endregion -- using --

namespace UltraGauge.DataLoggers
{
    public partial class ContourGPSExtractionDialog : Window
    {
        /// <summary>
        /// Typed delegates for Dispatcher.BeginInvoke, which the worker thread uses to run
        /// OnFFMpegLine and OnFFMpegDone on the UI thread.
        /// </summary>
        public delegate void FFMpegLineDelegate (string line);
        public delegate void FFMpegDoneDelegate ();

        /// <summary>
        /// cancelled and successFFMpeg are written on different threads and read together in
        /// OnFFMpegDone; closed tells OnFFMpegDone that the window is already closing.
        /// </summary>
        private bool cancelled;
        private bool extractionStarted;
        /// <summary>
        /// Stays 0 until the Duration line is seen; OnFFMpegLine ignores progress lines until then,
        /// so the percentage is never computed against a zero duration.
        /// </summary>
        private double videoDuration;
        private FileInfo vidFi;
        private string nmeaPath;
        private string nmeaDir;
        private Thread extractionThread;
        private Process ffMpegProcess;
        private bool successFFMpeg;
        private bool closed;

        /// <summary>
        /// Probes the video by running the converter with its output sent to standard output and
        /// scanning only its standard error; the result is true only when a line containing
        /// "Subtitle:" appears before the stream ends.
        /// </summary>
        public static bool VideoHasContourGPSData (string videoFilename)
        {
            bool hasData = false;

            try
            {
                using (Process p = new Process ())
                {
                    p.StartInfo.FileName = LayoutSettings.Instance ().FFMpegPath ();
                    // -map s:0 selects the first subtitle stream and pipe:1 sends it to standard
                    // output, so no file is written by this probe.
                    p.StartInfo.Arguments = "-hide_banner -i \"" + videoFilename + "\" -f nmea -map s:0 pipe:1";
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;

                    p.Start ();

                    using (StreamReader sr = p.StandardError)
                    {
                        for (;;)
                        {
                            string line = sr.ReadLine ();
                            if (line == null)
                            {
                                break;
                            }

                            if (line.Contains ("Subtitle:"))
                            {
                                hasData = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as ffmpeg not starting, shows a message and leaves the result
                // false.
                MessageBox.Show ("unable to determine if " + videoFilename + " contains Contour GPS data because: " + ex.Message);
            }

            return hasData;
        }
        /// <summary>
        /// Extracts the subtitle stream to VIDEO.NMEA in the temp directory and returns the time of
        /// the first $GPRMC sentence, or null when there is none or any step throws.
        /// </summary>
        public static Nullable<DateTime> GetContourGPSStartTime (string videoFilename)
        {
            Nullable<DateTime> ret = null;

            try
            {
                // Validate tempdir
                if (!Directory.Exists (LayoutSettings.Instance ().TempDirectory ()))
                {
                    Directory.CreateDirectory (LayoutSettings.Instance ().TempDirectory ());
                }

                // create a stream file in the temp dir
                FileInfo fi = new FileInfo (Path.Combine (LayoutSettings.Instance ().TempDirectory (), "VIDEO.NMEA"));
                // validate non-existence
                if (fi.Exists)
                {
                    // An old file is removed first so that a failed extraction cannot leave a
                    // previous video's sentences to be read below.
                    fi.Delete ();
                }

                // extract the data into the file
                using (Process p = new Process ())
                {
                    p.StartInfo.FileName = LayoutSettings.Instance ().FFMpegPath ();
                    p.StartInfo.Arguments = "-hide_banner -i \"" + videoFilename + "\" -f nmea -map s:0 \"" + fi.FullName + "\"";
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;

                    p.Start ();

                    // wait for ffmpeg to finish
                    using (StreamReader sr = p.StandardError)
                    {
                        // Draining standard error to its end is what makes this wait, and it also
                        // keeps ffmpeg from blocking on a full error pipe.
                        for (;;)
                        {
                            string line = sr.ReadLine ();
                            if (line == null)
                            {
                                break;
                            }
                        }
                    }

                    // seek the first GPRMC string, use its date:time and sat to format: 2017/05/21/13:20:55
                    using (StreamReader sr = new StreamReader (fi.FullName))
                    {
                        for (;;)
                        {
                            string line = sr.ReadLine ();
                            if (line == null)
                            {
                                break;
                            }
                            // Upper-casing makes the prefix test case-insensitive; the parse below
                            // combines the date and time fields of the sentence.
                            line = line.Trim ().ToUpper ();
                            if (line.StartsWith ("$GPRMC"))
                            {
                                // $GPRMC,133324.000,A,4158.0418,N,08419.6824,W,000.0,000.0,110517,,,A*70
                                string[] fields = line.Split (',');
                                // Field 9 is the ddMMyy date and field 1 the HHmmss.fff time,
                                // joined to match the format string; AssumeUniversal reads the
                                // time as UTC, and without AdjustToUniversal the returned value is
                                // converted to local time. A malformed sentence throws, so ret
                                // stays null and the message below is shown.
                                ret = DateTime.ParseExact (fields[9] + fields[1], "ddMMyyHHmmss.FFF", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show ("unable to determine the GPS start date/time of " + videoFilename + " because: " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// The output file is named after the video with its last extension replaced, for example
        /// ride.mp4 becomes ride.NMEA inside extractionDir.
        /// </summary>
        public ContourGPSExtractionDialog (string videoFilename, string extractionDir)
        {
            InitializeComponent ();

            // save the filename
            vidFi = new FileInfo (videoFilename);
            nmeaDir = extractionDir;
            nmeaPath = Path.Combine (nmeaDir, vidFi.Name.Remove (vidFi.Name.LastIndexOf ('.')) + ".NMEA");
        }

        protected override void OnActivated (EventArgs e)
        {
            base.OnActivated (e);

            // Activated fires on every activation of the window, so the flag limits extraction to
            // the first one.
            if (extractionStarted == false)
            {
                extractionStarted = true;

                // If an old file exists, then kill it
                if (File.Exists (nmeaPath))
                {
                    // Deleting the old file first means NMEAFilename cannot point at stale data if
                    // ffmpeg writes nothing.
                    File.Delete (nmeaPath);
                }

                // Start the extraction thread
                extractionThread = new Thread (ThreadEntry);
                extractionThread.Name = "GPSExtractor";
                extractionThread.Start ();
            }
        }
        protected override void OnClosing (System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing (e);
            // Only a close that goes ahead marks the dialog closed and runs the cancel path, which
            // kills ffmpeg and waits for the worker before the window goes away.
            if (!e.Cancel)
            {
                closed = true;
                OnCancel (this, null);
            }
        }

        /// <summary>
        /// Matches a routed event handler and is also called from OnClosing with null arguments.
        /// Killing ffmpeg ends its standard error, so the worker's read loop finishes and Join can
        /// return; if the worker was never started, the failing Join is swallowed.
        /// </summary>
        public void OnCancel (object sender, RoutedEventArgs a)
        {
            try
            {
                // kill ffmpeg if we can
                if (ffMpegProcess != null)
                {
                    if (ffMpegProcess.HasExited == false)
                    {
                        try
                        {
                            ffMpegProcess.Kill ();
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine ("failed to kill ffmpeg process: " + ex);
                        }
                    }

                    // dispose of it
                    ffMpegProcess.Dispose ();
                }

                // Set after the kill; OnFFMpegDone cannot run before this handler returns because
                // the UI thread is held in Join, so it always sees this flag and suppresses the
                // failure warning.
                cancelled = true;
            }
            catch (Exception)
            {}

            // wait for the thread to finish up
            try
            {
                extractionThread.Join ();
            }
            catch (Exception)
            {}
        }
        /// <summary>
        /// Runs on the UI thread for each upper-cased standard-error line. Example: DURATION:
        /// 00:00:10.09 gives characters 10 to 17, 00:00:10, so videoDuration becomes 10 and
        /// fractions of a second are dropped.
        /// </summary>
        public void OnFFMpegLine (string line)
        {
            line = line.Trim ().ToUpper ();

            if (videoDuration == 0)
            {
                // get the duration
                if (line.StartsWith ("DURATION:"))
                {
                    // Duration: 00:00:10.09
                    line = line.Substring (10, 8);
                    TimeSpan dur = TimeSpan.Parse (line);

                    // save the duration
                    videoDuration = dur.TotalSeconds;
                }
            }
            else
            {
                // The seconds so far, ends in a space
                if (line.StartsWith ("FRAME="))
                {
                    // frame=5633 fps=18 q=-1.0 Lsize=38148kB time=00:03:19.58 bitrate=1567.7kbits/s speed=0.641x 

                    // find the equal
                    int ind = line.IndexOf ('=');
                    // Tracing the sample line: this cut starts after FRAME=, the next starts just
                    // after TIME= because IndexOf plus 4 lands on its equals sign, and the space
                    // cut leaves 00:03:19.58, which is 199.58 seconds.
                    line = line.Substring (ind + 1, line.Length - (ind + 1));

                    // find the equal of the time field
                    ind = line.IndexOf ("TIME=") + 4;
                    line = line.Substring (ind + 1, line.Length - (ind + 1));

                    // find the space
                    ind = line.IndexOf (' ');
                    line = line.Substring (0, ind);

                    // conver to seconds
                    double seconds = TimeSpan.Parse (line, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds;

                    // show it in the gui
                    int percent = (int)((seconds / videoDuration) * 100.0);
                    // The int cast truncates, so 199.58 seconds of a 400-second video shows 49.
                    progressBar.Value = percent;
                }
            }
        }
        /// <summary>
        /// Posted by the worker when it finishes. The warning appears only for a failure nobody
        /// cancelled, and DialogResult is true only when ffmpeg exited with 0 and the run was not
        /// cancelled.
        /// </summary>
        public void OnFFMpegDone ()
        {
            // The window is already closing, so this returns without touching DialogResult or
            // calling Close.
            if (closed)
            {
                return;
            }

            // validate
            if (!cancelled && successFFMpeg == false)
            {
                MessageBox.Show (UltraGauge.Properties.Resources.Message_IssueExtractingGPSData, UltraGauge.Properties.Resources.Warning);
            }

            DialogResult = !cancelled && successFFMpeg;
            if (DialogResult == true)
            {
                progressBar.Value = 100.0;
            }
            Close ();
        }
        /// <summary>
        /// Worker body; the Process is stored in ffMpegProcess so that OnCancel can kill it from
        /// the UI thread.
        /// </summary>
        private void ThreadEntry ()
        {
            // invoke ffmpeg
            try
            {
                ffMpegProcess = new Process ();

                // construct the launch parms
                ffMpegProcess.StartInfo.FileName = LayoutSettings.Instance ().FFMpegPath ();
                ffMpegProcess.StartInfo.RedirectStandardOutput = true;
                ffMpegProcess.StartInfo.RedirectStandardInput = true;
                ffMpegProcess.StartInfo.RedirectStandardError = true;
                ffMpegProcess.StartInfo.UseShellExecute = false;
                ffMpegProcess.StartInfo.CreateNoWindow = true;
                ffMpegProcess.StartInfo.Arguments =
                    "-hide_banner -i \"" + vidFi.FullName + "\" " +
                    "-f nmea -map s:0 \"" + nmeaPath + "\"";

                // Launch ffmpeg
                ffMpegProcess.Start ();

                // read its standard error, which reports the progress until it exits
                using (StreamReader sr = ffMpegProcess.StandardError)
                {
                    for (;;)
                    {
                        string line = sr.ReadLine ();
                        if (line == null)
                        {
                            break;
                        }

                        // BeginInvoke does not wait for the UI thread, so reading keeps pace with
                        // ffmpeg and never blocks while OnCancel holds the UI thread in Join.
                        Dispatcher.BeginInvoke (new FFMpegLineDelegate (OnFFMpegLine), line);
                    }
                }

                // determine success
                int exitCode = -1;
                // exitCode stays -1 if ExitCode cannot be read, for example after OnCancel has
                // disposed the process, so the run then counts as failed.
                try
                {
                    exitCode = ffMpegProcess.ExitCode;
                }
                catch (Exception)
                {
                    // we catch here just in case the process has been terminated in this thread
                }
                if (exitCode == 0)
                {
                    successFFMpeg = true;
                }
            }
            catch (Exception ex)
            {
                // Start or read failures are reported from this worker thread; the done
                // notification below is still posted, so the dialog does not stay open.
                MessageBox.Show ("error extracting GPS data from " + vidFi.FullName + " to " + nmeaPath + ": " + ex.Message);
            }

            // let the main thread know all is done
            Dispatcher.BeginInvoke (new FFMpegDoneDelegate (OnFFMpegDone));
        }
        /// <summary>
        /// Returns the output path fixed in the constructor, whether or not extraction succeeded.
        /// </summary>
        public string NMEAFilename
        {
            get { return nmeaPath; }
        }
    }
}
