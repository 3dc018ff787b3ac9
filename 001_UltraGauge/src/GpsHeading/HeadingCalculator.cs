/*
 * Computes a compass-style heading in degrees for every row of a data profile from the profile's
 * GPS X and Y columns. Initialize uses GetHeading to find the direction of travel from the
 * previous row to the current one and from the current row to the next. It averages the two in a
 * way that handles the 0/360 wrap, then gives any row still lacking a heading the nearest usable
 * one. Results are cached in one array that both getters index by row, ignoring the channel. Apart
 * from that array the class keeps no state, so cloning and serialization only defer to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using UltraGauge;
using UltraGauge.Property;
using UltraGauge.Properties;

namespace GpsHeading
{
    class HeadingCalculator:Calculator
    {
        /// <summary>
        /// Per-row heading in degrees; null before Initialize or when the profile is empty or has
        /// no GPS X/Y data, in which case the getters return 0.
        /// </summary>
        private double[] headings = null;
        
        public HeadingCalculator()
        {
            // Longitude and latitude inputs are declared here, while Initialize reads the
            // profile's GpsXColumnIndex and GpsYColumnIndex rather than inputColumnIndices.
            inputColumnDescriptions = new String[] { "GPS Longitude", "GPS Latitude" }; 
            inputColumnNameProperties = new String[] { "InputGPSLongitudeColumnName", "InputGPSLatitudeColumnName" };
            outputColumnDescriptions = new String[] { "GPS Heading" };
            outputColumnNameProperties = new String[] { "OutputHeadingColumnName" };
            InitializeColumnArrays();
        }

       
        public override string PropertiesHelpTopic
        {
            get { return Resources.HeadingCalculator_PropertiesHelpTopic; }
        }

        public override string FriendlyName
        {
            get { return Resources.HeadingCalculator_FriendlyName; }
        }

        /// <summary>
        /// There are no settings of its own, so cloning, deserializing and serializing only
        /// delegate to the base class.
        /// </summary>
        public override void CloneFrom(Calculator source)
        {
            base.CloneFrom(source);
        }

        public override void DeSerialize(System.Xml.XPath.XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);
        }

        public override void Initialize(DataProfile dataProfile)
        {
            base.Initialize(dataProfile);
            this.headings = null;
            // is not initialized or unavailable data, just quit
            if (dataProfile.RowCount == 0 || dataProfile.HasGpsXYData == false)
            {
                return;
            }

            headings = new double[dataProfile.RowCount];
            
            // the first and last records' headings are invalid
            headings[0] = Double.NaN;
            headings[dataProfile.RowCount - 1] = Double.NaN;

            // Interior rows only, since each needs a neighbour on both sides.
            for (int i = 1; i < dataProfile.RowCount - 1; i++)
            {
                double x1 = dataProfile.GetDataValueAtRowIndex(i - 1, dataProfile.GpsXColumnIndex);
                double y1 = dataProfile.GetDataValueAtRowIndex(i - 1, dataProfile.GpsYColumnIndex);
                double x2 = dataProfile.GetDataValueAtRowIndex(i, dataProfile.GpsXColumnIndex);
                double y2 = dataProfile.GetDataValueAtRowIndex(i, dataProfile.GpsYColumnIndex);
                double x3 = dataProfile.GetDataValueAtRowIndex(i + 1, dataProfile.GpsXColumnIndex);
                double y3 = dataProfile.GetDataValueAtRowIndex(i + 1, dataProfile.GpsYColumnIndex);

                double heading1 = GetHeading(x1, y1, x2, y2);
                double heading2 = GetHeading(x2, y2, x3, y3);

                // If only one of the two segment headings exists it is used as is; if neither
                // exists the row stays NaN for the fill passes below.
                if (Double.IsNaN(heading1) & Double.IsNaN(heading2))
                {
                    headings[i] = Double.NaN;
                }
                else if (Double.IsNaN(heading1))
                {
                    headings[i] = heading2;
                }
                else if (Double.IsNaN(heading2))
                {
                    headings[i] = heading1;
                }
                else
                {
                    double angle = 0;
                    // Absolute difference of the two headings, used to detect the wrap at 0/360.
                    if (heading2 >= heading1)
                    {
                        angle = heading2 - heading1;
                    }
                    else
                    {
                        angle = heading1 - heading2;
                    }

                    // Within 180 degrees a plain average works: 10 and 30 give 20. Beyond it the
                    // plain average points the opposite way, so 180 is added and wrapped: 350 and
                    // 10 average to 180, then (180 + 180) % 360 = 0.
                    if (angle <= 180.0)
                    {
                        headings[i] = (heading1 + heading2) / 2;
                        
                    }
                    else
                    {
                        headings[i] = ((heading1 + heading2) / 2 + 180.0) % 360.0;
                        
                    }
                }
            }

            // fill first record
            int lastInvalidIndex = -1;
            // Finds the first usable heading, with lastInvalidIndex marking the last unusable row
            // before it; if no row is usable, lastValidHeading stays 0 and the next loop sets
            // every row to 0.
            double lastValidHeading = 0.0;
            for (int i = 0; i < dataProfile.RowCount; i++)
            {
                if (Double.IsNaN(headings[i]) || Double.IsInfinity(headings[i]))
                {
                    lastInvalidIndex = i;
                }
                else
                {
                    lastValidHeading = headings[i];
                    break;
                }
            }

            // Leading gaps are back-filled with the first usable heading, since there is no
            // earlier value to carry forward.
            for (int i = 0; i <= lastInvalidIndex; i++)
            {
                headings[i] = lastValidHeading;
            }

            // fill invalid records
            double lastHeading = 0;
            // Remaining gaps are filled forward with the most recent usable heading; after the
            // back-fill row 0 is always usable, so the initial 0 is never copied.
            for (int i = 0; i < dataProfile.RowCount; i++)
            {
                if (Double.IsNaN(headings[i]) || Double.IsInfinity(headings[i]))
                {
                    headings[i] = lastHeading;
                }
                else
                {
                    lastHeading = headings[i];
                }
            }
        }

        public override Calculator CreateInstance()
        {
            return new HeadingCalculator();
        }
        
        /// <summary>
        /// The channel is ignored because there is a single output; the current row indexes the
        /// cached array directly.
        /// </summary>
        public override double GetCurrentValue(DataProfile dataProfile, int channel)
        {
            if (this.headings == null)
            {
                return 0;
            }
            else
            {
                return this.headings[dataProfile.CurrentRow];
            }
        }

        /// <summary>
        /// The row must lie within the profile given to the last Initialize.
        /// </summary>
        public override double GetValueAtRowIndex(DataProfile dataProfile, int row, int channel)
        {
            if (this.headings == null)
            {
                return 0;
            }
            else
            {
                return this.headings[row];
            }
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
        }

        /// <summary>
        /// Returns the direction from the first point to the second in degrees, clockwise from +Y:
        /// dx = 1, dy = 1 gives atan 45 and 90 - 45 = 45, while dx = -1, dy = 1 gives atan -45 and
        /// 270 + 45 = 315. Any zero component yields NaN, so movement along a single axis, or no
        /// movement, counts as no heading.
        /// </summary>
        private double GetHeading(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;

            double heading = 0.0;
            if (dx == 0 || dy == 0)
            {
                heading = Double.NaN;
            }
            else
            {
                heading = (Math.Atan(dy / dx)) * 180 / Math.PI;
                // Atan only spans -90 to 90, so the sign of dx picks the half-plane: dx > 0 maps
                // into (0, 180) and dx < 0 into (180, 360).
                if (dx > 0)
                {
                    heading = 90 - heading;
                }
                else
                {
                    heading = 270 - heading;
                }
            }
            return heading;
        }

        public override String XmlNodeName
        {
            get { return Resources.HeadingCalculator_XmlNodeName; }
        }

        public override String Description
        {
            get { return Resources.HeadingCalculator_Description; }
        }
        
        /// <summary>
        /// The three name properties map onto the column-name arrays by the indices set in the
        /// constructor.
        /// </summary>
        public String InputGPSLongitudeColumnName
        {
            get { return this.inputColumnNames[0]; }
            set { this.inputColumnNames[0] = value; }
        }
        
        public String InputGPSLatitudeColumnName
        {
            get { return this.inputColumnNames[1]; }
            set { this.inputColumnNames[1] = value; }
        }
                 
        public String OutputHeadingColumnName
        {
            get { return this.outputColumnNames[0]; }
            set { this.outputColumnNames[0] = value; }
        }

    }
}
