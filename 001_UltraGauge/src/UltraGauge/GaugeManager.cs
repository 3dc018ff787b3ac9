using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Configuration;
using AnimatedArcGauges;
using EllipseGauge;
using NonLinearArcGauge;
using Gauges.NeedleGauges;
using Gauges.Needles;

namespace UltraGauge
{
    /// <summary>
    /// Single shared gauge library: the component registry (one prototype per component type,
    /// keyed by its XML element name) and the gauge folders on disk. The toolbox holds the
    /// library gauges, the project sandbox holds the open project's working copies, and the backup
    /// area holds the copies that undo puts back. A gauge's id is its folder name.
    /// </summary>
    public class GaugeManager
    {
        private const string BACKUP_DIR = "GaugeBackups";
        private const string TEMP_COPY_DIR = "GaugeCopies";

        #region Singleton
        public static GaugeManager Singleton
        {
            get
            {
                if (instance == null)
                {
                    instance = new GaugeManager();
                }
                return instance;
            }
        }
        private static GaugeManager instance = null;
        #endregion Singleton

        private Dictionary<string, Component> components = new Dictionary<string, Component>();

        private GaugeManager()
        {
            Register(new AnalogFace());
            Register(new Bar());
            Register(new Digit());
            Register(new Needle());
            Register(new ImageNeedle());
            Register(new AnimatedArcComponent());
            Register(new EllipseComponent());
            Register(new NonLinearNeedle());
            Register(new NonLinearImageNeedle());
            Register(new NonLinearAnimatedArcComponent());
        }

        private void Register(Component prototype)
        {
            components.Add(prototype.XmlNodeName, prototype);
        }

        /// <summary>
        /// Returns the prototype for a gauge-file element name; callers make their own copy with
        /// CreateInstance. An unknown name throws KeyNotFoundException.
        /// </summary>
        public Component GetComponent(string xmlNodeName)
        {
            return components[xmlNodeName];
        }

        /// <summary>
        /// The prototypes of all registered component types, in the order they were registered.
        /// </summary>
        public ICollection<Component> Components
        {
            get { return components.Values; }
        }

        #region Folders
        public string ToolboxDir
        {
            get { return Path.Combine(LayoutSettings.Instance().RootDirectory(), Gauge.GaugesRootDir); }
        }

        private string SandboxGaugesDir
        {
            get { return Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, Gauge.GaugesRootDir); }
        }

        private string BackupDir
        {
            get { return Path.Combine(LayoutSettings.Instance().TempDirectory(), BACKUP_DIR); }
        }

        private string SandboxGaugeDir(string gaugeName)
        {
            return Path.Combine(SandboxGaugesDir, gaugeName);
        }
        #endregion Folders

        /// <summary>
        /// Copies one gauge folder with everything in it.
        /// </summary>
        public static void CopyGaugeFiles(string sourceDir, string destDir)
        {
            ProjectManager.CopyAll(new DirectoryInfo(sourceDir), new DirectoryInfo(destDir));
        }

        /// <summary>
        /// Loads the named gauge from the project sandbox; null when it is missing or cannot be read.
        /// </summary>
        public Gauge GetProjectGauge(string gaugeName)
        {
            string gaugeDir = SandboxGaugeDir(gaugeName);
            if (!File.Exists(Path.Combine(gaugeDir, Gauge.GaugeFilename)))
            {
                Trace.WriteLine("GaugeManager.GetProjectGauge: no gauge file in " + gaugeDir);
                return null;
            }

            try
            {
                Gauge gauge = new Gauge(gaugeDir);
                gauge.IsProjectGauge = true;
                return gauge;
            }
            catch (Exception e)
            {
                Trace.WriteLine("GaugeManager.GetProjectGauge: " + gaugeDir + " could not be loaded: " + e);
                return null;
            }
        }

        /// <summary>
        /// Copies a toolbox gauge into a fresh temporary folder and returns that folder, or null
        /// when the toolbox has no gauge of that id. The copy stays, so a redo can use it again.
        /// </summary>
        public string CopyToolboxGaugeToTempDir(string gaugeId)
        {
            DirectoryInfo source = new DirectoryInfo(Path.Combine(ToolboxDir, gaugeId));
            if (!source.Exists)
            {
                Trace.WriteLine("GaugeManager.CopyToolboxGaugeToTempDir: no toolbox gauge " + source.FullName);
                return null;
            }

            string tempDir = Path.Combine(Path.Combine(LayoutSettings.Instance().TempDirectory(), TEMP_COPY_DIR), Guid.NewGuid().ToString());
            CopyGaugeFiles(source.FullName, tempDir);
            return tempDir;
        }

        /// <summary>
        /// Copies a gauge folder into the project sandbox under gaugeId, or under gaugeId followed
        /// by the first free number when that name is taken. Returns the id used, or null on failure.
        /// </summary>
        public string CopyTempDirGaugeToProjectSandbox(string tempDir, string gaugeId)
        {
            string sandboxId = gaugeId;
            for (int n = 2; Directory.Exists(SandboxGaugeDir(sandboxId)); n++)
            {
                sandboxId = gaugeId + n;
            }

            try
            {
                CopyGaugeFiles(tempDir, SandboxGaugeDir(sandboxId));
            }
            catch (Exception e)
            {
                Trace.WriteLine("GaugeManager.CopyTempDirGaugeToProjectSandbox: " + tempDir + " to " + sandboxId + " failed: " + e);
                return null;
            }
            return sandboxId;
        }

