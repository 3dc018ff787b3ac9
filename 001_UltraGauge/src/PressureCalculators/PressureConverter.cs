/*
 * Converts a pressure data column between psi, kPa and bar, and can subtract one standard
 * atmosphere so the result is relative to ambient pressure. Each unit choice is held twice: as a
 * string, which is what gets serialized and edited, and as an integer index into the shared values
 * table, which drives the conversion switch and the atmospheric offset lookup. DeSerialize and the
 * InputUnit/OutputUnit setters rebuild each index from its string. Row reads go through
 * DataProfile, then ConvertFromUnit, then the optional offset.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using UltraGauge;
using UltraGauge.Property;
using UltraGauge.Properties;

namespace PressureCalculators
{
    class PressureConverter : Calculator
    {
        /// <summary>
        /// The enum order must match the values and atmosphericLevels arrays, because the code
        /// casts enum members to int and uses them as positions in those arrays.
        /// </summary>
        public enum PressureUnit { psi, kPa, bar };
        PressureUnit inputUnit;
        PressureUnit outputUnit;

        const string inputunit = "inputUnit";
        const string outputunit = "outputUnit";
        const string makerelative = "makeRelativeToAtmosphere";

        /// <summary>
        /// A unit's position in this array is the index stored in inputIndex and outputIndex.
        /// </summary>
        static string[] values = { "psi", "kPa", "bar" };
        /// <summary>
        /// One standard atmosphere in each unit, in the same order as values, so
        /// atmosphericLevels[outputIndex] gives the offset in the output unit.
        /// </summary>
        static double[] atmosphericLevels = { 14.695950254, 101.32501, 1.0132501 };

        string inputUnitStr;
        int inputIndex;
        string outputUnitStr;
        int outputIndex;
        bool makeRelativeToAtmosphere;

        public PressureConverter()
        {
            // inputIndex is not assigned here and keeps its default of 0, which is psi, so it
            // agrees with inputUnitStr. The output index is set explicitly to kPa to match its
            // string.
            inputUnitStr = values[(int)PressureUnit.psi];
            outputUnitStr = values[(int)PressureUnit.kPa];
            outputIndex = (int)PressureUnit.kPa;

            inputColumnNameProperties = new string[] { "InputPressureColumnName" };
            inputColumnDescriptions = new string[] { "The source data column which contains temperature values." };

            outputColumnNameProperties = new string[] { "OutputPressureColumnName" };
            outputColumnDescriptions = new string[] { "The new data column which contains converted temperature values after the transform has been executed." };

            InitializeColumnArrays();
        }
        public override string PropertiesHelpTopic
        {
            get { return Resources.PressureConverter_PropertiesHelpTopic; }
        }

        public override string FriendlyName
        {
            get { return Resources.PressureConverter_FriendlyName; }
        }

        //Copy all the values of the calculator and update with
        //the current values
        public override void CloneFrom(Calculator source)
        {
            base.CloneFrom(source);
            // The cast fails unless source is a PressureConverter.
            PressureConverter that = (PressureConverter)source;
            // Both the strings and the indices are copied, so the clone converts the same way
            // without recomputing anything.
            this.inputUnitStr = that.inputUnitStr;
            this.inputIndex = that.inputIndex;
            this.outputUnitStr = that.outputUnitStr;
            this.outputIndex = that.outputIndex;
            this.makeRelativeToAtmosphere = that.makeRelativeToAtmosphere;
        }

        //Deserialize to those attributes present in the XML
        public override void DeSerialize(XPathNavigator xnav)
        {
            base.DeSerialize(xnav);
            inputUnitStr = XMLTools.GetRequiredStringAttribute(xnav, inputunit);
            outputUnitStr = XMLTools.GetRequiredStringAttribute(xnav, outputunit);
            // A missing attribute falls back to false, and .Value unwraps that result.
            makeRelativeToAtmosphere = XMLTools.GetBoolAttribute(xnav, makerelative, false).Value;
            // Only the strings are stored in XML, so the indices are rebuilt here. A string not
            // found in values gives -1.
            inputIndex = new List<string>(values).IndexOf(this.inputUnitStr);
            outputIndex = new List<string>(values).IndexOf(this.outputUnitStr);
        }

        public override void Serialize(XmlDocument xdoc, XmlNode xnod)
        {
            base.Serialize(xdoc, xnod);
            XMLTools.AddAttribute(xdoc, xnod, inputunit, inputUnitStr);
            XMLTools.AddAttribute(xdoc, xnod, outputunit, outputUnitStr);
            // Indices are not written; DeSerialize derives them again from these strings.
            XMLTools.AddAttribute(xdoc, xnod, makerelative, makeRelativeToAtmosphere);
        }

        public override void Initialize(DataProfile dataProfile)
        {
            base.Initialize(dataProfile);
        }

        public override Calculator CreateInstance()
        {
            return new PressureConverter();
        }

        public override double GetCurrentValue(DataProfile dataProfile, int seriesIndex)
        {
            // Same computation as GetValueAtRowIndex, but it reads the profile's current row
            // instead of a given one.
            double input = dataProfile.GetDataValueAtRowIndex(dataProfile.CurrentRow, inputColumnIndices[0]);
            double returnValue = ConvertFromUnit(input);
            if (makeRelativeToAtmosphere)
            {
                // For example, 30 psi converted to kPa gives 30 * 6.89475 = 206.8425, and
                // subtracting 101.32501 leaves 105.51749.
                returnValue -= atmosphericLevels[outputIndex];
            }
            return returnValue;
        }

        public override double GetValueAtRowIndex(DataProfile dataProfile, int rowIndex, int seriesIndex)
        {
            // Reads the first, and only, input column at the given row.
            double input = dataProfile.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
            double returnValue = ConvertFromUnit(input);
            if (makeRelativeToAtmosphere)
            {
                returnValue -= atmosphericLevels[outputIndex];
            }
            return returnValue;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            PropertyGroup pg = new PropertyGroup(Resources.PressureConverter_PropertyGroup_Config);
            propertyGroups.Add(pg);

            // Both unit properties offer the values table as their choices, so their strings are
            // the same ones that IndexOf maps to indices.
            pg.Properties.Add(new StringsProperty(Resources.PressureConverter_Property_InputUnit,
                Resources.PressureConverter_Property_InputUnit_Desription, values, false));
            pg.Properties.Add(new StringsProperty(Resources.PressureConverter_Property_OutputUnit,
                Resources.PressureConverter_Property_OutputUnit_Desription, values, false));
            pg.Properties.Add(new BoolProperty(Resources.PressureConverter_Property_MakeRelative,
                Resources.PressureConverter_Property_MakeRelative_Desription));
        }

        /// <summary>
        /// The outer switch picks the input unit and the inner switch picks the output unit, giving
        /// nine pairs. Same-unit pairs return the value unchanged. An inputIndex outside 0 to 2,
        /// such as -1, hits default and returns the input unchanged.
        /// </summary>
        double ConvertFromUnit(double input)
        {
            switch (inputIndex)
            {
                case (int)PressureUnit.psi:
                    switch (outputIndex)
                    {
                        case (int)PressureUnit.psi: return psiFromPSI(input);
                        case (int)PressureUnit.kPa: return kpaFromPSI(input);
                        case (int)PressureUnit.bar: return barFromPSI(input);
                    }
                    break;
                case (int)PressureUnit.kPa:
                    switch (outputIndex)
                    {
                        case (int)PressureUnit.psi: return psiFromKPA(input);
                        case (int)PressureUnit.kPa: return kpaFromKPA(input);
                        case (int)PressureUnit.bar: return barFromKPA(input);
                    }
                    break;
                case (int)PressureUnit.bar:
                    switch (outputIndex)
                    {
                        case (int)PressureUnit.psi: return psiFromBAR(input);
                        case (int)PressureUnit.kPa: return kpaFromBAR(input);
                        case (int)PressureUnit.bar: return barFromBAR(input);
                    }
                    break;
                default:
                    return input;
            }
            // Reached when inputIndex is valid but outputIndex matches none of the inner cases, so
            // the input is returned unconverted.
            return input;//just in case
        }

        //different equations for different conversions are defined below
        double psiFromPSI(double input)
        {
            return input;
        }
        double kpaFromPSI(double input)
        {
            // 10 psi gives 10 * 6.89475 = 68.9475 kPa.
            return input * 6.89475;
        }
        double barFromPSI(double input)
        {
            // 10 psi gives 10 * 0.06894 = 0.6894 bar.
            return input * .06894;
        }

        double psiFromKPA(double input)
        {
            // 100 kPa gives 100 * 0.14503 = 14.503 psi.
            return input * .14503;
        }
        double kpaFromKPA(double input)
        {
            return input;
        }
        double barFromKPA(double input)
        {
            // 250 kPa gives 250 * 0.01 = 2.5 bar.
            return input * .01;
        }

        double psiFromBAR(double input)
        {
            // 2 bar gives 2 * 14.50377 = 29.00754 psi.
            return input * 14.50377;
        }
        double kpaFromBAR(double input)
        {
            // 2.5 bar gives 2.5 * 100 = 250 kPa.
            return input * 100;
        }
        double barFromBAR(double input)
        {
            return input;
        }

        public override string XmlNodeName
        {
            get { return Resources.PressureConverter_XmlNodeName; }
        }

        public override string Description
        {
            get { return Resources.PressureConverter_Description; }
        }

        public string InputPressureColumnName
        {
            // The converter has a single input column, so only element 0 is used.
            get { return inputColumnNames[0]; }
            set { inputColumnNames[0] = value; }
        }
        public string OutputPressureColumnName
        {
            // Likewise, only the single output column at element 0 is used.
            get { return outputColumnNames[0]; }
            set { outputColumnNames[0] = value; }
        }
        public bool MakeRelativeToAtmosphere
        {
            get { return makeRelativeToAtmosphere; }
            set { makeRelativeToAtmosphere = value; }
        }
        public string InputUnit
        {
            get { return inputUnitStr; }
            set 
            { 
                inputUnitStr = value;
                // Keeps inputIndex in step with the string. An unrecognised name gives -1, and
                // ConvertFromUnit then passes values through unchanged.
                inputIndex = (new List<string>(values).IndexOf(this.inputUnitStr));
            }
        }
        public string OutputUnit
        {
            get { return outputUnitStr; }
            set 
            {
                outputUnitStr = value;
                // Keeps outputIndex in step with the string. It also selects the atmospheric
                // offset used when MakeRelativeToAtmosphere is set.
                outputIndex = (new List<string>(values).IndexOf(this.outputUnitStr));
            }
        }
    }
}
