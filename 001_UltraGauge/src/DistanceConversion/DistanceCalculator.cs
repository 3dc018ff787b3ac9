using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using UltraGauge;
using Properties = UltraGauge.Properties;
using Property = UltraGauge.Property;

namespace DistanceConversion {
  /// <summary>
  /// Converts a distance from one unit to another.
  /// </summary>
  internal class DistanceCalculator : Calculator {
    /// <summary>
    /// The numeric values double as indices into distanceUnitNames, so the enum order and the name
    /// array must stay in step; reordering one without the other swaps units.
    /// </summary>
    public enum DistanceUnit { Mile = 0, Kilometer = 1, Foot = 2, Meter = 3 };
    /// <summary>
    /// These exact strings are written to and matched from XML, so renaming one breaks loading of
    /// saved settings that use the old name.
    /// </summary>
    private static string[] distanceUnitNames = new string[] { "Mile", "Kilometer", "Foot", "Meter" };

    // Xml attribute names used when serializing/deserializing.
    private const string inputUnitStr = "inputUnit";
    private const string outputUnitStr = "outputUnit";

    // The selected units, by name and by index into distanceUnitNames.
    private string inputUnitName;
    private int inputUnitIndex;
    private string outputUnitName;
    private int outputUnitIndex;

    /// <summary>
    /// Construct a DistanceCalculator object with the input and output
    /// units initialized to their defaults.
    /// </summary>
    public DistanceCalculator() {
      // Defaults are miles to kilometres; the name and the index pair must be set together,
      // because Serialize writes the name and ConvertDistance reads the index.
      inputUnitName = distanceUnitNames[(int)DistanceUnit.Mile];
      outputUnitName = distanceUnitNames[(int)DistanceUnit.Kilometer];
      inputUnitIndex = (int)DistanceUnit.Mile;
      outputUnitIndex = (int)DistanceUnit.Kilometer;

      // These one-element arrays mean the calculator reads one input column and produces one
      // output column, which is why the other members only use index 0.
      inputColumnDescriptions = new string[] { Properties.Resources.DistanceConverter_DistanceColumnInputDescription };
      inputColumnNameProperties = new string[] { Properties.Resources.DistanceConverter_DistanceColumnInputNameProperty };
      outputColumnDescriptions = new string[] { Properties.Resources.DistanceConverter_DistanceColumnOutputDescription };
      outputColumnNameProperties = new string[] { Properties.Resources.DistanceConverter_DistanceColumnOutputNameProperty };
	  
      // Must come after the description and name-property arrays are filled, since the column
      // arrays are built from them.
      InitializeColumnArrays();
    }

    /// <summary>
    /// A member of the Calculator pure virtual properties.
    /// </summary>
    public override string PropertiesHelpTopic {
      get { return Properties.Resources.DistanceConverter_PropertiesHelpTopic; }
    }

    /// <summary>
    /// A member of the Calculator pure virtual properties.
    /// </summary>
    public override string FriendlyName {
      get { return Properties.Resources.DistanceConverter_FriendlyName; }
    }

    /// <summary>
    /// Performs a deep copy of the DistanceCalculator object.
    /// </summary>
    /// <param name="origCalculator">The DistanceCalculator to perform the deep copy from.</param>
    public override void CloneFrom(Calculator origCalculator) {
      base.CloneFrom(origCalculator);
      // The cast throws if a calculator of another type is passed in, so callers must pair like
      // with like.
      DistanceCalculator origDistanceConverter = (DistanceCalculator)origCalculator;
      inputUnitName = origDistanceConverter.inputUnitName;
      inputUnitIndex = origDistanceConverter.inputUnitIndex;
      outputUnitName = origDistanceConverter.outputUnitName;
      outputUnitIndex = origDistanceConverter.outputUnitIndex;
    }

    /// <summary>
    /// Intializes the object based on an XPathNavigator.
    /// </summary>
    /// <param name="navigator">The XPathNavigator to use.</param>
    public override void DeSerialize(System.Xml.XPath.XPathNavigator navigator) {
      base.DeSerialize(navigator);
      // Input and Output Distance Names are handled in base
      inputUnitName = XMLTools.GetRequiredStringAttribute(navigator, inputUnitStr);
      outputUnitName = XMLTools.GetRequiredStringAttribute(navigator, outputUnitStr);
      // An unknown unit name gives an index of -1, which matches no case in ConvertDistance, so
      // values pass through unchanged rather than failing the load.
      inputUnitIndex = Array.IndexOf(distanceUnitNames, inputUnitName);
      outputUnitIndex = Array.IndexOf(distanceUnitNames, outputUnitName);
    }

    /// <summary>
    /// Saves the object's state via an xml node.
    /// </summary>
    /// <param name="document">The document the node will be appended to.</param>
    /// <param name="node">The node to append to.</param>
    public override void Serialize(XmlDocument document, XmlNode node) {
      base.Serialize(document, node);
      // Input and Output Distance Names are handled in base
      // Only serialize the input/output unit names
      XMLTools.AddAttribute(document, node, inputUnitStr, inputUnitName);
      XMLTools.AddAttribute(document, node, outputUnitStr, outputUnitName);
    }

    /// <summary>
    /// A member of the Calculator pure virtual functions.
    /// </summary>
    public override void Initialize(DataProfile dataProfile) {
      base.Initialize(dataProfile);
    }

    /// <summary>
    /// A member of the Calculator pure virtual functions.
    /// </summary>
    public override Calculator CreateInstance() {
      return new DistanceCalculator();
    }

