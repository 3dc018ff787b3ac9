/*
 * Converts a GPX file into a small CSV file in a temporary folder and returns its path, or null
 * when conversion fails or the user cancels. The GPX is loaded into an XPath document. Its gpx
 * element is looked for first under the GPX 1.0 namespace and then under 1.1, and the matching
 * prefix is used for every later element path. When any track exists, points from every track and
 * segment are written; otherwise waypoints are written. The first CSV line names which kind of
 * points follow, and all rows share one timing state, so elapsed times run on across segments and
 * tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows.Input;
using System.Xml.XPath;
using UltraGauge;
using UltraGauge.DataLoggers;
using System.Xml;

namespace GpxTrackExport
{
    /// <summary>
    /// Element names below are joined at run time with the namespace prefix that was detected, so
    /// the same names serve both GPX 1.0 and 1.1.
    /// </summary>
    class GpxTrackExporter
    {
        // Elements, attributes, etc.
        const string GPX_ELEMENT = "gpx";
        const string TRK_ELEMENT = "trk";
        const string TRKSEG_ELEMENT = "trkseg";
        const string TRKPT_ELEMENT = "trkpt";
        const string LATITUDE_ATTRIBUTE = "lat";
        const string LONGITUDE_ATTRIBUTE = "lon";
        const string ELEVATION_ELEMENT = "ele";
        const string TIME_ELEMENT = "time";

        /// <summary>
        /// Read in the GPX namespace on each track point; the Garmin child inside it is looked up
        /// with the gpxtpx prefix instead.
        /// </summary>
        const string EXTENSIONS_ELEMENT = "extensions";
        const string GARMIN_ELEMENT = "TrackPointExtension";
        const string GARMIN_TEMP_ELEMENT = "atemp";
        const string GARMIN_HR_ELEMENT = "hr";

        /// <summary>
        /// Waypoints are read only when the gpx element has no trk child.
        /// </summary>
        const string WPT_ELEMENT = "wpt";

        /// <summary>
        /// Looked up only for waypoints, as a child in the GPX namespace; track rows have no speed
        /// column.
        /// </summary>
        const string SPEED_ELEMENT = "speed";

        // gpxa: http://www.topografix.com/GPX/1/0
        const string GPXA_NAMESPACE = "http://www.topografix.com/GPX/1/0";

        // gpxb: http://www.topografix.com/GPX/1/1
        const string GPXB_NAMESPACE = "http://www.topografix.com/GPX/1/1";
        // Prefix for Garmin extension elements
        const string GARMIN_PREFIX = "gpxtpx";
        // gpxtpx: http://www.garmin.com/xmlschemas/TrackPointExtension/v1
        const string GARMIN_NAMESPACE = "http://www.garmin.com/xmlschemas/TrackPointExtension/v1";

        /// <summary>
        /// Returns the CSV path, or null after an error message or a cancelled interval dialog. The
        /// output name is the input name cut at its last dot plus .csv, e.g. run.gpx gives run.csv
        /// in tempFolder; for a name with no dot, Remove throws before the try block, so that error
        /// reaches the caller.
        /// </summary>
        public static string WriteTrackCsv(FileInfo file, string tempFolder)
        {
            string resultFile = Path.Combine(tempFolder, file.Name.Remove(file.Name.LastIndexOf('.')) + ".csv");
            // Every failure inside the try, such as a file that is not GPX or a time that cannot
            // be parsed, is shown in a message box and becomes a null result; the finally block
            // clears the wait cursor on every exit.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Create an XML reader for this file.
                using (StreamWriter writer = new StreamWriter(resultFile, false))
                {
                    // The output file is opened, replacing any earlier one, before the input is
                    // parsed, so on failure it can be left empty or partly written.
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTDs are skipped and no resolver is set, so no external entities or schemas
                    // are fetched while loading.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    XPathDocument document;
                    using (XmlReader reader = XmlReader.Create(file.FullName, readerSettings))
                    {
                        // The whole file is loaded into a read-only XPathDocument, so the reader
                        // can be closed as soon as it is built.
                        document = new XPathDocument(reader);
                    }
                    XPathNavigator nav = document.CreateNavigator();

                    // Set up a namespace manager for the XPath expression.
                    XmlNamespaceManager xsNamespaceManager = new XmlNamespaceManager(nav.NameTable);
                    // These prefixes only name namespaces for the XPath queries; the file's own
                    // prefixes may differ, because matching goes by namespace URI.
                    xsNamespaceManager.AddNamespace("gpxa", GPXA_NAMESPACE);
                    xsNamespaceManager.AddNamespace("gpxb", GPXB_NAMESPACE);
                    xsNamespaceManager.AddNamespace(GARMIN_PREFIX, GARMIN_NAMESPACE);

                    // Try for 1.0 version first, then 1.1
                    string gpxNamespacePrefix = null;
                    XPathNavigator gpxNavigator = null;
                    // Both lookups search the whole document with //, so a gpx element at any
                    // depth is accepted, and a 1.0 match is taken first.
                    try
                    {
                        gpxNavigator = nav.SelectSingleNode("//gpxa:" + GPX_ELEMENT, xsNamespaceManager);
                        gpxNamespacePrefix = "gpxa:";
                    }
                    catch
                    {
                        gpxNavigator = null;
                    }

                    // The prefix was set to gpxa: even when that lookup found nothing, so this
                    // branch overwrites it.
                    if (gpxNavigator == null)
                    {
                        gpxNavigator = nav.SelectSingleNode("//gpxb:" + GPX_ELEMENT, xsNamespaceManager);
                        gpxNamespacePrefix = "gpxb:";
                    }

                    // Caught by the outer catch, which shows the message and returns null.
                    if (gpxNavigator == null)
                    {
                        throw new Exception("File does not appear to be a GPX file. ");
                    }

                    // Create these expressions now to save some cycles later.
                    string trkPath = gpxNamespacePrefix + TRK_ELEMENT;
                    // Each path is relative to the current node and finds direct children only,
                    // e.g. trkpt inside the current trkseg.
                    string trkSegPath = gpxNamespacePrefix + TRKSEG_ELEMENT;
                    string trkTrkPtPath = gpxNamespacePrefix + TRKPT_ELEMENT;
                    string ele = gpxNamespacePrefix + ELEVATION_ELEMENT;
                    string time = gpxNamespacePrefix + TIME_ELEMENT;
                    string extensions = gpxNamespacePrefix + EXTENSIONS_ELEMENT;
                    // Garmin paths keep their own prefix whatever GPX version was detected.
                    string garmin = GARMIN_PREFIX + ":" + GARMIN_ELEMENT;
                    string temp = GARMIN_PREFIX + ":" + GARMIN_TEMP_ELEMENT;
                    string hr = GARMIN_PREFIX + ":" + GARMIN_HR_ELEMENT;
                    string wpt = gpxNamespacePrefix + WPT_ELEMENT;
                    string speed = gpxNamespacePrefix + SPEED_ELEMENT;

                    // The rate dialog is shown at most once per file. Its interval is then used for
                    // every point without a time.
                    bool rateDialogShowed = false;
                    // start stays null until the first point with a time; accumulatedTime holds
                    // the last time written, in seconds.
                    DateTime? start = null;
                    // Seconds between untimed points, replaced by the dialog's interval when an
                    // untimed point first appears.
                    double rate = 1.0;
                    double accumulatedTime = 0;
                    string tp;


                    // Navi to trkpt
                    XPathNodeIterator status = gpxNavigator.Select(trkPath, xsNamespaceManager);
                    // Any trk element selects track mode, so a file with both tracks and waypoints
                    // exports only its track points.
                    if (status.Count > 0)
                    {
                        // This first line tells the reader of the CSV which column layout follows.
                        writer.WriteLine("trk");
                        // A little individualised CSV file. We don't know what
                        // is going to be in the point extensions, so we can't
                        // predict the format of a CSV file.
                        writer.WriteLine("#Latitude,Longitude,Elevation,Time,Temperature,Hr");

                        // Tracks, segments and points are read in document order into one flat
                        // list of rows, with no marker between segments.
                        while (status.MoveNext())
                        {
                            XPathNodeIterator segments = status.Current.Select(trkSegPath, xsNamespaceManager);

                            while (segments.MoveNext())
                            {
                                XPathNodeIterator trackPoints = segments.Current.Select(trkTrkPtPath, xsNamespaceManager);
                                while (trackPoints.MoveNext())
                                {
                                    // Latitude and longitude are copied as text and not parsed, so
                                    // the CSV keeps the file's own digits.
                                    string tpLat = XMLTools.GetRequiredStringAttribute(trackPoints.Current, LATITUDE_ATTRIBUTE);
                                    string tpLon = XMLTools.GetRequiredStringAttribute(trackPoints.Current, LONGITUDE_ATTRIBUTE);

                                    // Not necessarily present, atm.
                                    string tpElevation = "";
                                    string tpTemperature = "";
                                    string tpHr = "";

                                    // Any error while reading extensions is ignored and leaves
                                    // temperature and heart rate empty.
                                    try
                                    {
                                        // Only the first extensions element and the first
                                        // TrackPointExtension inside it are read.
                                        XPathNavigator extn = trackPoints.Current.SelectSingleNode(extensions, xsNamespaceManager);

                                        if (extn != null)
                                        {
                                            XPathNavigator garminNav = extn.SelectSingleNode(garmin, xsNamespaceManager);

                                            if (garminNav != null)
                                            {
                                                // Try temp element
                                                XPathNavigator trackPointNav = garminNav.SelectSingleNode(temp, xsNamespaceManager);
                                                if (trackPointNav != null)
                                                {
                                                    tpTemperature = trackPointNav.Value;
                                                }

                                                // Try heart rate element
                                                trackPointNav = garminNav.SelectSingleNode(hr, xsNamespaceManager);
                                                if (trackPointNav != null)
                                                {
                                                    tpHr = trackPointNav.Value;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        XPathNavigator elevationNavigator = trackPoints.Current.SelectSingleNode(ele, xsNamespaceManager);
                                        if (elevationNavigator != null)
                                        {
                                            tpElevation = elevationNavigator.Value;
                                        }
                                    }
                                    catch
                                    {
                                        tpElevation = "";
                                    }

                                    // A missing time element and an empty one both lead to the
                                    // untimed branch below.
                                    string tpTime = null;
                                    try
                                    {
                                        XPathNavigator trackPointNavigator = trackPoints.Current.SelectSingleNode(time, xsNamespaceManager);
                                        if (trackPointNavigator != null)
                                        {
                                            tpTime = trackPointNavigator.Value;
                                        }
                                    }
                                    catch
                                    {
                                        tpTime = null;
                                    }

                                    // A point without a time is placed one interval after the
                                    // previous row. For example, with an interval of 2 after a
                                    // row at 10, the following untimed rows read 12, 14.
                                    if (string.IsNullOrEmpty(tpTime))
                                    {
                                        // The dialog appears at the first untimed point only; the
                                        // wait cursor is cleared while it is open and set again
                                        // after it closes.
                                        if (rateDialogShowed == false)
                                        {
                                            LoggerRateDialog rateDialog = new LoggerRateDialog();
                                            Mouse.OverrideCursor = null;
                                            rateDialog.ShowDialog();
                                            // Returning here leaves through the using block and
                                            // finally, so the writer is closed, the cursor is
                                            // reset and the caller gets null.
                                            if (rateDialog.Cancelled)
                                                return null;
                                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                            rate = rateDialog.LogInterval;
                                            rateDialogShowed = true;
                                        }

                                        // No time attribute
                                        if (start != null)
                                            accumulatedTime += rate;
                                        // With no timed point seen yet, the value is written
                                        // before the step, so leading untimed rows start at 0;
                                        // e.g. an interval of 2 gives 0, 2, 4.
                                        tpTime = accumulatedTime.ToString(CultureInfo.InvariantCulture);
                                        if (start == null)
                                            accumulatedTime += rate;
                                    }
                                    else
                                    {
                                        // Parse time
                                        DateTime t = DateTime.Parse(tpTime);
                                        // The first timed point fixes start, so it reads 0; a
                                        // string that DateTime.Parse cannot read has already
                                        // thrown and ends the export in the outer catch.
                                        if (start == null)
                                        {
                                            // Init on the first one
                                            start = t;
                                        }

                                        // Times become seconds since start, e.g. 10:00:00 then
                                        // 10:00:05.5 gives 0 and 5.5; accumulatedTime follows, so
                                        // later untimed rows continue from here.
                                        double seconds = (t - start.Value).TotalSeconds;
                                        accumulatedTime = seconds;
                                        // The number is formatted with the invariant culture, so
                                        // it always uses a decimal point.
                                        tpTime = seconds.ToString(CultureInfo.InvariantCulture);
                                    }

                                    // Missing optional values stay empty, so every row keeps six
                                    // columns, e.g. 52.1,4.3,,0,, for a point with only a position
                                    // and a time.
                                    tp = tpLat + "," + tpLon + "," + tpElevation + "," + tpTime + "," + tpTemperature + "," + tpHr;

                                    writer.WriteLine(tp);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Waypoint mode adds Speed as a seventh column.
                        writer.WriteLine("wpt");
                        // A little individualised CSV file. We don't know what
                        // is going to be in the point extensions, so we can't
                        // predict the format of a CSV file.
                        writer.WriteLine("#Latitude,Longitude,Elevation,Time,Temperature,Hr,Speed");
                        // Only wpt children of the gpx element are read; if there are none, the
                        // file holds just its two header lines.
                        status = gpxNavigator.Select(wpt, xsNamespaceManager);
                        while (status.MoveNext())
                        {
                            string tpLat = XMLTools.GetRequiredStringAttribute(status.Current, LATITUDE_ATTRIBUTE);
                            string tpLon = XMLTools.GetRequiredStringAttribute(status.Current, LONGITUDE_ATTRIBUTE);

                            // Not necessarily present, atm.
                            string tpElevation = "";
                            string tpSpeed = "";

                            try
                            {
                                XPathNavigator trackPointNavigator = status.Current.SelectSingleNode(ele, xsNamespaceManager);
                                if (trackPointNavigator != null)
                                {
                                    tpElevation = trackPointNavigator.Value;
                                }
                            }
                            catch
                            {
                                tpElevation = "";
                            }

                            try
                            {
                                // Speed comes from a speed child in the GPX namespace; if it is
                                // absent or cannot be read, the field stays empty.
                                XPathNavigator trackPointNavigator = status.Current.SelectSingleNode(speed, xsNamespaceManager);
                                if (trackPointNavigator != null)
                                {
                                    tpSpeed = trackPointNavigator.Value;
                                }
                            }
                            catch
                            {
                               tpSpeed = "";
                            }

                            string tpTime = null;
                            try
                            {
                                XPathNavigator timeNavigator = status.Current.SelectSingleNode(time, xsNamespaceManager);
                                if (timeNavigator != null)
                                {
                                    tpTime = timeNavigator.Value;
                                }
                            }
                            catch
                            {
                                tpTime = null;
                            }

                            // Same timing rules as for track points; only one of the two branches
                            // runs per call.
                            if (string.IsNullOrEmpty(tpTime))
                            {
                                if (rateDialogShowed == false)
                                {
                                    LoggerRateDialog rateDialog = new LoggerRateDialog();
                                    Mouse.OverrideCursor = null;
                                    rateDialog.ShowDialog();
                                    if (rateDialog.Cancelled)
                                        return null;
                                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                                    rate = rateDialog.LogInterval;
                                    rateDialogShowed = true;
                                }

                                // No time attribute
                                if (start != null)
                                    accumulatedTime += rate;
                                tpTime = accumulatedTime.ToString(CultureInfo.InvariantCulture);
                                if (start == null)
                                    accumulatedTime += rate;
                            }
                            else
                            {
                                // Parse time
                                DateTime t = DateTime.Parse(tpTime);
                                if (start == null)
                                {
                                    // Init on the first one
                                    start = t;
                                }

                                double seconds = (t - start.Value).TotalSeconds;
                                accumulatedTime = seconds;
                                tpTime = seconds.ToString(CultureInfo.InvariantCulture);
                            }

                            // The two empty fields hold the Temperature and Hr places, so Speed
                            // lands in the seventh column as the header says.
                            tp = tpLat + "," + tpLon + "," + tpElevation + "," + tpTime + ",,," + tpSpeed;


                            writer.WriteLine(tp);
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                // Cleared here as well as in finally, because the message box is shown before
                // finally runs.
                Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show("While converting log file: " + ex.Message, "Error");
                return null;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            // Reached only when every row has been written and the writer closed.
            return resultFile;
        }
    }
}
