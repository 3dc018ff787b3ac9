/*
 * Merges two time-stamped CSV data profiles into a new CSV file beside the primary file, with rows
 * ordered by the time value in column 0. Both inputs are loaded through UltraGauge.DataProfile,
 * and the method then reads their column names, row counts and raw values. The output starts with
 * one fixed line and the first six lines of the primary file copied as text. A combined header
 * follows, then one row per input row, taken in turn from whichever profile has the earlier time.
 * Each row carries the secondary columns before the primary columns, and the side that did not
 * supply the row gets a placeholder in each of its cells.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Timers;
using System.IO;
using System.Windows.Interop;
namespace ProfileMerge
{
    internal abstract class ProfileMerger
    {
        /// <summary>
        /// Merges two csv files containing time stamped data based on the time stamp.
        /// </summary>
        public static string MergeProfiles(string primaryFilename, string secondaryFilename)
        {
            // Only DirectoryName is used below, so the profiles are built from the folder that
            // contains the path SettingsDirectory returns.
            FileInfo settingsLocation = new FileInfo(
                Configuration.LayoutSettings.Instance().SettingsDirectory());
            UltraGauge.DataProfile primary = new UltraGauge.DataProfile(
                System.IO.Path.Combine(settingsLocation.DirectoryName,
                StringTable.StringTable.vk34uiSlK(57188)));
            primary.OpenDataFile(primaryFilename);//primary data going in once we are done.

            UltraGauge.DataProfile secondary = new UltraGauge.DataProfile(
                System.IO.Path.Combine(settingsLocation.DirectoryName,
                StringTable.StringTable.vk34uiSlK(57238)));
            secondary.OpenDataFile(secondaryFilename);//secondary data that will merge into primary.
            // When the secondary profile has no headers, nothing is merged or written, and the
            // caller gets the primary path back unchanged.
            if (secondary.RawHeaderCount == 0)
            {
                return primaryFilename;//no merge data.
            }
            FileInfo primaryFile = new FileInfo(primaryFilename);
            // The primary file name must contain a dot, because Remove(-1) throws when LastIndexOf
            // finds none; for example, "log.csv" becomes "log" plus the string-table suffix, in
            // the same folder.
            string mergedFilename = System.IO.Path.Combine(primaryFile.Directory.FullName,
                primaryFile.Name.Remove(primaryFile.Name.LastIndexOf('.')) +
                StringTable.StringTable.vk34uiSlK(57302));
            if (File.Exists(mergedFilename))
                File.Delete(mergedFilename);
            using (StreamWriter writer =
                new StreamWriter(mergedFilename))
            {
                writer.WriteLine(
                    StringTable.StringTable.vk34uiSlK(57338));
                using (StreamReader reader =
                    new StreamReader(primaryFilename))
                {
                    // Exactly six preamble lines are always written, and missing lines are padded
                    // with empty ones, so the header row always lands in the same place.
                    for (int lineIndex = 0; lineIndex < 6; lineIndex++)
                    {
                        string headerLine = reader.ReadLine();
                        if (headerLine != null)
                            writer.WriteLine(headerLine);
                        else
                            writer.WriteLine("");
                    }
                }
                int headerIndex;
                int writtenHeaders = 0;
                // The secondary loop starts at column 0, so the secondary's first column name
                // heads the merged time column; the primary loop below starts at 1 because the
                // primary time column shares that column. Empty names are skipped here and in
                // every row loop, so each row has as many cells as the header.
                for (headerIndex = 0; headerIndex < secondary.RawHeaderCount;
                    headerIndex++)
                {
                    string secondaryColumn = secondary.ColumnNames[headerIndex];
                    if (!String.IsNullOrEmpty(secondaryColumn))
                    {
                        // The separator goes only between secondary names, counted by
                        // writtenHeaders, so that skipped empty names do not leave a leading
                        // separator.
                        if (writtenHeaders > 0)
                            writer.Write(StringTable.StringTable.vk34uiSlK(57382));
                        writer.Write(
                            StringTable.StringTable.vk34uiSlK(57388) + secondaryColumn +
                            StringTable.StringTable.vk34uiSlK(57394));
                        writtenHeaders++;
                    }
                }
                for (int primaryHeaderIndex = 1; primaryHeaderIndex < primary.RawHeaderCount; primaryHeaderIndex++)
                {
                    string primaryColumn = primary.ColumnNames[primaryHeaderIndex];
                    if (!String.IsNullOrEmpty(primaryColumn))
                        writer.Write(StringTable.StringTable.vk34uiSlK(57400) + primaryColumn +
                            StringTable.StringTable.vk34uiSlK(57408));
                }
                writer.WriteLine();
                int primaryRow = 0;
                // This is a two-pointer merge: each pass writes one row and advances only the
                // profile it came from, and the loop ends once both row indices have passed their
                // RowCount.
                for (int secondaryRow = 0; ; )
                {
                    if (primaryRow >= primary.RowCount && secondaryRow >= secondary.RowCount)
                        break;
                    double primaryTime = primary.GetRawDataValueAtRowIndex(primaryRow, 0);
                    double secondaryTime = secondary.GetRawDataValueAtRowIndex(secondaryRow, 0);
                    if (primaryRow < primary.RowCount)
                    {
                        // Equal times favour the primary side; for example, primary times 0, 2 and
                        // secondary times 1, 2 come out as 0(P), 1(S), 2(P), 2(S). Once the
                        // secondary rows are used up, the remaining primary rows are written in
                        // order.
                        if (primaryTime <= secondaryTime || secondaryRow >= secondary.RowCount)
                        {
                            writer.Write(primaryTime);
                            // A primary row leaves every named secondary column as a placeholder
                            // string, then writes the primary values.
                            for (int secondaryColumnIndex = 1; secondaryColumnIndex <
                                secondary.RawHeaderCount; secondaryColumnIndex++)
                            {
                                if (!String.IsNullOrEmpty(
                                    secondary.ColumnNames[secondaryColumnIndex]))
                                    writer.Write(
                                        StringTable.StringTable.vk34uiSlK(57414));
                            }
                            for (int primaryColumnIndex = 1; primaryColumnIndex < primary.RawHeaderCount;
                                primaryColumnIndex++)
                            {
                                if (!String.IsNullOrEmpty(
                                    primary.ColumnNames[primaryColumnIndex]))
                                {
                                    double primaryValue =
                                        primary.GetRawDataValueAtRowIndex(primaryRow,
                                        primaryColumnIndex);
                                    // NaN and infinite values are written as a fixed string
                                    // instead of being formatted as numbers.
                                    if (Double.IsNaN(primaryValue) ||
                                        Double.IsInfinity(primaryValue))
                                        writer.Write(
                                            StringTable.StringTable.vk34uiSlK(57420));
                                    else
                                        writer.Write(
                                            StringTable.StringTable.vk34uiSlK(57426) +
                                            primaryValue);
                                }
                            }
                            writer.WriteLine();
                            primaryRow++;
                            continue;
                        }
                    }
                    // This point is reached when the primary rows are used up or the secondary
                    // time is earlier, so the row comes from the secondary profile.
                    writer.Write(secondaryTime);
                    for (int secondaryColumnIndex = 1; secondaryColumnIndex < secondary.RawHeaderCount;
                        secondaryColumnIndex++)
                    {
                        if (!String.IsNullOrEmpty(secondary.ColumnNames[secondaryColumnIndex]))
                        {
                            double secondaryValue =
                                secondary.GetRawDataValueAtRowIndex(secondaryRow, secondaryColumnIndex);
                            if (Double.IsNaN(secondaryValue) ||
                                Double.IsInfinity(secondaryValue))
                                writer.Write(
                                    StringTable.StringTable.vk34uiSlK(57432));
                            else
                                writer.Write(
                                    StringTable.StringTable.vk34uiSlK(57438) + secondaryValue);
                        }
                    }
                    // A secondary row fills every named primary column with a placeholder, which
                    // keeps the column layout of the header.
                    for (int primaryColumnIndex = 1; primaryColumnIndex <
                        primary.RawHeaderCount; primaryColumnIndex++)
                    {
                        if (!String.IsNullOrEmpty(primary.ColumnNames[primaryColumnIndex]))
                            writer.Write(
                                StringTable.StringTable.vk34uiSlK(57444));
                    }
                    writer.WriteLine();
                    secondaryRow++;
                }
            }
            // The caller receives the merged path; the primary path comes back only in the
            // no-headers case above.
            return mergedFilename;
        }
    }
}
