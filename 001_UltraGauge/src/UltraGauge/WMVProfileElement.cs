namespace UltraGauge
{
    /// <summary>
    /// Wrapper class for items in the combo box.  
    /// Lets us retain CodecName until user selects an item in the combo box
    /// </summary>
    public class WMVProfileElement : System.IComparable
    {
        /// <summary>
        /// Sorting compares by codec name using the current culture; a null name throws.
        /// </summary>
        public string codecName;

        /// <value>Property codecName</value>
        public string CodecName
        {
            get { return codecName; }
            set { codecName = value; }
        }
        public WindowsMediaLib.IWMProfile profile;

        public WMVProfileElement(string name, WindowsMediaLib.IWMProfile profile)
        {
            codecName = name;
            this.profile = profile;
        }

        /// <summary>
        /// Throws if obj is not a WMVProfileElement.
        /// </summary>
        public int CompareTo(object obj)
        {
            WMVProfileElement e = (WMVProfileElement)obj;
            return codecName.CompareTo(e.codecName);
        }
    }
}
