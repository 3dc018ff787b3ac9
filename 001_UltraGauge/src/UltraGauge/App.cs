/*
 * Sets up the WPF application at startup. It points the layout settings at the current directory
 * and a projects folder under the user's Personal folder, opens a trace log and fills that
 * projects folder with configuration, gauge and script files from common application data folders
 * when AppData.ini is missing there. The order matters: the log path and every copy destination
 * are built from ProjectsRootDirectory, so it is set first. Each copy helper skips work when the
 * source is absent or the destination already exists, so files already present are not
 * overwritten. Copy failures are only traced.
 */
#define LOG_TO_FILE

using System;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Security;
using Configuration;


namespace UltraGauge 
{
	public partial class App : System.Windows.Application
	{
		
		/// <summary>
		/// Setting Handled stops WPF from ending the process on an unhandled UI-thread exception.
		/// The exception text goes only to the trace listeners and the app keeps running.
		/// </summary>
		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			Trace.WriteLine("DispatcherUnhandledException: " + e.Exception);
			e.Handled = true;
		}

		/// <summary>
		/// The LOG_TO_FILE define at the top of this file keeps calls to this method compiled in.
		/// Without that define, the call in Application_Startup is removed and no log file is
		/// opened.
		/// </summary>
		[Conditional("LOG_TO_FILE")]
        private void InitializeFileTracing()
        {
            string logFile = ApplicationInfo.UltraGaugeTraceFilename;

            // Tries up to three file names. For example, if the base name fails, logFile becomes
            // base + "-1.txt" for attempt 2, then base + "-2.txt" for attempt 3. If all three
            // fail, no file listener is added and tracing continues without a file.
            for (int i = 1; i <= 3; i++) 
            {
                try 
                {
                    // FileMode.Create truncates an existing log of the same name. The path is
                    // relative to ProjectsRootDirectory, which Application_Startup sets before
                    // calling here.
                    FileStream stream = new FileStream(System.IO.Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), logFile), FileMode.Create);
                    TextWriterTraceListener listener = new TextWriterTraceListener(stream);
                    Trace.Listeners.Add(listener);
                    // AutoFlush writes each line at once, so the log keeps its content even when
                    // startup ends through Environment.Exit.
                    Trace.AutoFlush = true;
                }
                catch (Exception e) 
                {
                    // No file listener exists yet on a failed attempt, so this message reaches
                    // only the listeners already registered.
                    Trace.WriteLine("InitializeFileTracing: Couldn't create " + logFile  + ". Exception #" + i + " was " + e);
                    logFile = ApplicationInfo.UltraGaugeTraceFilename + "-" + i + ".txt";
                    continue;
                }
                // Leaves the loop after the first name that opens, so only one file listener is
                // added.
                break;
            }
        }

		/// <summary>
		/// Runs through the Startup handler attached in InitializeComponent.
		/// </summary>
		private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
		{
			// A MessageBox is used below because it is more dependable than a Trace call, and a MessageBox will be
			// shown regardless of whether the video engine is set to DirectShow or WMV SDK.

			try
			{
                // The initial directories for all applications using this managed code DLL is presumed to be the executable path
                LayoutSettings.Instance().SetRootDirectory(System.IO.Directory.GetCurrentDirectory());
                LayoutSettings.Instance().SetProjectsRootDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Dash Ware"));

				InitializeFileTracing();

                Trace.WriteLine("====================== Program is starting ============================");

                Trace.WriteLine("CommonAppDataDir = " + LayoutSettings.Instance().RootDirectory());
                Trace.WriteLine("PersonalDir      = " + LayoutSettings.Instance().ProjectsRootDirectory());
                Trace.WriteLine("GaugesRootDir    = " + LayoutSettings.Instance().TempDirectory());
	            
                // First, determine if we have the expected directory structure.
                // Application has no data, ask Windows for an appropriate location
                if (! File.Exists(Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), "AppData.ini")))
                {
                    // Checks the "Gauge" folder before the "Dash" folder. Anything copied from the
                    // first is skipped for the second, so the first folder's copy wins when names
                    // match.
                    Trace.WriteLine("Did not find AppData.ini in current directory.  Searching below Environment.SpecialFolder.CommonApplicationData");
                    CopyAppDataConfigurationFilesToCommon(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Gauge"));
                    CopyAppDataConfigurationFilesToCommon(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dash"));
                }
                
				// Deletes the temp directory recursively on every start, so its contents never
				// carry over between runs.
				if (System.IO.Directory.Exists(LayoutSettings.Instance().TempDirectory())) 
                {
				    System.IO.Directory.Delete(LayoutSettings.Instance().TempDirectory(), true);
                }

				// Fixes this thread's culture to en-US, so number and date formatting does not
				// follow the OS locale. For example, "1.5" parses as one and a half everywhere.
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
				System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

				UltraGauge.Help.UltraGaugeHelpProvider.HelpNamespace = System.IO.Path.Combine(LayoutSettings.Instance().RootDirectory(), "UltraGauge.QualityAssurance.chm");
				UltraGauge.Help.UltraGaugeHelpProvider.ShowHelp = true;
				UltraGaugeWindow window1 = new UltraGaugeWindow();

				// The application ends when window1 closes, even if other windows are still open.
				System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
				System.Windows.Application.Current.MainWindow = window1;
                
                try 
                {
                    Trace.WriteLine("Attempting to load UltraGaugeBridge.dll");
					// If this throws, the catch below shows a message box and exits with code 1
					// before window1 is shown. The outer catch is never reached for this failure.
					LicenseService.UltraGaugeBridge.GetInstance().InitApp();
                    Trace.WriteLine("The UltraGaugeBridge.dll has been loaded");
                } 
                catch (Exception ex) 
                {
                    Trace.WriteLine("Could not load UltraGaugeBridge.dll: " + ex);
                    System.Windows.Forms.MessageBox.Show("Check help");
                    System.Environment.Exit(1);
                }
				// The main window appears only after the bridge has initialized.
				window1.Show();
			}
			catch (Exception ex) 
			{
                // Any other startup failure, such as a failed temp-directory delete, is traced and
                // the process exits with code 1 without showing a message box.
                Trace.WriteLine("startupNextInstance: Problem starting app... " + ex.Message);
                Trace.WriteLine(ex.StackTrace);
                System.Environment.Exit(1);
			}
		}

        /// <summary>
        /// Copies a single file only when the source exists and the destination does not.
        /// Exceptions, such as a missing destination folder, are traced and swallowed so the
        /// remaining copies still run.
        /// </summary>
        private void CopyAppDataConfigurationFile(string sourceFile, string destFile)
        {
            try
            {
                if (!(File.Exists(sourceFile)))
                    return;

                if (File.Exists(destFile))
                    return;

                Trace.WriteLine("CopyAppDataConfigurationFile: Copying " + sourceFile + " to " + destFile);
                
                File.Copy(sourceFile, destFile);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CopyAppDataConfigurationFile: " + sourceFile + " to " + destFile + " failed: " + ex);
            }
        }

        /// <summary>
        /// Works per folder: if destDir exists at all, nothing is copied into it, even files that
        /// are missing from it.
        /// </summary>
        private void CopyGaugeFiles(string sourceDir, string destDir)
        {
            try
            {
                if (!(Directory.Exists(sourceDir)))
                    return;

                if (Directory.Exists(destDir))
                    return;

                Trace.WriteLine("CopyGaugeFiles: Copying " + sourceDir + " to " + destDir);
                Directory.CreateDirectory(destDir);
                GaugeManager.CopyGaugeFiles(sourceDir, destDir);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CopySettingsFiles: " + sourceDir + " to " + destDir + " failed: " + ex);
            }

        }
        /// <summary>
        /// Unlike CopyGaugeFiles, this checks only the destination. The caller passes only
        /// subdirectories it has just enumerated, so the source exists when the call is made.
        /// </summary>
        private void CopyProjectScripts(string sourceDir, string destDir)
        {
            try
            {
                DirectoryInfo l_SourceFolder = new DirectoryInfo(sourceDir);
                DirectoryInfo l_DestFolder = new DirectoryInfo(destDir);

                if (l_DestFolder.Exists)
                    return;

                Trace.WriteLine("CopyProjectScripts: Copying " + sourceDir + " to " + destDir);
                ProjectManager.CopyAll(l_SourceFolder, l_DestFolder);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CopyProjectScripts: " + sourceDir + " to " + destDir + " failed: " + ex);
            }

        }

        /// <summary>
        /// Copies from one common root, in this order: three top-level ini files, the settings
        /// files, Default.ini from the video profiles folder, gauge subfolders, then script
        /// subfolders.
        /// </summary>
        private void CopyAppDataConfigurationFilesToCommon(string commonRootDir)
        {
            try
            {
                if (!(Directory.Exists(commonRootDir)))
                    return;

                CopyAppDataConfigurationFile(Path.Combine(commonRootDir, "AppData.ini"), Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(),"AppData.ini"));
                CopyAppDataConfigurationFile(Path.Combine(commonRootDir, "Demo.ini"), Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(),"Demo.ini"));
                CopyAppDataConfigurationFile(Path.Combine(commonRootDir, "Diagnostics.ini"), Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(),"Diagnostics.ini"));

                // The destination folder, source folder and file search pattern for settings come
                // from string table entries.
                string destdir = Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), StringTable.StringTable.Get(104580));
                DirectoryInfo settingsSourceDir = new DirectoryInfo(Path.Combine(commonRootDir, StringTable.StringTable.Get(104608)));
                if (settingsSourceDir.Exists)
                {
                    foreach (FileInfo settingsFile in settingsSourceDir.GetFiles(StringTable.StringTable.Get(104636)))
                    {
                        CopyAppDataConfigurationFile(settingsFile.FullName, Path.Combine(destdir, settingsFile.Name));
                    }
                }

                // recreate default video profile in the local directory if deleted
                // Just copy default.ini but ignore others if deleted as it is up to user to load them
                destdir = Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), VideoProfile.VideoProfilesRootDir);
                // Only Default.ini is matched here. Other profiles removed locally stay removed.
                DirectoryInfo profileSourceDir = new DirectoryInfo(Path.Combine(commonRootDir, VideoProfile.VideoProfilesRootDir));
                if (profileSourceDir.Exists)
                {
                    foreach (FileInfo profileFile in profileSourceDir.GetFiles("Default.ini"))
                    {
                        CopyAppDataConfigurationFile(profileFile.FullName, Path.Combine(destdir, profileFile.Name));
                    }
                }

                // Each gauge subfolder is copied as a unit by CopyGaugeFiles, which skips it if
                // the local folder already exists.
                destdir = Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), Gauge.GaugesRootDir);
                // scan source for directories and check for existance in local
                DirectoryInfo SourceDir = new DirectoryInfo(Path.Combine(commonRootDir, Gauge.GaugesRootDir));
                if (SourceDir.Exists)
                {
                    foreach (DirectoryInfo subdir in SourceDir.GetDirectories())
                    {
                        // note, pass the folders without checking for existance.
                        // the caller will check for existance of the desination folder
                        CopyGaugeFiles(subdir.FullName, Path.Combine(destdir, subdir.Name));
                    }
                }

                // Script subfolders follow the same per-folder rule through CopyProjectScripts.
                destdir = Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), "Scripts");
                // scan source for directories and check for existance in local
                DirectoryInfo ProjectSourceDir = new DirectoryInfo(Path.Combine(commonRootDir, "Scripts"));
                if (ProjectSourceDir.Exists)
                {
                    foreach (DirectoryInfo subdir in ProjectSourceDir.GetDirectories())
                    {
                        // note, pass the folders without checking for existance.
                        // the caller will check for existance of the desination folder
                        CopyProjectScripts(subdir.FullName, Path.Combine(destdir, subdir.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here skips the remaining steps for this root only. Startup still
                // goes on to the next root and the main window.
                Trace.WriteLine("CopyAppDataConfigurationFilesToLocal: " + commonRootDir + " failed: " + ex);
            }
        }
	}
}
