/*
 * Upgrades a data file in place through a chain of version upgraders and keeps a numbered file for
 * each stage. A subclass fills the protected versions list with one upgrader per format step.
 * RotateVersions takes the file's current version and runs every upgrader from that position to
 * the end of the list, each reading the previous stage's file and writing the next. Any failure is
 * traced, shown in a message box and reported as false instead of being thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;
using FileVersions;
using FileVersioning;
using BackupVersionModels;

namespace FileVersioning
{
    internal abstract class VersionedFileSet
    {
        protected List<FileVersion> versions = new List<FileVersion>();
        /// <summary>
        /// Stage files are named filename + this suffix + number, so data.xml gives
        /// data.xml.bak.v1, data.xml.bak.v2 and so on.
        /// </summary>
        const String backupExt = ".bak.v";

        public Boolean RotateVersions(int ver, String filename)
        {
            return RotateVersionsWithTemplate(ver, filename, null);
        }
        public Boolean RotateVersionsWithTemplate(int ver, String filename, Boolean? template)
        {
            try
            {
                // Versions are 1-based: ver must lie in 1..versions.Count, so a list holding one
                // upgrader accepts only 1.
                if (ver <= 0 || ver > versions.Count)
                {
                    throw new System.Exception("Corrupted data file");
                }
                                                   
                String tmpFilename = filename + backupExt + ver;
                try
                {  //  Back up the existing file
                    File.Copy(filename, tmpFilename, true);  //  The second filename is changed at each upgrade
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Failed to backup " + filename + " to " + tmpFilename + ", " + e);
                    throw new System.Exception("Failed to back up " + filename + " to " + tmpFilename + "\n" + e.Message);
                }
              
                // Example with one upgrader and ver 1: data.xml is copied to .bak.v1, versions[0]
                // turns .bak.v1 into .bak.v2, and .bak.v2 is copied back over data.xml.
                for (int i = ver - 1; i < versions.Count; i++)
                {
                    String newFilename = filename + backupExt + (i + 2);
                    // A null template picks the two-argument Upgrade overload; a value is passed
                    // on to the three-argument one.
                    if (!template.HasValue)
                        versions[i].Upgrade(tmpFilename, newFilename);
                    else
                        versions[i].Upgrade(tmpFilename, newFilename, template.Value);
                    tmpFilename = newFilename;
                }
                
                try
                {
                    File.Copy(tmpFilename, filename,true);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Failed to rename output of fileupdateFunc " + tmpFilename + " to " + filename + ", " + e);
                    throw new System.Exception("Failed to rename output of fileupdateFunc " + tmpFilename + " to " + filename + "\n" + e.Message);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Failed to update " + filename + ", " + e);
                MessageBox.Show("Failed to update " + filename + "\n" + e.Message, "Data File Update Error");
                return false;
            }
            return true;
        }
    }
}

namespace DefaultFileVersioning
{
    class DefaultVersionedFileSet : VersionedFileSet
    {
        /// <summary>
        /// Shared instance whose list holds only the project XML upgrader.
        /// </summary>
        static readonly DefaultVersionedFileSet singleton = new DefaultVersionedFileSet();
        public static DefaultVersionedFileSet Instance { get { return singleton; } }

        private DefaultVersionedFileSet()
            : base()
        {
            versions.Add(new ProjectXmlUpgrader());
        }
    }

}
