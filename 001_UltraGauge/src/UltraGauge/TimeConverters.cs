namespace UltraGauge
{
    /// <summary>
    /// Converts time in milliseconds to a string representation such as  minutes seconds
    /// </summary>
    public class MillisecondsToStringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects a boxed double; any other boxed type throws on the cast. Example: 83500 ms
            // gives "1:23.500".
            double seconds = ((double)value) / 1000.0;

            // If negative, represent string as positive
            string retVal = "";
            if (seconds < 0)
            {
                retVal = "-";
                seconds = -seconds;
            }

            // Seperate integer (whole) number of minutes from fractional seconds 
            retVal += System.Math.Truncate(seconds / 60) + ":";

            // Display seconds with three decimal places
            retVal += string.Format("{0:00.000}", seconds % 60);

            return retVal;
        }

        /// <summary>
        /// Multiplies by 1000 rather than parsing the display string.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new System.InvalidOperationException("Unsupported");
            }

            double seconds = ((double)value);
            return seconds * 1000.0;
        }
    }

    /// <summary>
    /// Converts time in seconds to a string representation such as  minutes seconds
    /// </summary>
    public class SecondsToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts seconds to M:SS.fff
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is already in seconds, so 61.5 gives "1:01.500".
            double seconds = ((double)value);

            // If negative, represent string as positive
            string retVal = "";
            if (seconds < 0)
            {
                retVal = "-";
                seconds = -seconds;
            }

            // Seperate integer (whole) number of minutes from fractional seconds 
            retVal += System.Math.Truncate(seconds / 60) + ":";

            // Display seconds with three decimal places
            retVal += string.Format("{0:00.000}", seconds % 60);

            return retVal;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(string))
            {
                throw new System.InvalidOperationException("Unsupported");
            }

            double seconds = ((double)value);
            return seconds * 1000.0;
        }

    }

    /// <summary>
    /// Allows bindings which require converting System.TimeSpan to double
    /// </summary>
    public class TimeSpanToDoubleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(double))
            {
                throw new System.InvalidOperationException("Unsupported");
            }

            return ((System.TimeSpan)value).TotalSeconds;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Truncates to whole ticks; 1.5 seconds gives 15,000,000 ticks.
            long ticks = (long)((double)value * System.TimeSpan.TicksPerSecond);
            return new System.TimeSpan(ticks);
        }
    }
}
