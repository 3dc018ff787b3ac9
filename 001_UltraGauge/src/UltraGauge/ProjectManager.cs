/*
 * Keeps one lazily created instance that holds observable lists of the projects found under the
 * documents folder and the templates found under the project settings path. It also offers name
 * checks and folder copies for creating, cloning, templating and sandboxing projects. A subfolder
 * counts as a project or template only when it holds the file named by Project.PROJECT_FILENAME.
 * The name checks compare against the cached lists, so EnumerateProjects or EnumerateTemplates
 * must be run again after folders change. File errors end either as a message box with a false
 * result or as a trace or console line that lets work go on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Configuration;

namespace UltraGauge
{
    public class ProjectManager
    {
        /// <summary>
        /// Snapshot of one project or template folder: its folder name and the folder's own
        /// creation and last-write times, not those of the project file inside it.
        /// </summary>
        public class ProjectInfo
        {
            private string name;
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            private DateTime created;
            public DateTime Created
            {
                get { return created; }
                set { created = value; }
            }

            private DateTime modified;
            public DateTime Modified
            {
                get { return modified; }
                set { modified = value; }
            }
        }

        /// <summary>
        /// CopyAll skips folders with exactly this name at every depth.
        /// </summary>
        private const string SVN_FOLDER = ".svn";
        #region Singleton
        /// <summary>
        /// Created on first read and reused afterwards; the constructor is private, so this is the
        /// only way to get an instance.
        /// </summary>
        public static ProjectManager Singleton
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get {
                if (instance == null)
                {
                    instance = new ProjectManager();
                }
                return instance;
            }
        }
        private static ProjectManager instance = null;
        #endregion Singleton

        /// <summary>
        /// Any character in this string rejects a name, including the space, dot, hyphen and
        /// underscore: "Lap 1" fails on the space and "Lap_1" on the underscore, while "Lap1"
        /// passes.
        /// </summary>
        private static string INVALLID_CHARS = "~`!@#$%^&*()-_+=\\|[]{},.'\";<>?/ ";
        /// <summary>
        /// Always the first entry of the templates list, so a template name equal to it in any
        /// letter case is reported as not unique.
        /// </summary>
        public static string PROJECT_NONE_STRING = "None";

        /// <summary>
        /// Ends in a backslash and is combined under the temp directory in the constructor.
        /// </summary>
        private static string PROJECT_SANDBOX_DIR = @"Projects\";

        private string templatesRootDir = "";
        private string projectSandboxDir = "";

        private ObservableCollection<ProjectInfo> projectsList;
        private ObservableCollection<ProjectInfo> templatesList;

        /// <summary>
        /// Fixes the templates and sandbox paths once from LayoutSettings, creates the documents
        /// folder if it is absent so that EnumerateProjects finds it, then fills both lists.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] private ProjectManager()
        {
            projectsList = new ObservableCollection<ProjectInfo>();
            templatesList = new ObservableCollection<ProjectInfo>();

            Trace.WriteLine("PM.ctor(): Projects dir = '" + LayoutSettings.Instance().DocumentsFolder() + "'");

            templatesRootDir = LayoutSettings.Instance().ProjectSettingsPath();

            Trace.WriteLine("PM.ctor(): Templates dir = '" + templatesRootDir + "'");

            // set the project sandbox dir
            projectSandboxDir = Path.Combine(LayoutSettings.Instance().TempDirectory(), PROJECT_SANDBOX_DIR);

            Trace.WriteLine("PM.ctor(): Project Sandbox dir = '" + projectSandboxDir + "'");

            DirectoryInfo di = new DirectoryInfo(LayoutSettings.Instance().DocumentsFolder());
            if (!di.Exists)
            {
                di.Create();
            }

            // enumerate all projects
            EnumerateProjects();
            EnumerateTemplates();
        }

        /// <summary>
        /// Rebuilds the project list from scratch: the list is cleared first, and an exception such
        /// as an unreadable folder is only written to the console, leaving whatever entries were
        /// added before it.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public void EnumerateProjects()
        {
            try
            {
                Clear();
                string[] subDirs = System.IO.Directory.GetDirectories(LayoutSettings.Instance().DocumentsFolder());
                foreach (string d in subDirs)
                {
                    // Joins with a backslash, so the paths follow Windows conventions.
                    string projFile = d + '\\' + Project.PROJECT_FILENAME;
                    if (System.IO.File.Exists(projFile))
                    {
                        DirectoryInfo p = new DirectoryInfo(d);
                        ProjectInfo pi = new ProjectInfo();
                        pi.Name = p.Name;
                        pi.Created = p.CreationTime;
                        pi.Modified = p.LastWriteTime;
                        projectsList.Add(pi);
                    }
                }
            }
            catch (Exception exc)
            {
                MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                Console.WriteLine(method.Name + ": " + exc);
            }
        }

        /// <summary>
        /// The None entry is added before the folder is read, so even when the templates folder is
        /// missing and the exception is logged, the list still holds None.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public void EnumerateTemplates()
        {
            try
            {
                ClearTemplate();

                // add the NONE item
                ProjectInfo pi = new ProjectInfo();
                pi.Name = PROJECT_NONE_STRING;
                templatesList.Add (pi);

                // now enumerate the templates
                string[] subDirs = System.IO.Directory.GetDirectories(templatesRootDir);
                foreach (string d in subDirs)
                {
                    string projFile = d + '\\' + Project.PROJECT_FILENAME;
                    if (System.IO.File.Exists(projFile))
                    {
                        DirectoryInfo p = new DirectoryInfo(d);
                        pi = new ProjectInfo();
                        pi.Name = p.Name;
                        pi.Created = p.CreationTime;
                        pi.Modified = p.LastWriteTime;
                        templatesList.Add(pi);
                    }
                }
            }
            catch (Exception exc)
            {
                MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
                Console.WriteLine(method.Name + ": " + exc);
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)] public void Clear()
        {
            projectsList.Clear();
        }

        [MethodImpl (MethodImplOptions.NoInlining)] public void ClearTemplate()
        {
            templatesList.Clear();
        }

        /// <summary>
        /// Checks only the cached list, not the disk, comparing case-insensitively in the current
        /// culture; a null name throws NullReferenceException.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] 	public bool IsProjectNameUnique(string projectName)
        {
            foreach (ProjectInfo pi in projectsList)
            {
                if (projectName.Equals (pi.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        [MethodImpl (MethodImplOptions.NoInlining)] public bool IsTemplateNameUnique(string templateName)
        {
            foreach (ProjectInfo pi in templatesList)
            {
                if (templateName.Equals(pi.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The checks run in the order emptiness, uniqueness, then characters, and the first
        /// failure sets the message; errorMessage is null only on success. For "my project" with a
        /// cached "My Project", the uniqueness message wins even though the space would also fail.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public bool IsProjectNameValid(string projectName, out string errorMessage)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                errorMessage = "Project name cannot be empty.";
                return false;
            }
            if (!IsProjectNameUnique(projectName))
            {
                errorMessage = "Project name '" + projectName + "' already used for an existing project.";
                return false;
            }
            foreach (char c in projectName)
            {
                if (INVALLID_CHARS.IndexOf(c) != -1)
                {
                    errorMessage = "Project names may not contain the character '" + c + "'" + Environment.NewLine + "Invalid Characters are: " + INVALLID_CHARS ;
                    return false;
                }
            }
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Mirrors IsProjectNameValid against the templates list, so "none" fails as already
        /// existing because of the None entry.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public bool IsTemplateNameValid(string templateName, out string errorMessage)
        {
            if (string.IsNullOrEmpty(templateName))
            {
                errorMessage = "Template name cannot be empty.";
                return false;
            }
            if (!IsTemplateNameUnique(templateName))
            {
                errorMessage = "Template name '" + templateName + "' already exists.";
                return false;
            }
            foreach (char c in templateName)
            {
                if (INVALLID_CHARS.IndexOf(c) != -1)
                {
                    errorMessage = "Template names may not contain the character '" + c + "'" + Environment.NewLine + "Invalid Characters are: " + INVALLID_CHARS ;
                    return false;
                }
            }
            errorMessage = null;
            return true;
        }

        #region File Utilities

        /// <summary>
        /// Returns true both when the folder is newly created and when it already existed, so a
        /// true result does not mean the folder is new; only a creation failure shows a message and
        /// returns false.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public bool CreateProjectDir(string projectName)
        {
            string projectFullDir =
                System.IO.Path.Combine(LayoutSettings.Instance().DocumentsFolder(), projectName);

            // do nothing if the project directory already exists
            if (System.IO.Directory.Exists(projectFullDir))
            {
                return true;
            }

            try
            {
                System.IO.Directory.CreateDirectory(projectFullDir);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error creating project directory: " + projectFullDir + Environment.NewLine + exc.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the sandbox with all its contents; a failure is only traced and is not reported
        /// to the caller.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public void DeleteProjectSandboxDir()
        {
            try
            {
                if (System.IO.Directory.Exists(ProjectSandboxDir))
                {
                    System.IO.Directory.Delete(ProjectSandboxDir, true);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception while deleting Sandbox: " + e);
            }
        }

        /// <summary>
        /// Rebuilds the sandbox from projectDir by copying only its gauges folder and its DataFiles
        /// folder. A failed delete is ignored and CopyAll overwrites files of the same name, so
        /// files that could not be deleted may remain. A missing source folder is skipped silently,
        /// and any other exception shows a message and returns false.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public bool InitializeProjectSandboxDir(string projectDir)
        {
            try
            {
                DeleteProjectSandboxDir();
                System.IO.Directory.CreateDirectory(ProjectSandboxDir);

                string gaugesDirPath = Path.Combine(projectDir, Gauge.GaugesRootDir);
                System.IO.DirectoryInfo gaugesDirSource =
                    new DirectoryInfo(gaugesDirPath);
                System.IO.DirectoryInfo gaugesDirTarget =
                    new DirectoryInfo(Path.Combine(ProjectSandboxDir, Gauge.GaugesRootDir));
                CopyAll(gaugesDirSource, gaugesDirTarget);

                string datafilesDirPath = Path.Combine(projectDir, "DataFiles");
                System.IO.DirectoryInfo datafilesDirSource =
                    new DirectoryInfo(datafilesDirPath);
                System.IO.DirectoryInfo datafilesDirTarget =
                    new DirectoryInfo(Path.Combine(ProjectSandboxDir, "DataFiles"));
                CopyAll(datafilesDirSource, datafilesDirTarget);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error copying project directory to: " + ProjectSandboxDir +
                    Environment.NewLine + exc.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the whole tree except .svn folders into cloneProjectDir, overwriting files of the
        /// same name but leaving any other existing files there.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public bool CloneProject(string origProjectDir, string cloneProjectDir)
        {
            try
            {
                CopyAll(new DirectoryInfo(origProjectDir), new DirectoryInfo(cloneProjectDir));
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error copying project directory: " + origProjectDir +
                    " to: " + cloneProjectDir +
                    Environment.NewLine + exc.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the project from origProjectDir, switches DirName to templateDir and saves, then
        /// copies only the gauges folder; the Project is disposed before that copy. The templates
        /// list is not refreshed here, so EnumerateTemplates must run before the new template shows
        /// up or counts in IsTemplateNameUnique.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public bool SaveProjectAsTemplate(string origProjectDir, string templateDir)
        {
            try
            {
                if (!System.IO.Directory.Exists(templateDir))
                {
                    System.IO.Directory.CreateDirectory(templateDir);
                }
                // open the original project
                using (Project origProject = new Project(origProjectDir))
                {
                    origProject.Load(true);
                    // save it as template
                    origProject.DirName = templateDir;
                    origProject.Save(true);
                }
                ProjectManager.CopyAll(
                    new DirectoryInfo(System.IO.Path.Combine(origProjectDir, Gauge.GaugesRootDir)),
                    new DirectoryInfo(System.IO.Path.Combine(templateDir, Gauge.GaugesRootDir)));
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error saving project directory: " + origProjectDir +
                    " to: " + templateDir +
                    Environment.NewLine + exc.Message);
                return false;
            }
            return true;
        }

		/// <summary>
		/// Copies the template folder under the project settings path to a new folder under
		/// ProjectsRootDir, then loads and saves the copy there. Returns null when the copy fails,
		/// after that copy's message box; exceptions from Load or Save are not caught and reach the
		/// caller. The project list is not refreshed.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)] public Project CreateNewProjectFromTemplate(string projectName, string templateName)
		{
			string projectDir = System.IO.Path.Combine(ProjectManager.Singleton.ProjectsRootDir, projectName);
			if (ProjectManager.Singleton.CloneProject(
				System.IO.Path.Combine(LayoutSettings.Instance().ProjectSettingsPath(), templateName),
				projectDir))
			{
				Project project = new Project(projectDir);
				project.Load(true);
				project.Save(false);
				return project;
			}
			return null;
		}

        /// <summary>
        /// Recursively copies files and subfolders, overwriting existing files and skipping every
        /// folder named .svn; a missing source returns at once without creating target. For a
        /// source A holding file x and folders B and .svn, target gets x and B with B's contents.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)] public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            if (source.Exists == false)
                return;

            if (target.Exists == false)
            {
                target.Create();
            }

            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(System.IO.Path.Combine(target.ToString(), fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                if (diSourceSubDir.Name == SVN_FOLDER)
                    continue;
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
        #endregion File Utilities

        #region Properties
        /// <summary>
        /// Read from LayoutSettings on every access, while TemplatesRootDir and ProjectSandboxDir
        /// keep the values fixed in the constructor.
        /// </summary>
        public string ProjectsRootDir
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return LayoutSettings.Instance().DocumentsFolder(); }
        }
        public string TemplatesRootDir
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return templatesRootDir; }
        }
        public string ProjectSandboxDir
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return projectSandboxDir; }
        }
        /// <summary>
        /// Returns the live collection itself, which EnumerateProjects clears and refills in place,
        /// so holders of the reference see those changes.
        /// </summary>
        public ObservableCollection<ProjectInfo> ProjectCache
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return projectsList; }
        }
        public ObservableCollection<ProjectInfo> TemplateCache
        {
            [MethodImpl (MethodImplOptions.NoInlining)] get { return templatesList; }
        }
        #endregion Properties
    }
}