    /// <summary>
    /// A member of the Calculator pure virtual functions. Converts from
    /// on unit of measure to another.
    /// </summary>
    /// <param name="dataProfile">The DataProfile to use.</param>
    /// <param name="calculatorColumnIndex">The calculator column index to use.</param>
    public override double GetCurrentValue(DataProfile dataProfile, int calculatorColumnIndex) {
      // Only the first input column is read; calculatorColumnIndex plays no part in the result.
      double distance = dataProfile.GetDataValueAtRowIndex(dataProfile.CurrentRow, inputColumnIndices[0]);
      return ConvertDistance(distance);
    }

    /// <summary>
    /// A member of the Calculator pure virtual functions. Converts from
    /// on unit of measure to another.
    /// </summary>
    /// <param name="dataProfile">The DataProfile to use.</param>
    /// <param name="rowIndex">The row index to use.</param>
    /// <param name="calculatorColumnIndex">The calculator column index to use.</param>
    public override double GetValueAtRowIndex(DataProfile dataProfile, int rowIndex, int calculatorColumnIndex) {
      double distance = dataProfile.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);
      return ConvertDistance(distance);
    }

    /// <summary>
    /// A member of the Calculator pure virtual functions.
    /// Populates the PropertyGroup with properties unique
    /// to this Calculator class.
    /// </summary>
    /// <param name="propertyGroups">the child class, the PropertyGroups to add to.</param>
    protected override void GetPropertyGroups(List<Property.PropertyGroup> propertyGroups) {
      base.GetPropertyGroups(propertyGroups);
      // Input/Output Distance Names are handled in base

      Property.PropertyGroup converterPropertyGroup = new Property.PropertyGroup(Properties.Resources.DistanceConverter_PropertyGroupUnitNames);
      propertyGroups.Add(converterPropertyGroup);

      // Both lists offer the same unit names, so the input and output unit can be chosen equal,
      // which ConvertDistance handles by returning the value as is.
      converterPropertyGroup.Properties.Add(new Property.StringsProperty(Properties.Resources.DistanceConverter_PropertyTextInputUnits, Properties.Resources.DistanceConverter_PropertyFriendlyInputUnits, distanceUnitNames, false));
      converterPropertyGroup.Properties.Add(new Property.StringsProperty(Properties.Resources.DistanceConverter_PropertyTextOutputUnits, Properties.Resources.DistanceConverter_PropertyFriendlyOutputUnits, distanceUnitNames, false));
    }

    /// <summary>
    /// Converts a distance from an input unit of measure to an output unit of measure.
    /// </summary>
    /// <param name="dist">The distance to convert.</param>
    /// <returns>Returns the converted distance.</returns>
    double ConvertDistance(double dist) {
      // Each pair has its own factor rather than going through a common base unit. For example, 2
      // miles to metres is 2 * 1609.344 = 3218.688.
      switch (inputUnitIndex) {
        case (int)DistanceUnit.Mile:
          switch (outputUnitIndex) {
            case (int)DistanceUnit.Kilometer: return dist * 1.609344;
            case (int)DistanceUnit.Foot: return dist * 5280.0;
            case (int)DistanceUnit.Meter: return dist * 1609.344;
          }
          break;
        case (int)DistanceUnit.Kilometer:
          switch (outputUnitIndex) {
            // The reverse factors are rounded decimals, so a round trip is close but not exact: 1
            // km to miles and back gives about 0.99999999987 km.
            case (int)DistanceUnit.Mile: return dist * 0.621371192;
            case (int)DistanceUnit.Foot: return dist * 3280.83990;
            case (int)DistanceUnit.Meter: return dist * 1000;
          }
          break;
        case (int)DistanceUnit.Foot:
          switch (outputUnitIndex) {
            case (int)DistanceUnit.Mile: return dist * 0.000189393939;
            case (int)DistanceUnit.Kilometer: return dist * 0.0003048;
            case (int)DistanceUnit.Meter: return dist * 0.3048;
          }
          break;
        case (int)DistanceUnit.Meter:
          switch (outputUnitIndex) {
            case (int)DistanceUnit.Mile: return dist * 0.000621371192;
            case (int)DistanceUnit.Kilometer: return dist * 0.001;
            case (int)DistanceUnit.Foot: return dist * 3.2808399;
          }
          break;
      }
      // Reached when the units are equal or an index is -1, leaving the distance unconverted.
      return dist;
    }

    /// <summary>
    /// A member of the Calculator pure virtual properties.
    /// </summary>
    public override string XmlNodeName {
      get { return Properties.Resources.DistanceConverter_XmlNodeName; }
    }

    /// <summary>
    /// A member of the Calculator pure virtual properties.
    /// </summary>
    public override string Description {
      get { return Properties.Resources.DistanceConverter_Description; }
    }

    /// <summary>
    /// Gets or sets the input distance column name.
    /// </summary>
    public string InputDistanceColumnName {
      get { return inputColumnNames[0]; }
      set { inputColumnNames[0] = value; }
    }
		
    /// <summary>
    /// Gets or sets the output distance column name.
    /// </summary>
    public string OutputDistanceColumnName {
      get { return outputColumnNames[0]; }
      set { outputColumnNames[0] = value; }
    }

    /// <summary>
    /// Gets or sets the input unit the distance is currently in.
    /// </summary>
    public string InputUnit {
      get { return inputUnitName; }
      set {
        inputUnitName = value;
        // An unlisted name leaves the index at -1, and the conversion then passes values through
        // unchanged.
        inputUnitIndex = Array.IndexOf(distanceUnitNames, inputUnitName);
      }
    }

    /// <summary>
    /// Gets or sets the output unit the distance will be converted to.
    /// </summary>
    public string OutputUnit {
      get { return outputUnitName; }
      set {
        outputUnitName = value;
        // Same rule as InputUnit: the name and index are kept in step here, and an unknown name
        // gives -1.
        outputUnitIndex = Array.IndexOf(distanceUnitNames, outputUnitName);
      }
    }
  }
}
