/*
 * Reads hardware identifiers through WMI queries. The processor, base board and BIOS readers each
 * query one WMI class, join the chosen property of every returned object with hyphens and return
 * that string, or an empty string if anything throws. The drive reader finds the physical disk
 * that holds the Program Files drive by walking disk, partition and logical disk associations, and
 * returns an empty string in all cases. The methods share no state and can be called in any order.
 */
using System;

using System.IO;
using System.Security.Cryptography;
using System.Management;

namespace UltraGauge
{
    public class Hardware
    {
        //Return a hardware identifier
        public static string GetProcessorId()
        {
            try
            {
                // Return the processor ID.
                string idStr = string.Empty;
                SelectQuery query = new SelectQuery("Win32_Processor");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    bool isFirst = true;
                    // Each returned object adds its trimmed ID, with a hyphen before every one but
                    // the first; two processors reporting "X" and "Y" give "X-Y", and no objects
                    // give an empty string.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        using (obj)
                        {
                            // Add the next ID.
                            if (isFirst)
                                isFirst = false;
                            else
                                idStr += "-";
                            // If the property is null, ToString throws and the catch turns the
                            // whole result into an empty string, discarding IDs already gathered.
                            idStr += obj["ProcessorId"].ToString().Trim();
                        }
                    }
                }
                return idStr;
            }
            catch (Exception)
            {
            }

            // If we get here, we failed.
            return "";
        }

        public static string GetMotherBoardID()
        {
            try
            {
                // Return the mother board ID.
                string idStr = string.Empty;
                // Same joining scheme as the processor reader, using the base board's SerialNumber
                // property.
                SelectQuery query = new SelectQuery("Win32_BaseBoard");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    bool isFirst = true;
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        using (obj)
                        {
                            // Add the next ID.
                            if (isFirst)
                                isFirst = false;
                            else
                                idStr += "-";
                            idStr += obj["SerialNumber"].ToString().Trim();
                        }
                    }
                }
                return idStr;
            }
            catch (Exception)
            {
            }

            // If we get here, we failed.
            return "";
        }

        public static string GetBiosID()
        {
            try
            {
                // Return the BIOS ID.
                string idStr = string.Empty;
                // Same joining scheme again, reading SerialNumber from the BIOS objects.
                SelectQuery query = new SelectQuery("Win32_BIOS");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    bool isFirst = true;
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        using (obj)
                        {
                            // Add the next ID.
                            if (isFirst)
                                isFirst = false;
                            else
                                idStr += "-";
                            idStr += obj["SerialNumber"].ToString().Trim();
                        }
                    }
                }
                return idStr;
            }
            catch (Exception)
            {
            }

            // If we get here, we failed.
            return "";
        }

        public static string GetHardDriveID()
        {
            try
            {
                // The drive of interest is the root of the Program Files folder; a Program Files
                // path under C: gives the root C:\.
                System.IO.DirectoryInfo driveDirInfo = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(driveDirInfo.Root.ToString());

                // Only the first character of the drive name is kept, so the matching below
                // compares drive letters alone.
                char driveLetter = driveInfo.Name.Trim()[0];
                bool driveFound = false;

                SelectQuery producePartionsquery = new SelectQuery("Win32_DiskDrive");
                using (ManagementObjectSearcher producePartitionsSearcher = new ManagementObjectSearcher(producePartionsquery))
                {
                    foreach (ManagementObject producePartitionInfo in producePartitionsSearcher.Get())
                    {
                        using (producePartitionInfo)
                        {
                            // Walks each disk's partitions and then each partition's logical
                            // disks, comparing the first letter of the logical disk name with the
                            // Program Files drive letter.
                            foreach (ManagementObject logicalPartition in producePartitionInfo.GetRelated("Win32_DiskPartition"))
                            {
                                using (logicalPartition)
                                {
                                    foreach (ManagementObject logicalDriveInfo in logicalPartition.GetRelated("Win32_LogicalDisk"))
                                    {
                                        using (logicalDriveInfo)
                                        {
                                            char fetchedDriveLetter = logicalDriveInfo["Name"].ToString().Trim()[0];

                                            if (fetchedDriveLetter.Equals(driveLetter))
                                            {
                                                driveFound = true;
                                                // On a match this break leaves the logical disk
                                                // loop, and the check after it leaves the partition
                                                // loop; the outer disk loop keeps running.
                                                break;
                                            }
                                        }
                                    }

                                    if (driveFound)
                                        break;
                                }
                            }

                            if (driveFound)
                            {
                                // For the matching disk, related base board objects are enumerated
                                // and disposed without reading any property.
                                foreach (ManagementObject privateMB in producePartitionInfo.GetRelated("Win32_BaseBoard"))
                                {
                                    using (privateMB)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // This line is reached after the search or after any caught exception, so the method
            // returns an empty string either way.
            return "";
        }
    }
}
