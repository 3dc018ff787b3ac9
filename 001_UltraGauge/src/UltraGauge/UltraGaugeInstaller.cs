/*
 * Runs during setup commit and uninstall to remove a bundled codec. Both steps take the install
 * directory from the "assemblypath" context parameter and look in its Codecs subfolder for each
 * name from CreateFileListArray. Each file found is launched with silent, no-restart arguments.
 * RunInstaller(true) lets the installation tooling find and call this class. Processes are started
 * but never awaited, and a launch failure is shown in a message box rather than thrown.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;               

namespace UltraGauge
{
    [Obfuscation(Exclude = true)]
    [RunInstaller(true)]
    public class UltraGaugeInstaller : System.Configuration.Install.Installer
    {
        const string CODECS_SUB_DIR = "\\Codecs";

        const string FFDSHOW_UNINSTALL_FILE_NAME = "unins000.exe";
        /// <summary>
        /// The leading space is harmless, since StartInfo.Arguments is passed separately from the
        /// file name.
        /// </summary>
        const string FFDSHOW_UNINSTALL_ARGUMENTS = " /VERYSILENT /NORESTART";

        const string FFDSHOW_INSTALL_FILE_NAME = "ffdshow_beta5_rev2033_20080705_clsid.exe";
        const string FFDSHOW_INSTALL_ARGUMENTS = " /VERYSILENT /NORESTART";

        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public UltraGaugeInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lists the uninstaller file names to try; Commit and Uninstall each walk it in order.
        /// </summary>
        System.Collections.ArrayList CreateFileListArray()
        {
            ArrayList fileList = new System.Collections.ArrayList();

            fileList.Add(FFDSHOW_UNINSTALL_FILE_NAME);

            return fileList;
        }

        public override void Commit(IDictionary savedState)
        {
            // The base commit runs first, so the uninstaller launches only after it returns.
            base.Commit(savedState);

            // What directory should the install take place?  Will be the location of the full path installation
            string location = Context.Parameters["assemblypath"];//Assembly path

            string sourcePath = Path.GetDirectoryName(location);//Source path

            Process uninstallProcess = new Process();

            //Uninstall all known functional versions of FFDShow
            ArrayList fileList = CreateFileListArray();

            foreach (string fileName in fileList)
            {
                string fullPath = sourcePath + CODECS_SUB_DIR + "\\" + fileName;
                // A missing file is skipped without any message.
                if (File.Exists(fullPath))
                {
                    uninstallProcess = new Process();
                    uninstallProcess.StartInfo.FileName = fullPath;
                    uninstallProcess.StartInfo.Arguments = FFDSHOW_UNINSTALL_ARGUMENTS;
                    // With shell execution off, the path is run directly as an executable.
                    uninstallProcess.StartInfo.UseShellExecute = false;

                    try
                    {
                        uninstallProcess.Start();
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps a failed launch from ending the commit step; the
                        // loop goes on to the next file.
                        MessageBox.Show("Error starting process: " + ex.Message);
                    }
                }                
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            // What Directory is our ffdshow located in?
            string location= Context.Parameters["assemblypath"];

            string sourcePath = Path.GetDirectoryName(location);

            Process uninstallProcess = new Process();

            //Uninstall all known functional versions of FFDShow
            ArrayList fileList = CreateFileListArray();

            foreach (string fileName in fileList)
            {
                string fullPath = sourcePath + CODECS_SUB_DIR + "\\" + fileName;
                if (File.Exists(fullPath))
                {
                    // One Process object is reconfigured for each file found, whereas Commit
                    // creates a new one per file.
                    uninstallProcess.StartInfo.FileName = fullPath;
                    uninstallProcess.StartInfo.Arguments = FFDSHOW_UNINSTALL_ARGUMENTS;
                    uninstallProcess.StartInfo.UseShellExecute = false;

                    try
                    {
                        uninstallProcess.Start();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error starting process: " + ex.Message);
                    }
                }
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