        /// <summary>
        /// Writes a new, empty gauge (default size, no components or inputs) into the project
        /// sandbox under gaugeName.
        /// </summary>
        public void CreateProjectGauge(string gaugeName)
        {
            using (Gauge gauge = new Gauge())
            {
                gauge.SetDefaults();
                gauge.Name = gaugeName;
                gauge.GaugeDir = SandboxGaugeDir(gaugeName);
                Directory.CreateDirectory(gauge.GaugeDir);
                gauge.Save();
            }
        }

        /// <summary>
        /// Deletes the gauge's folder from the project sandbox, after disposing any loaded copy of
        /// it in the project so its files are free. Returns false when the delete fails.
        /// </summary>
        public bool DeleteProjectGauge(Project project, string gaugeName)
        {
            try
            {
                ReleaseGauge(project, gaugeName);
                string gaugeDir = SandboxGaugeDir(gaugeName);
                if (Directory.Exists(gaugeDir))
                {
                    Directory.Delete(gaugeDir, true);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("GaugeManager.DeleteProjectGauge: " + gaugeName + " failed: " + e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes the project's gauges folder match the sandbox: gauge folders no longer in the
        /// sandbox are deleted, the sandbox gauges are copied over the rest.
        /// </summary>
        public void CopySandboxGaugesToProject(Project project)
        {
            DirectoryInfo source = new DirectoryInfo(SandboxGaugesDir);
            if (!source.Exists)
            {
                return;
            }

            DirectoryInfo target = new DirectoryInfo(Path.Combine(project.DirName, Gauge.GaugesRootDir));
            if (target.Exists)
            {
                foreach (DirectoryInfo gaugeDir in target.GetDirectories())
                {
                    if (!Directory.Exists(Path.Combine(source.FullName, gaugeDir.Name)))
                    {
                        gaugeDir.Delete(true);
                    }
                }
            }
            ProjectManager.CopyAll(source, target);
        }

        /// <summary>
        /// Moves the gauge's sandbox folder to the backup area and returns the backup's name.
        /// </summary>
        public string MoveProjectGaugeToBackup(string gaugeName)
        {
            string backupName = Guid.NewGuid().ToString();
            Directory.CreateDirectory(BackupDir);
            Directory.Move(SandboxGaugeDir(gaugeName), Path.Combine(BackupDir, backupName));
            return backupName;
        }

        /// <summary>
        /// Moves a backup made by MoveProjectGaugeToBackup or BackupProjectGauge back into the
        /// sandbox under gaugeName.
        /// </summary>
        public void MoveBackupGaugeToProject(string gaugeName, string backupName)
        {
            Directory.CreateDirectory(SandboxGaugesDir);
            Directory.Move(Path.Combine(BackupDir, backupName), SandboxGaugeDir(gaugeName));
        }

        /// <summary>
        /// Copies the gauge's sandbox folder to the backup area and returns the backup's name.
        /// </summary>
        public string BackupProjectGauge(string gaugeName)
        {
            string backupName = Guid.NewGuid().ToString();
            CopyGaugeFiles(SandboxGaugeDir(gaugeName), Path.Combine(BackupDir, backupName));
            return backupName;
        }

        /// <summary>
        /// Replaces the gauge's sandbox folder with the backup, which is used up. A null backup
        /// name leaves the gauge as it is.
        /// </summary>
        public void RestoreProjectGaugeFromBackup(Project project, string gaugeName, string backupName)
        {
            if (backupName == null)
            {
                return;
            }

            ReleaseGauge(project, gaugeName);
            string gaugeDir = SandboxGaugeDir(gaugeName);
            if (Directory.Exists(gaugeDir))
            {
                Directory.Delete(gaugeDir, true);
            }
            MoveBackupGaugeToProject(gaugeName, backupName);
        }

        /// <summary>
        /// Renames the gauge's folder in the sandbox; the folder name is the gauge's name.
        /// </summary>
        public void RenameProjectGauge(string oldName, string newName)
        {
            Directory.Move(SandboxGaugeDir(oldName), SandboxGaugeDir(newName));
        }

        /// <summary>
        /// Copies a project gauge within the project sandbox under a new name.
        /// </summary>
        public void CopyProjectGauge(string gaugeName, string newName)
        {
            CopyGaugeFiles(SandboxGaugeDir(gaugeName), SandboxGaugeDir(newName));
        }

        /// <summary>
        /// Copies a project gauge into the toolbox under a new name.
        /// </summary>
        public void CopyGaugeFromProject(string gaugeName, string newName)
        {
            CopyGaugeFiles(SandboxGaugeDir(gaugeName), Path.Combine(ToolboxDir, newName));
        }

        /// <summary>
        /// Disposes and removes the project's loaded copies of a gauge, so its image files are no
        /// longer held open.
        /// </summary>
        private void ReleaseGauge(Project project, string gaugeName)
        {
            for (int i = project.Gauges.Count - 1; i >= 0; i--)
            {
                if (project.Gauges[i].Name.Equals(gaugeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    project.Gauges[i].Dispose();
                    project.Gauges.RemoveAt(i);
                }
            }
        }
    }
}
