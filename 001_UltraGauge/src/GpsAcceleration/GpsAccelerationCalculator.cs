/*
 * Derives longitudinal and lateral acceleration, in g, for every row of a data profile from a GPS
 * speed column and a heading column. Initialize converts each speed to metres per second using the
 * configured unit and splits it into velocity components along the heading. It then takes a
 * central difference of those components between the nearest earlier and later samples more than
 * 0.15 apart in the time column, and rotates the result into the heading frame. Both results are
 * cached in parallel arrays that GetCurrentValue and GetValueAtRowIndex read by row, so they
 * return real values only after Initialize. The speed unit is the only setting beyond the base
 * class, and Serialize, DeSerialize and CloneFrom carry it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using UltraGauge;
using UltraGauge.Property;
using UltraGauge.Properties;

namespace GpsAcceleration
{
    class GpsAccelerationCalculator : Calculator
    {
        public enum SpeedUnit { MPH, KPH } 
        /// <summary>
        /// Attribute name under which Serialize writes and DeSerialize reads the speed unit;
        /// DeSerialize requires it, so saved settings that use a different name fail to load.
        /// </summary>
        private const String SpeedUnitTagName = "inputUnit";
        /// <summary>
        /// Metres per second squared per g; dividing the finite-difference results by it turns them
        /// into g.
        /// </summary>
        private const double StandardGravity = 9.80665;
        /// <summary>
        /// Unit of the incoming speed column; ConvertSpeed reads it only during Initialize, so a
        /// change takes effect on the next Initialize.
        /// </summary>
        private SpeedUnit inputUnit;
        
        /// <summary>
        /// Per-row longitudinal acceleration in g, null until Initialize runs on a non-empty
        /// profile; row 0 is never written and stays 0, and rows without usable neighbours hold
        /// NaN.
        /// </summary>
        private double[] accelerations;
        /// <summary>
        /// Per-row lateral acceleration in g, sized and filled alongside accelerations.
        /// </summary>
        private double[] lateralAccelerations;

        public GpsAccelerationCalculator()
        {
            // Position in each array fixes the channel: index 0 is speed in and longitudinal out,
            // index 1 is heading in and lateral out, matching inputColumnIndices in Initialize and
            // the channel numbers in the getters.
            inputColumnDescriptions = new String[] { "GPS Speed", "Heading" };
            inputColumnNameProperties = new String[] { "InputSpeedColumnName", "InputHeadingColumnName" };
            outputColumnDescriptions = new String[] { "Longitudinal Acceleration", "Lateral Acceleration"};
            outputColumnNameProperties = new String[] { "OutputAccelerationGsColumnName", "OutputLateralGsColumnName" };
            InitializeColumnArrays();
        }

        public override string PropertiesHelpTopic
        {
            get { return Resources.GPSAccelerationCalculator_PropertiesHelpTopic; }
        }

        public override string FriendlyName
        {
            get { return Resources.GPSAccelerationCalculator_FriendlyName; }
        }

        public override void CloneFrom(Calculator source)
        {
            base.CloneFrom(source);
            // The cast throws if source is a different Calculator type; the cached arrays are not
            // copied here.
            GpsAccelerationCalculator other = (GpsAccelerationCalculator)source;
            this.inputUnit = other.inputUnit;
        }

        public override void DeSerialize(System.Xml.XPath.XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);
            
            // Parsing ignores case, so "kph" and "KPH" both load; any parse failure is rethrown as
            // a plain Exception naming the bad value.
            String unitName = XMLTools.GetRequiredStringAttribute(calculatorNode, SpeedUnitTagName);
            try
            {
                this.inputUnit = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), unitName, true);
            }
            catch (Exception)
            {
                throw new Exception("Could not parse value \"" + unitName + "\" into an valid Speed Unit value");
            }
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);
            // Writes the enum member's name, which is the form DeSerialize parses back.
            XMLTools.AddAttribute(xmlDoc, calculatorNode, SpeedUnitTagName, Enum.GetName(typeof(SpeedUnit), this.inputUnit));
        }

        public override void Initialize(DataProfile dataProfile)
        {
            base.Initialize(dataProfile);
            // Clearing first means an empty profile leaves both arrays null, so the getters return
            // 0 rather than values from an earlier profile.
            this.accelerations = null;
            this.lateralAccelerations = null;

            if (dataProfile.RowCount == 0)
            {
                return;
            }

            // Velocity components along the heading in metres per second: x uses the cosine and y
            // the sine of the bearing.
            double[] x = new double[dataProfile.RowCount];
            double[] y = new double[dataProfile.RowCount];
            
			for (int i=0; i<dataProfile.RowCount; i++)
			{
                double speed = dataProfile.GetDataValueAtRowIndex(i, inputColumnIndices[0]);
                double bearing = dataProfile.GetDataValueAtRowIndex(i, inputColumnIndices[1]);

                // speed in meters per second
                speed = ConvertSpeed(speed);

                // convert to radians
                double theta = bearing * Math.PI / 180.0;

                x[i] = (speed * Math.Cos(theta));
                y[i] = (speed * Math.Sin(theta));
            }

            // now finite-difference acceleration in x and y
            this.accelerations = new double[dataProfile.RowCount];
            this.lateralAccelerations = new double[dataProfile.RowCount];

            // Row 0 is skipped because it has no earlier sample.
            for (int i = 1; i < dataProfile.RowCount; i++)
			{
                bool validData = false;

                // Walk back from the previous row until a sample more than 0.15 before row i is
                // found; j ends as that row's index. Example: rows at 0.8, 0.9 and 1.0 with i at
                // 1.0 reject 0.9 (gap 0.1) and accept 0.8 (gap 0.2).
                int j = i - 1;
                double t1 = dataProfile.GetDataValueAtRowIndex(j, dataProfile.TimeColumnIndex);
                double t2 = dataProfile.GetDataValueAtRowIndex(i, dataProfile.TimeColumnIndex);
                double dt = t2 - t1;

                // samples must be more than 150ms apart
                if (dt > 0.15)
                {
                    validData = true;
                }
                else
                {
                    j--;
                    while (j >= 0)
                    {
                        t1 = dataProfile.GetDataValueAtRowIndex(j, dataProfile.TimeColumnIndex);
                        dt = t2 - t1;
                        if (dt > 0.15)
                        {
                            validData = true;
                            break;
                        }
                        j--;
                    }
                }
                
                if (validData)
                {
                    // Reset so the forward search below must also succeed before a value is
                    // produced.
                    validData = false;
                    int t1Index = j;
                    // see if there's another data point
                    j = i + 1;
                    double t3 = 0;
                    // Defaults to the next row, which is kept when that row is already more than
                    // 0.15 after row i; the loop below moves it further on otherwise.
                    int t3Index = i + 1;
                    // The last row has no later sample, so validData stays false and it gets NaN.
                    if (j < dataProfile.RowCount)
                    {
                        t3 = dataProfile.GetDataValueAtRowIndex(j, dataProfile.TimeColumnIndex);
                        dt = t3 - t2;
                        if (dt > 0.15)
                        {
                            validData = true;
                        }
                        else
                        {
                            j++;
                            while (j < dataProfile.RowCount)
                            {
                                t3 = dataProfile.GetDataValueAtRowIndex(j, dataProfile.TimeColumnIndex);
                                dt = t3 - t2;
                                if (dt > 0.15)
                                {
                                    validData = true;
                                    t3Index = j;
                                    break;
                                }
                                j++;
                            }
                        }
                    }

                    if (validData)
                    {
                        // Central difference across both gaps. Continuing the example with a later
                        // sample at 1.2, dt = 1.2 - 0.8 = 0.4, and the velocity change between the
                        // rows at 0.8 and 1.2 is divided by it.
                        dt = t3 - t1;
                        double dx = x[t3Index] - x[t1Index];
                        double dy = y[t3Index] - y[t1Index];

                        double ax = dx / dt;
                        double ay = dy / dt;
                        
                        // now we need to rotate the acceleration 
                        // vector by the angle of heading
                        double bearing = dataProfile.GetDataValueAtRowIndex(i, inputColumnIndices[1]);
        
                        // convert to radians
                        double theta = bearing * Math.PI / 180.0;

                        // Rotating by -theta projects onto the heading: longi = ax cos theta + ay
                        // sin theta. With heading 0, ax = 9.80665 and ay = 0, longi is 9.80665 and
                        // lateral is 0, giving 1 g forward.
                        double longi =  ax * Math.Cos(-theta) - ay * Math.Sin(-theta);
                        double lateral = ax * Math.Sin(-theta) + ay * Math.Cos(-theta);

                        this.accelerations[i] = longi / StandardGravity;
                        this.lateralAccelerations[i] = -lateral / StandardGravity;

                        // Values beyond 3 g either way become NaN, checked per axis so one axis
                        // can survive while the other is rejected.
                        if (Math.Abs(this.accelerations[i]) > 3)
						{
                            this.accelerations[i] = Double.NaN;
						}
                        if (Math.Abs(this.lateralAccelerations[i]) > 3)
                        {
                            this.lateralAccelerations[i] = Double.NaN;
                        }
                    }
                }
                // Reached when either search fails, including a successful backward search with no
                // later sample.
                if (!validData)
                {
                    this.accelerations[i] = Double.NaN;
                    this.lateralAccelerations[i] = Double.NaN;
                }
            }
        }

        public override Calculator CreateInstance()
        {
            return new GpsAccelerationCalculator();
        }

        /// <summary>
        /// Channel 0 returns longitudinal g and any other channel returns lateral g; both return 0
        /// while the arrays are null.
        /// </summary>
        public override double GetCurrentValue(DataProfile dataProfile, int channel)
        {
            if (channel == 0)
            {
                if (this.accelerations == null)
                {
                    return 0;
                }
                else
                {
                    return this.accelerations[dataProfile.CurrentRow];
                }
            }
            else
            {
                if (this.lateralAccelerations == null)
                {
                    return 0;
                }
                else
                {
                    return this.lateralAccelerations[dataProfile.CurrentRow];
                }
            }
        }

        /// <summary>
        /// Same channel rule as GetCurrentValue but for an explicit row, which must lie within the
        /// profile given to the last Initialize.
        /// </summary>
        public override double GetValueAtRowIndex(DataProfile dataProfile, int row, int channel)
        {
            if (channel == 0)
            {
                if (this.accelerations == null)
                {
                    return 0;
                }
                else
                {
                    return this.accelerations[row];
                }
            }
            else
            {
                if (this.lateralAccelerations == null)
                {
                    return 0;
                }
                else
                {
                    return this.lateralAccelerations[row];
                }
            }
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup sg = new PropertyGroup("Settings");
            propertyGroups.Add(sg);
            // Exposes InputUnit in the Settings group so the unit can be edited as an enum.
            sg.Properties.Add(new EnumProperty("InputUnit", "InputUnit"));
        }

        /// <summary>
        /// Converts to metres per second: KPH uses 1000/3600 and MPH uses 0.44704; any other value
        /// passes through unchanged.
        /// </summary>
        private double ConvertSpeed(double speed)
        {
            switch (this.inputUnit)
            {
                case SpeedUnit.KPH:
                    return speed * 0.277777778;
                case SpeedUnit.MPH:
                    return speed * 0.44704;
                default:
                    return speed;
            }
        }

        public override string XmlNodeName
        {
            get { return Resources.GPSAccelerationCalculator_XmlNodeName; }
        }

        public override string Description
        {
            get { return Resources.GPSAccelerationCalculator_Description; }
        }

        /// <summary>
        /// These four properties map onto the column-name arrays by the indices set in the
        /// constructor, under the names listed in inputColumnNameProperties and
        /// outputColumnNameProperties.
        /// </summary>
        public String InputSpeedColumnName
        {
            get { return this.inputColumnNames[0]; }
            set { this.inputColumnNames[0] = value; }
        }
        
        public String InputHeadingColumnName
        {
            get { return this.inputColumnNames[1]; }
            set { this.inputColumnNames[1] = value; }
        }
          
        public String OutputAccelerationGsColumnName
        {
            get { return this.outputColumnNames[0]; }
            set { this.outputColumnNames[0] = value; }
        }

        public String OutputLateralGsColumnName
        {
            get { return this.outputColumnNames[1]; }
            set { this.outputColumnNames[1] = value; }
        }
        
        public SpeedUnit InputUnit
        {
            get { return this.inputUnit; }
            set { this.inputUnit = value; }
        }
    }
}
