using System;

namespace FileVersions
{
    /// <summary>
    /// One step of a file's upgrade chain: converts a file of one version into the next.
    /// VersionedFileSet runs the steps in order, each reading the previous step's output.
    /// </summary>
    public abstract class FileVersion
    {
        /// <summary>Extension of profile and settings files.</summary>
        protected const string CONFIG_SUFFIX = UltraGauge.DataProfileManager.ProfileFileExtension;
        /// <summary>Folder under the program's root that holds the shipped data profiles.</summary>
        protected const string RESOURCES_ROOT_DIR = UltraGauge.DataProfileManager.ProfilesDirName;

        /// <summary>
        /// Upgrades the whole file.
        /// </summary>
        public virtual void Upgrade(string inFile, string outFile)
        {
            Upgrade(inFile, outFile, false);
        }

        /// <summary>
        /// Upgrades the file; with versionOnly only its version stamp changes.
        /// </summary>
        public abstract void Upgrade(string inFile, string outFile, bool versionOnly);
    }
}
