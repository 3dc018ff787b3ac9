/*
 * Converts a TCX activity file into a CSV file of per-point cycling data, saved under the given
 * folder. ExportActivityToCsv loads the XML into an XPathDocument and checks that the first
 * Activity has a Lap with a Track. It then walks every Lap, Track and Trackpoint of that Activity
 * and writes one row per point: time, lap number, position, altitude, distance, heart rate,
 * cadence and power. Times become seconds since the first timestamped point; if a point has no
 * time, the user is asked once for a logging interval and times are generated from it. It returns
 * null on cancel or on any caught failure, and the CSV path otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using UltraGauge;
using UltraGauge.DataLoggers;

namespace TcxExport
{
    /// <summary>
    /// Holds only static export logic plus an empty constructor, so callers use the class name and
    /// need no instance.
    /// </summary>
    class TcxToCsvExporter
    {
        # region TCX

        /// <summary>
        /// Local names of TCX elements; the XPath strings below join them with a namespace prefix.
        /// </summary>
        const string TrainingCenterDatabaseElementStr = "TrainingCenterDatabase";
        const string ActivitiesElementStr = "Activities";
        const string ActivityElementStr = "Activity";
        const string LapElementStr = "Lap";
        const string TrackElementStr = "Track";
        const string TrackpointElementStr = "Trackpoint";
        const string TimeElementStr = "Time";
        const string PositionElementStr = "Position";
        const string LatitudeElementStr = "LatitudeDegrees";
        const string LongitudeElementStr = "LongitudeDegrees";
        const string AltitudeElementStr = "AltitudeMeters";
        const string DistanceElementStr = "DistanceMeters";
        const string HeartRateElementStr = "HeartRateBpm";
        const string ValueElementStr = "Value";
        const string CandenceElementStr = "Cadence";
        const string ExtensionsElementStr = "Extensions";
        const string TPXElementStr = "TPX";
        const string WATTSElementStr = "Watts";
        /// <summary>
        /// Prefix and namespace pairs for the main TCX schema and the activity extension that
        /// carries the power values.
        /// </summary>
        const string TcxNamespacePrefixStr = "tcxb";
        const string TcxNamespaceStr = "http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2";
        const string ActivityExtensionPrefixStr = "actb";
        const string ActivityExtensionNamespaceStr = "http://www.garmin.com/xmlschemas/ActivityExtension/v2";

        /// <summary>
        /// Returns the full path of the written CSV, or null if the user cancels the interval
        /// dialog or if an exception is caught and shown in a message box.
        /// </summary>
        public static string ExportActivityToCsv(FileInfo file, string path)
        {
            // The output keeps the input's name with its last extension swapped for .csv:
            // "ride.tcx" becomes "ride.csv", and "a.b.tcx" becomes "a.b.csv".
            string outputFileName = Path.Combine(path, file.Name.Remove(file.Name.LastIndexOf('.')) + ".csv");

            try
            {
                // The wait cursor is set here and cleared in the finally block. The interval
                // dialog clears it while open and sets it again afterwards.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Passing false overwrites any existing file of that name rather than appending to
                // it.
                using (StreamWriter output = new StreamWriter(outputFileName, false))
                {
                    // Both header lines are written before the TCX file is read. The column order
                    // on the second line must match the row built at the end of the trackpoint
                    // loop.
                    output.WriteLine("TCX Cycle Data");
                    output.WriteLine("Time,Lap,Latitude,Longitude,GPS Alt,Distance,Heart Rate (BPM),Candence (RPM),Power (W)");

                    // DTDs are skipped and no external resources are resolved while the TCX file
                    // is read.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    XPathDocument document;
                    // XPathDocument reads the whole file into memory, so the reader can be
                    // disposed right after.
                    using (XmlReader reader = XmlReader.Create(file.FullName, readerSettings))
                        document = new XPathDocument(reader);
                    XPathNavigator nav = document.CreateNavigator();
                    // XPath matches by namespace URI, not by the prefix in the file. The prefixes
                    // registered here only need to match the ones written into the query strings
                    // ("tcxb:" and ActivityExtensionPrefixStr).
                    XmlNamespaceManager nsManager = new XmlNamespaceManager(nav.NameTable);
                    nsManager.AddNamespace("tcxb", "http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2");
                    nsManager.AddNamespace("actb", "http://www.garmin.com/xmlschemas/ActivityExtension/v2");

                    string prefix = "tcxb:";
                    // One-based number of the current Lap element. It counts across all tracks of
                    // that lap and is written to every row.
                    int lap = 0;
                    // Becomes true once the interval dialog has been shown, so the user is asked
                    // at most once per export.
                    bool promptForRate = false;
                    // Time of the first point that has a timestamp. All later timestamps are
                    // measured from it.
                    DateTime? startTime = null;
                    // Interval entered in the dialog. It is used only to generate times for points
                    // without a timestamp.
                    double rate = 1;
                    // Time value of the most recent row, in seconds. Generated times continue from
                    // here.
                    double currentTime = 0;

                    XPathNavigator activityNode = null;
                    XPathNavigator trackNode = null;
                    XPathNavigator trackpointNode = null;
                    string errorStr;
                    try
                    {
                        // Only the first Activity is selected, so any later activities in the file
                        // are not exported.
                        activityNode = nav.SelectSingleNode(prefix + TrainingCenterDatabaseElementStr + "/" + prefix + ActivitiesElementStr + "/" + prefix + ActivityElementStr, nsManager);
                        // If an earlier SelectSingleNode returns null, the next chained call
                        // throws. The catch then reports a missing node, chosen by the first
                        // navigator that is still null.
                        trackNode = activityNode.SelectSingleNode(prefix + LapElementStr + "/" + prefix + TrackElementStr, nsManager);
                        trackpointNode = trackNode.SelectSingleNode(prefix + TrackpointElementStr, nsManager);
                    }
                    catch (Exception)
                    {
                        errorStr = "File had invalid format ";
                        if (activityNode == null)
                            errorStr += "Could not find node -"+ActivitiesElementStr;
                        else if (trackNode == null)
                            errorStr += "Could not find node -" + LapElementStr;
                        else
                            errorStr += "Could not find node -" + TrackElementStr;

                        errorStr += "\nPlease report this error message and send file to support@vendor.example";

                        // This exception reaches the outer catch, which shows its message and
                        // returns null.
                        throw new Exception(errorStr);
                    }

                    // The relative paths are built once here, not once per trackpoint.
                    string trackPath = prefix + TrackElementStr;
                    string trackpointPath = prefix + TrackpointElementStr;
                    string timeStr = prefix + TimeElementStr;
                    string positionePath = prefix + PositionElementStr;
                    string latitudePath = prefix + LatitudeElementStr;
                    string longitudePath = prefix + LongitudeElementStr;
                    string altitudePath = prefix + AltitudeElementStr;
                    string distancePath = prefix + DistanceElementStr;
                    string heartRatePath = prefix + HeartRateElementStr;
                    string heartRateValuePath = prefix + ValueElementStr;
                    string candencePath = prefix + CandenceElementStr;
                    string extensionsPath = prefix + ExtensionsElementStr;
                    // TPX and Watts live in the extension namespace, so these paths use the "actb"
                    // prefix instead of "tcxb:".
                    string tpxPath = ActivityExtensionPrefixStr + ":" + TPXElementStr;
                    string tpxWattsPath = ActivityExtensionPrefixStr + ":" + WATTSElementStr;

                    // Selects every Lap child of the chosen Activity; each Track and Trackpoint
                    // below is handled in document order.
                    XPathNodeIterator laps = activityNode.Select(prefix+LapElementStr, nsManager);
                    while (laps.MoveNext())
                    {
                        lap++;

                        XPathNodeIterator tracks = laps.Current.Select(trackPath, nsManager);
                        while (tracks.MoveNext())
                        {
                            XPathNodeIterator trackPoints = tracks.Current.Select(trackpointPath, nsManager);
                            while (trackPoints.MoveNext())
                            {
                                // A field that is missing or fails to read stays "", which leaves
                                // an empty CSV cell. A null time marks a point that needs a
                                // generated time.
                                string timeStTime = null;
                                string latitude = "";
                                string longitude = "";
                                string altitude = "";
                                string distance = "";
                                string heartRate = "";
                                string cadence = "";
                                string watts = "";

                                XPathNavigator timeSt;
                                // Each field is read in its own try block, so one failed lookup
                                // blanks only that field and the row is still written.
                                try
                                {
                                    timeSt = trackPoints.Current.SelectSingleNode(timeStr, nsManager);
                                    if (timeSt != null)
                                        timeStTime = timeSt.Value;
                                }
                                catch
                                {
                                    timeStTime = null;
                                }

                                XPathNavigator positione;
                                XPathNavigator coordinateNode;
                                try
                                {
                                    // Latitude and longitude are children of Position. A point
                                    // without Position gets empty values for both.
                                    positione = trackPoints.Current.SelectSingleNode(positionePath, nsManager);
                                    if (positione != null)
                                    {
                                        coordinateNode = positione.SelectSingleNode(latitudePath, nsManager);
                                        if (coordinateNode != null)
                                            latitude = coordinateNode.Value;
                                        coordinateNode = positione.SelectSingleNode(longitudePath, nsManager);
                                        if (coordinateNode != null)
                                            longitude = coordinateNode.Value;
                                    }
                                }
                                catch
                                {
                                    latitude = "";
                                    longitude = "";
                                }

                                XPathNavigator altitudeOptional;
                                try
                                {
                                    altitudeOptional = trackPoints.Current.SelectSingleNode(altitudePath, nsManager);
                                    if (altitudeOptional != null)
                                        altitude = altitudeOptional.Value;
                                }
                                catch
                                {
                                    altitude = "";
                                }

                                XPathNavigator distanceOptional;
                                try
                                {
                                    distanceOptional = trackPoints.Current.SelectSingleNode(distancePath, nsManager);
                                    if (distanceOptional != null)
                                        distance = distanceOptional.Value;
                                }
                                catch
                                {
                                    distance = "";
                                }

                                XPathNavigator heartRateOptional;
                                XPathNavigator heartRateValueOptional;
                                try
                                {
                                    // Heart rate is wrapped in a Value child of HeartRateBpm, so
                                    // it takes two lookups.
                                    heartRateOptional = trackPoints.Current.SelectSingleNode(heartRatePath, nsManager);
                                    if (heartRateOptional != null)
                                    {
                                        heartRateValueOptional = heartRateOptional.SelectSingleNode(heartRateValuePath, nsManager);
                                        if (heartRateValueOptional != null)
                                            heartRate = heartRateValueOptional.Value;
                                    }
                                }
                                catch
                                {
                                    heartRate = "";
                                }

                                XPathNavigator candenceOptional;
                                try
                                {
                                    candenceOptional = trackPoints.Current.SelectSingleNode(candencePath, nsManager);
                                    if (candenceOptional != null)
                                        cadence = candenceOptional.Value;
                                }
                                catch
                                {
                                    cadence = "";
                                }

                                XPathNavigator extensionsNodeOptional;
                                XPathNavigator tpxNoldeOptional;
                                XPathNavigator tpxWattsNodeOptional;
                                try
                                {
                                    // Power sits three levels down: Extensions, then TPX, then
                                    // Watts. It stays empty if any level is missing.
                                    extensionsNodeOptional = trackPoints.Current.SelectSingleNode(extensionsPath, nsManager);
                                    if (extensionsNodeOptional != null)
                                    {
                                        tpxNoldeOptional = extensionsNodeOptional.SelectSingleNode(tpxPath, nsManager);
                                        if (tpxNoldeOptional != null)
                                        {
                                            tpxWattsNodeOptional = tpxNoldeOptional.SelectSingleNode(tpxWattsPath, nsManager);
                                            if (tpxWattsNodeOptional != null)
                                                watts = tpxWattsNodeOptional.Value;
                                        }
                                    }
                                }
                                catch
                                {
                                    watts = "";
                                }

                                // A point without a timestamp gets a generated time, one interval
                                // after the previous row; promptForRate keeps the dialog to once.
                                if (string.IsNullOrEmpty(timeStTime))
                                { 
                                    if (!promptForRate)
                                    {
                                        // The dialog is modal, so the export pauses until the user
                                        // answers.
                                        LoggerRateDialog logRateDialog = new LoggerRateDialog();
                                        System.Windows.Input.Mouse.OverrideCursor = null;
                                        logRateDialog.ShowDialog();
                                        // Returning from inside the using closes the writer, and
                                        // the finally block still clears the cursor. The caller
                                        // gets null, just as on an error.
                                        if (logRateDialog.Cancelled)
                                            return null;
 
                                        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                                        rate = logRateDialog.LogInterval;
                                        promptForRate = true;
                                    }
                                    // Generated times count up in steps of the entered interval,
                                    // from 0 or from the last timestamped point. With a 0.5 s
                                    // interval from the start, the values are 0, 0.5, 1, 1.5 and so on.
                                    if (startTime != null)
                                        currentTime += rate;
                                    // After timestamped points, the first increment above
                                    // continues from the last real time. With a last time of 10
                                    // and an interval of 2, the next untimed rows get 12 and 14.
                                    timeStTime = currentTime.ToString(CultureInfo.InvariantCulture);
                                    if (startTime == null)
                                        currentTime += rate;
                                }
                                else
                                {
                                    // A timestamp that cannot be parsed throws a FormatException.
                                    // The outer catch handles it, so the export stops and returns
                                    // null.
                                    DateTime tempTime = DateTime.Parse(timeStTime);
                                    if (startTime == null)
                                        startTime = tempTime;

                                    // Seconds since the first timestamp: points at 10:00:00 and
                                    // 10:00:05.5 give 5.5. Storing the value in currentTime lets
                                    // any later untimed point continue from it.
                                    TimeSpan ts = tempTime - (DateTime)startTime;
                                    double d = ts.TotalSeconds;
                                    currentTime = d;
                                    timeStTime = d.ToString(CultureInfo.InvariantCulture);
                                }
                                // Values go out as the raw XML text, without quoting. The column
                                // order matches the header written above.
                                output.WriteLine(timeStTime + "," + lap + "," + latitude + "," +
                                                    longitude + "," + altitude + "," + distance
                                                    + "," + heartRate + "," + cadence + "," + watts);
                            }
                        }
                    }
                }
            }
            catch (Exception msg)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show("Exception encountered while converting activity file. \n\nCheck activity file for errors and try importing again.\n" + msg.Message, "Error");
                return null;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            // Reached only when all trackpoints were written without an exception.
            return outputFileName;
        }

        public TcxToCsvExporter()
        {
        }

        # endregion
    }
}
