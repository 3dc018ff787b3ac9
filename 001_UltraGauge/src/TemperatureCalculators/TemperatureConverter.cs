/*
 * Converts one temperature column of a data profile from a chosen input unit to a chosen output
 * unit, as a single-input, single-output calculator. The unit names are what get edited, cloned
 * and saved to XML, and each one is paired with an index into the unit list. Every time a name is
 * assigned, its index is looked up again, so ConvertValue can switch on integers. Both value
 * getters read the raw input through the column index that the base Initialize resolves, then pass
 * it through ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using UltraGauge;
using UltraGauge.Property;

namespace TemperatureCalculators
{
    /// <summary>
    /// Takes its single column mapping and its XML column handling from Calculator, and adds the
    /// two unit choices on top.
    /// </summary>
    class TemperatureConverter : Calculator
    {
        /// <summary>
        /// The enum order must match temperatureUnitOptions, because the code casts enum members
        /// straight to array indices and compares them with IndexOf results.
        /// </summary>
        public enum TemperatureUnit { Fahrenheit, Celsius, Kelvin };

        private const string XN_INPUT_UNIT = "inputUnit";
        private const string XN_OUTPUT_UNIT = "outputUnit";
        /// <summary>
        /// These names are both the choices offered in the property editor and the exact strings
        /// saved to and read from XML, so renaming one breaks lookup for files that are already
        /// saved.
        /// </summary>
        private static string[] temperatureUnitOptions = new string[] { "Fahrenheit", "Celsius", "Kelvin" };

        private string inputUnit;
        /// <summary>
        /// Kept in step with inputUnit by every assignment that goes through the setter or
        /// deserialization, and -1 when the name is not in temperatureUnitOptions.
        /// </summary>
        private int inputUnitIndex;
        private string outputUnit;
        private int outputUnitIndex;

        public TemperatureConverter()
        {
            // inputUnitIndex is not set here and keeps its default of 0, which is Fahrenheit, so
            // it still matches inputUnit.
            inputUnit = temperatureUnitOptions[(int)TemperatureUnit.Fahrenheit];
            outputUnit = temperatureUnitOptions[(int)TemperatureUnit.Celsius];
            outputUnitIndex = (int)TemperatureUnit.Celsius;

            // These arrays have to be filled before InitializeColumnArrays, because it sizes the
            // name arrays from the description arrays. Each name-property string matches a public
            // property further down.
            this.inputColumnDescriptions = new string[] { "Temperature" };
            this.inputColumnNameProperties = new string[] { "InputTemperatureColumnName" };
            this.outputColumnDescriptions = new string[] { "Converted Temperature" };
            this.outputColumnNameProperties = new string[] { "OutputTemperatureColumnName" };

            InitializeColumnArrays(); // This will create refs for our columns and the columns that each source will have.
        }

        public override string PropertiesHelpTopic
        {
            get
            {
                return UltraGauge.Properties.Resources.TemperatureConverter_PropertiesHelpTopic;
            }
        }
        public override string FriendlyName
        {
            get
            {
                return UltraGauge.Properties.Resources.TemperatureConverter_FriendlyName;
            }
        }

        public override void CloneFrom(Calculator source)
        {
            base.CloneFrom(source);

            // The cast throws if source is a different calculator type; Clone avoids that by
            // building the copy with CreateInstance.
            TemperatureConverter eSource = (TemperatureConverter)source;
            // Both the names and their indices are copied, so the clone converts the same way
            // without any further lookup.
            this.inputUnit = eSource.inputUnit;
            this.inputUnitIndex = eSource.inputUnitIndex;
            this.outputUnit = eSource.outputUnit;
            this.outputUnitIndex = eSource.outputUnitIndex;
        }

        public override void DeSerialize(XPathNavigator calculatorNode)
        {
            base.DeSerialize(calculatorNode);

            this.inputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, XN_INPUT_UNIT);
            this.outputUnit = XMLTools.GetRequiredStringAttribute(calculatorNode, XN_OUTPUT_UNIT);
            // Only the names are stored in XML, so the indices are rebuilt here; an unknown name
            // gives -1, and ConvertValue then returns input unchanged.
            this.inputUnitIndex = Array.IndexOf(temperatureUnitOptions, this.inputUnit);
            this.outputUnitIndex = Array.IndexOf(temperatureUnitOptions, this.outputUnit);
        }

        public override void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            base.Serialize(xmlDoc, calculatorNode);

            XMLTools.AddAttribute(xmlDoc, calculatorNode, XN_INPUT_UNIT, this.inputUnit);
            XMLTools.AddAttribute(xmlDoc, calculatorNode, XN_OUTPUT_UNIT, this.outputUnit);
        }

        public override void Initialize(DataProfile logger)
        {
            base.Initialize(logger);
        }

        public override Calculator CreateInstance()
        {
            return new TemperatureConverter();
        }

        public override double GetCurrentValue(DataProfile dataLogger, int calculatorColumnIndex)
        {
            // inputColumnIndices[0] only points at the right profile column after Initialize has
            // run; calculatorColumnIndex is ignored because there is only one output.
            double inputValue = dataLogger.GetDataValueAtRowIndex(dataLogger.CurrentRow, this.inputColumnIndices[0]);
            return this.ConvertValue(inputValue);
        }

        public override double GetValueAtRowIndex(DataProfile dataLogger, int rowIndex, int calculatorColumnIndex)
        {
            double inputValue = dataLogger.GetDataValueAtRowIndex(rowIndex, this.inputColumnIndices[0]);
            return this.ConvertValue(inputValue);
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            // The unit options group is added after the base column groups, so it appears after
            // them.
            PropertyGroup group = new PropertyGroup(UltraGauge.Properties.Resources.TemperatureConverter_OptionsGroupName);
            propertyGroups.Add(group);
            // "InputUnit" and "OutputUnit" match the public properties that update the paired
            // indices when they are set.
            group.Properties.Add(new StringsProperty("InputUnit", "Input Temperature Unit", temperatureUnitOptions, false));
            group.Properties.Add(new StringsProperty("OutputUnit", "Output Temperature Unit", temperatureUnitOptions, false));
        }


        /// <summary>
        /// Picks a formula with a nested switch, input index first and output index second;
        /// identical units return the value as it is.
        /// </summary>
        private double ConvertValue(double value)
        {
            switch (this.inputUnitIndex)
            {
                case (int)TemperatureUnit.Fahrenheit:
                    switch (this.outputUnitIndex)
                    {
                        case (int)TemperatureUnit.Fahrenheit:
                            return value;
                        case (int)TemperatureUnit.Celsius:
                            // Example: 212 °F becomes (212 − 32) × 5/9 = 100 °C.
                            return (value - 32.0) * (5.0 / 9.0);
                        case (int)TemperatureUnit.Kelvin:
                            // Same path as Celsius plus 273.15; for example, 212 °F gives 373.15
                            // K.
                            return ((value - 32.0) * (5.0 / 9.0)) + 273.15;
                    }

                    break;

                case (int)TemperatureUnit.Celsius:
                    switch (this.outputUnitIndex)
                    {
                        case (int)TemperatureUnit.Fahrenheit:
                            // Multiplying by 1.8 is the same as multiplying by 9/5; for example,
                            // 100 °C gives 100 × 1.8 + 32 = 212 °F.
                            return (value * 1.8) + 32.0;
                        case (int)TemperatureUnit.Celsius:
                            return value;
                        case (int)TemperatureUnit.Kelvin:
                            return value + 273.15;
                    }

                    break;

                case (int)TemperatureUnit.Kelvin:
                    switch (this.outputUnitIndex)
                    {
                        case (int)TemperatureUnit.Fahrenheit:
                            // Example: 273.15 K gives 273.15 × 1.8 − 459.67 = 491.67 − 459.67 = 32
                            // °F.
                            return (value * 1.8) - 459.67;
                        case (int)TemperatureUnit.Celsius:
                            return value - 273.15;
                        case (int)TemperatureUnit.Kelvin:
                            return value;
                    }
                    break;
            }
            // Reached only when an index is not one of the three units (such as -1 from an unknown
            // name); the value then passes through unconverted.
            return value;
        }


        public override string XmlNodeName
        {
            get { return UltraGauge.Properties.Resources.TemperatureConverter_XmlNodeName; }
        }
        public override string Description
        {
            get { return UltraGauge.Properties.Resources.TemperatureConverter_Description; }
        }

        public string InputTemperatureColumnName
        {
            get
            {
                return inputColumnNames[0];
            }
            set
            {
                inputColumnNames[0] = value;
            }
        }
        public string OutputTemperatureColumnName
        {
            get
            {
                return outputColumnNames[0];
            }
            set
            {
                outputColumnNames[0] = value;
            }
        }

        public string InputUnit
        {
            get { return this.inputUnit; }
            set
            {
                this.inputUnit = value;
                // The index is looked up on every assignment, so a name that is not in the list
                // leaves the index at -1 rather than at an earlier unit.
                this.inputUnitIndex = Array.IndexOf(temperatureUnitOptions, this.inputUnit);
            }
        }
        public string OutputUnit
        {
            get { return this.outputUnit; }
            set
            {
                this.outputUnit = value;
                this.outputUnitIndex = Array.IndexOf(temperatureUnitOptions, this.outputUnit);
            }
        }
    }
}
