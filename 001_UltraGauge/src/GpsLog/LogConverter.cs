/*
 * Reads a text log of NMEA sentences and writes a colon-separated data file with one row for each
 * distinct fix time. RMC and GNGGA sentences both update shared local buffers for position and
 * speed through UpdateValue. UpdateValue also tracks the first and latest fix times and writes the
 * buffered row when the time changes. The final row is written after the loop. On any exception
 * the wait cursor is cleared, a message box is shown and null is returned instead of the output
 * path.
 */
using System;
using System.IO;
using UltraGauge;
using UltraGauge.Resources;

namespace GpsLog
{
    /// <summary>
    /// Converts a GPS log of NMEA sentences into a data file with elapsed time,
    /// position and speed values.
    /// </summary>
    class LogConverter
    {
        #region Public Methods

        public static string ConvertFile(FileInfo file, string folder, bool isImperial)
        {
            // The output goes into folder with "-converted.txt" in place of the extension, so
            // "log.nmea" becomes "log-converted.txt"; the writer below overwrites any existing
            // file of that name.
            string destPath = Path.Combine(folder,
                Path.GetFileNameWithoutExtension(file.Name) + "-converted.txt");
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                using (StreamWriter sw = new StreamWriter(destPath, false))
                {
                    // isImperial only chooses between these two first header lines; the data rows
                    // are written the same either way.
                    if (isImperial)
                        sw.WriteLine("Time:");
                    else
                        sw.WriteLine("Time:Time:");
                    sw.WriteLine("NumberSat:CurLatitude:CurLongitude:Altitude:Longitude:Latitude:" +
                        "DOP:Used:Speed:G-LateralG:G-VerticalG:Gauge1:Gauge2:DiffValue-2minus1:CadenceAverage:" +
                        "CadenceRear:CadenceFront:CadenceRight:CadenceLeft:HeartRate:Temperature:Sensor:DashBeat:" +
                        "TotalTimeSec:TimestampOrig:Two-second:TL Pressure:TR Pressure:BL Pressure:BR Pressure:NS");

                    using (StreamReader sr = new StreamReader(file.FullName))
                    {
                        // These buffers hold the values for the current fix time and are passed by
                        // ref to UpdateValue, which writes and clears them when a new time
                        // arrives.
                        string gpsTime = "", latitude = "", longitude = "", speed = "", speedKmh = "";
                        DateTime? time = null, timeend = null;
                        string lineItem;
                        char[] delimiter = {','};
                        while ((lineItem = sr.ReadLine()) != null)
                        {
                            string[] items = lineItem.Split(delimiter);

                            // EndsWith("RMC") accepts any talker prefix such as GPRMC or GNRMC,
                            // while only the GN prefix is accepted for GGA; the length check keeps
                            // the fixed field indices below in range.
                            string lineId = items[0].ToUpper().Trim();
                            if (lineId.EndsWith("RMC") && items.Length >= 10)
                            {
                                gpsTime = items[1].Trim();
                                // A sentence whose time field fails to parse is skipped entirely,
                                // so its position and speed never reach the buffers.
                                if (!UpdateValue(ref gpsTime, ref speedKmh, ref latitude, ref longitude, ref speed, ref time, ref timeend, sw))
                                    continue;

                                // A failed parse leaves the previous latitude in place, because
                                // the false result is ignored.
                                ConvertLatitude(items[3].Trim(), items[4].Trim().ToUpper(), ref latitude);
                                ConvertLongitude(items[5].Trim(), items[6].Trim().ToUpper(), ref longitude);

                                string spd = items[7].Trim();
                                double dspd = double.NaN;
                                if (double.TryParse(spd, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dspd))
                                {
                                    // The field is multiplied by 1.852, so 10 becomes 18.52; the
                                    // result is kept in speedKmh and written as the last column of the
                                    // row.
                                    dspd *= 1.852;
                                    speedKmh = dspd.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                            if (lineId.EndsWith("GNGGA") && items.Length >= 10)
                            {
                                gpsTime = items[1].Trim();
                                // GGA carries no speed, and its position overwrites any position
                                // an RMC sentence already stored for the same time.
                                if (UpdateValue(ref gpsTime, ref speedKmh, ref latitude, ref longitude, ref speed, ref time, ref timeend, sw))
                                {
                                    ConvertLatitude(items[2].Trim(), items[3].Trim().ToUpper(), ref latitude);
                                    ConvertLongitude(items[4].Trim(), items[5].Trim().ToUpper(), ref longitude);
                                }
                            }
                        }
                        // timeend is only set together with time inside UpdateValue, so time also
                        // has a value here; this writes the row still buffered for the last fix.
                        if (timeend.HasValue)
                        {
                            // Elapsed seconds are measured from the first parsed fix, so a first
                            // time of 120000.0 and a last time of 120005.5 give 5.5.
                            var total = timeend.Value - time.Value;
                            var total1 = total.TotalSeconds;
                            gpsTime = total1.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            // Same row layout as in UpdateValue: elapsed seconds, a constant 16,
                            // latitude, longitude, fixed filler values including 255, and km/h
                            // speed last.
                            sw.WriteLine(gpsTime + ":16:" + latitude + ":" + longitude + ":0:" + speed +
                                ":0:0:0:0:0:0:0:0:255:0:0:0:0:0:0:0:0:0:" + speedKmh);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                LanvaVanMessageBox.Show("Error parsing GPS csv file: " + e.Message, ResourceTranslator.Translate(StringResources.STR_LANVAVAN_NAME));
                return null;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            return destPath;
        }

        /// <summary>
        /// Returns false only when the time cannot be parsed. An RMC and a GGA sentence with the
        /// same time add to one row, and the next new time flushes that row.
        /// </summary>
        private static bool UpdateValue(ref string gpsTime, ref string speedKmh, ref string latitude, ref string longitude, ref string speed, ref DateTime? time, ref DateTime? timeend, StreamWriter sw)
        {
            // "fff" and "f" need exactly three and one fraction digits, so a time with two or no
            // fraction digits fails both formats.
            DateTime dt;
            // Tries milliseconds first, then tenths.
            if (!DateTime.TryParseExact(gpsTime, "HHmmss.fff", System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out dt))
                if (!DateTime.TryParseExact(gpsTime, "HHmmss.f", System.Threading.Thread.CurrentThread.CurrentCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out dt))
                    return false;

            if (!time.HasValue)
                time = dt;

            if (timeend.HasValue)
            {
                if (!timeend.Value.Equals(dt))
                {
                    // The row is stamped with the previous time (timeend), not the new time dt,
                    // because the buffers still belong to that earlier fix.
                    gpsTime = (timeend.Value - time.Value).TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    sw.WriteLine(gpsTime + ":16:" + latitude + ":" + longitude + ":0:" + speed +
                        ":0:0:0:0:0:0:0:0:255:0:0:0:0:0:0:0:0:0:" + speedKmh);
                    // Clearing the buffers means any field not reported at the new time is written
                    // empty, not carried over.
                    gpsTime = latitude = longitude = speed = speedKmh = "";
                }
            }

            // Updated on every successful parse so the next call compares against this fix time.
            timeend = dt;
            return true;
        }

        /// <summary>
        /// Convert a gps latitude (ddmm.mmm) to decimal degrees. Southern values are negative.
        /// </summary>
        /// <param name="value">latitude to convert</param>
        /// <param name="hemisphere">hemisphere indicator</param>
        /// <param name="result">converted value</param>
        /// <returns>true if no parsing issue</returns>
        private static bool ConvertLatitude(string value, string hemisphere, ref string result)
        {
            double degreesMinutes = 0;
            if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out degreesMinutes))
                return false;

            // For 4807.038 the floor of 48.07038 is 48 degrees, and the remaining 7.038 minutes /
            // 60 adds 0.1173, giving 48.1173; an "S" hemisphere makes it negative.
            double ret = Math.Floor(degreesMinutes / 100);
            ret += (degreesMinutes - ret * 100) / 60;

            if (hemisphere.StartsWith("S"))
                ret = -ret;
            // Invariant culture keeps the decimal point as '.' whatever the user's locale.
            result = ret.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Convert a gps longitude (dddmm.mmm) to decimal degrees. Western values are negative.
        /// </summary>
        /// <param name="value">longitude to convert</param>
        /// <param name="hemisphere">hemisphere indicator</param>
        /// <param name="result">converted value</param>
        /// <returns>true if no parsing issue</returns>
        private static bool ConvertLongitude(string value, string hemisphere, ref string result)
        {
            double degreesMinutes = 0;
            if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out degreesMinutes))
                return false;

            // For 01131.000 this gives 11 degrees plus 31 / 60, about 11.5167; the caller
            // upper-cases the hemisphere, so "w" also counts as west.
            double ret = Math.Floor(degreesMinutes / 100);
            ret += (degreesMinutes - ret * 100) / 60;

            if (hemisphere.StartsWith("W"))
                ret = -ret;
            result = ret.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }
        #endregion
    }
}
