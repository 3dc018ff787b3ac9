/*
 * Turns a distance column into a speed column, using the profile's time column. Initialize
 * computes and caches every row up front in three passes. The first pass takes finite differences
 * against the nearest earlier row whose time is strictly smaller, converts them to the output unit
 * and caps them. The second back-fills the leading invalid rows, and the third rejects speeds
 * whose implied acceleration exceeds the g-force threshold. GetCurrentValue and GetValueAtRowIndex
 * only read that cache, so Initialize must run first; Serialize, DeSerialize and CloneFrom carry
 * the threshold and both units.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;

using UltraGauge;
using UltraGauge.Property;

namespace DistanceCalculators
{
  internal class DistanceToSpeedCalculator : Calculator
  {
    #region Enums

    public enum DistanceUnit
    {
      Feet,
      Meters,
      Miles,
      Kilometers
    }
    public enum SpeedUnit
    {
      MPH,
      KPH
    }

    #endregion

    #region Constants

    private const string gForceThresholdProperty = "gForceThreshold";
    private const string inputUnitProperty = "inputUnit";
    private const string outputUnitProperty = "outputUnit";

    /// <summary>
    /// The cap is compared after unit conversion, so it means 500 of whichever output unit is
    /// selected.
    /// </summary>
    private const int ignoreThresholdSpeed = 500;

    #endregion

    #region Private Variables

    private double gForceThreshold;
    private DistanceUnit inputUnit;
    private SpeedUnit outputUnit;
    /// <summary>
    /// Holds one speed per profile row; it is null before Initialize and after Initialize on an
    /// empty profile.
    /// </summary>
    private double[] outputColumnData;

    #endregion

    #region Constructors

    public DistanceToSpeedCalculator()
    {
      // The units are not set here, so they start as the first enum members, Feet and MPH.
      this.gForceThreshold = 2.0;

      this.inputColumnDescriptions = new string[] { UltraGauge.Properties.Resources.DistanceToSpeedCalculator_InputColumnDescription1 };
      this.inputColumnNameProperties = new string[] { UltraGauge.Properties.Resources.ColumnSelectProperty_Distance };

      this.outputColumnDescriptions = new string[] { UltraGauge.Properties.Resources.DistanceToSpeedCalculator_OutputColumnDescription };
      this.outputColumnNameProperties = new string[] { UltraGauge.Properties.Resources.DistanceToSpeedCalculator_OutputColumnNameProperty };

      this.InitializeColumnArrays();
    }

    #endregion

    #region Properties

    public override string PropertiesHelpTopic
    {
      get { return UltraGauge.Properties.Resources.DistanceToSpeedCalculator_PropertiesHelpTopic; }
    }
    public override string FriendlyName
    {
      get { return UltraGauge.Properties.Resources.DistanceToSpeedCalculator_FriendlyName; }
    }

    #endregion

    #region Methods

    public override void CloneFrom(Calculator calculator)
    {
      base.CloneFrom(calculator);

      // This cast throws InvalidCastException if a different calculator type is passed in.
      DistanceToSpeedCalculator c = (DistanceToSpeedCalculator)calculator;

      this.gForceThreshold = c.gForceThreshold;
      this.inputUnit = c.inputUnit;
      this.outputUnit = c.outputUnit;
    }
    public override void DeSerialize(XPathNavigator node)
    {
      base.DeSerialize(node);

      this.gForceThreshold = XMLTools.GetRequiredDoubleAttribute(node, gForceThresholdProperty);
      string inputUnitValue = XMLTools.GetRequiredStringAttribute(node, inputUnitProperty);
      string outputUnitValue = XMLTools.GetRequiredStringAttribute(node, outputUnitProperty);

      try
      {
        // Parsing ignores case, so "meters" is accepted; any parse failure is rethrown with a
        // message that names the bad value.
        this.inputUnit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), inputUnitValue, true);
      }
      catch (Exception)
      {
        throw new Exception("Invalid InputUnit value to DistanceToSpeedCalculator: " + inputUnitValue + Exceptions.Variable_Unexpected_End_Tag);
      }
      try
      {
        this.outputUnit = (SpeedUnit)Enum.Parse(typeof(SpeedUnit), outputUnitValue, true);
      }
      catch (Exception)
      {
        throw new Exception("Invalid OutputUnit value to DistanceToSpeedCalculator: " + outputUnitValue + Exceptions.Variable_Unexpected_End_Tag);
      }
    }
    public override void Serialize(XmlDocument doc, XmlNode node)
    {
      base.Serialize(doc, node);

      XMLTools.AddAttribute(doc, node, gForceThresholdProperty, this.gForceThreshold);
      // Enum.GetName writes the member name, which is the form DeSerialize parses back.
      XMLTools.AddAttribute(doc, node, inputUnitProperty, Enum.GetName(typeof(DistanceUnit), this.inputUnit));
      XMLTools.AddAttribute(doc, node, outputUnitProperty, Enum.GetName(typeof(SpeedUnit), this.outputUnit));
    }
    public override void Initialize(DataProfile profile)
    {
      base.Initialize(profile);

      // Clearing this first keeps speeds from an earlier profile from being served; on an empty
      // profile the getters then return 0.
      this.outputColumnData = null;

      if (profile.RowCount == 0)
      {
        return;
      }

      this.outputColumnData = new double[profile.RowCount];
      // Row 0 has no earlier row to difference against.
      this.outputColumnData[0] = double.NaN;

      int i, prevI;
      bool hasGoodPrevI;

      double nextTime, prevTime, deltaTime;
      double nextDistance, prevDistance, deltaDistance;
      double ret;

      for (i = 1; i < profile.RowCount; i++)
      {
        hasGoodPrevI = false;
        prevI = i - 1;
        prevTime = profile.GetDataValueAtRowIndex(prevI, profile.TimeColumnIndex);
        nextTime = profile.GetDataValueAtRowIndex(i, profile.TimeColumnIndex);
        deltaTime = nextTime - prevTime;

        if (deltaTime > 0.0)
        {
          hasGoodPrevI = true;
        }
        else
        {
          // Duplicate or backward timestamps would give a zero or negative time delta, so the code
          // scans back for a strictly earlier time. For example, with times 1.0, 1.0, 1.5, row 1
          // finds none and becomes NaN, while row 2 pairs with row 1.
          prevI--;

          for ( ; prevI >= 0; prevI--)
          {
            prevTime = profile.GetDataValueAtRowIndex(prevI, profile.TimeColumnIndex);
            deltaTime = nextTime - prevTime;

            if (deltaTime > 0.0)
            {
              hasGoodPrevI = true;

              break;
            }
          }
        }

        if (hasGoodPrevI)
        {
          nextDistance = profile.GetDataValueAtRowIndex(i, this.inputColumnIndices[0]);
          prevDistance = profile.GetDataValueAtRowIndex(prevI, this.inputColumnIndices[0]);
          deltaDistance = nextDistance - prevDistance;

          // For example, Meters to MPH with 10 m over 0.5 s gives 20 × 2.23693629 ≈ 44.74 mph.
          ret = this.ConvertInputUnitsToOutputUnits(deltaDistance / deltaTime);

          // Only speeds above the cap are rejected; negative speeds from a falling distance pass
          // through.
          this.outputColumnData[i] = ret > ignoreThresholdSpeed ? double.NaN : ret;
        }
        else
        {
          this.outputColumnData[i] = double.NaN;
        }
      }

      // firstNonNanI ends on the last invalid row before the first valid one. For example, NaN,
      // NaN, 30 becomes 30, 30, 30. If no row is valid, every row becomes 0.
      int firstNonNanI = -1;
      double firstNonNanValue = 0;

      for (i = 0; i < profile.RowCount; i++)
      {
        if (double.IsNaN(this.outputColumnData[i]) || double.IsInfinity(this.outputColumnData[i]))
        {
          firstNonNanI = i;
        }
        else
        {
          firstNonNanValue = this.outputColumnData[i];

          break;
        }
      }

      for (i = 0; i <= firstNonNanI; i++)
      {
        this.outputColumnData[i] = firstNonNanValue;
      }

      // prevRI is the last accepted row, and each new speed is judged against it. Row 0 is finite
      // after the back-fill, so it is a valid starting reference.
      double g = 0;
      int prevRI = 0;

      for (i = 1; i < profile.RowCount; i++)
      {
        hasGoodPrevI = false;
        double prevTimeI = profile.GetDataValueAtRowIndex(prevRI, profile.TimeColumnIndex);
        double nextTimeI = profile.GetDataValueAtRowIndex(i, profile.TimeColumnIndex);
        double deltaTimeI = nextTimeI - prevTimeI;
        double prevSpeed = this.outputColumnData[prevRI];

        if (!double.IsNaN(prevSpeed) && !double.IsInfinity(prevSpeed))
        {
          hasGoodPrevI = true;
        }
        else
        {
          // Scans back for a finite reference speed, moving deltaTimeI along with it so the
          // acceleration spans the right interval.
          prevRI--;

          for ( ; prevRI >= 0; prevRI--)
          {
            prevTimeI = profile.GetDataValueAtRowIndex(prevRI, profile.TimeColumnIndex);
            deltaTimeI = nextTimeI - prevTimeI;

            prevSpeed = this.outputColumnData[prevRI];

            if (!double.IsNaN(prevSpeed) && !double.IsInfinity(prevSpeed))
            {
              hasGoodPrevI = true;

              break;
            }
          }
        }

        if (hasGoodPrevI)
        {
          double currSpeed = this.outputColumnData[i];
          double deltaSpeed = currSpeed - prevSpeed;

          // A zero time gap gives an infinite or NaN g, and the check below rejects either one.
          g = deltaSpeed / deltaTimeI;

          // This step converts mph or km/h per second into metres per second squared, then divides
          // by standard gravity. For example, 44.74 to 54.74 mph over 0.5 s is 20 mph/s × 0.44704
          // / 9.80665 ≈ 0.91 g, which is within the default 2.0.
          if (this.outputUnit == SpeedUnit.MPH)
          {
            g *= 0.44704;
          }
          else
          {
            g *= 0.277777778;
          }

          g /= 9.80665;

          if (double.IsNaN(g) || Math.Abs(g) > this.gForceThreshold)
          {
            this.outputColumnData[i] = double.NaN;
          }
          else
          {
            // Only accepted rows become the reference, so a single spike is rejected without
            // becoming the baseline for the rows after it.
            prevRI = i;
          }
        }
      }
    }

    public override Calculator CreateInstance()
    {
      return new DistanceToSpeedCalculator();
    }

    public override double GetCurrentValue(DataProfile profile, int outputColumnIndex)
    {
      if (this.outputColumnData == null)
      {
        return 0.0;
      }

      // The row index is used directly, so it must be within the row count of the profile last
      // passed to Initialize.
      return this.outputColumnData[profile.CurrentRow];
    }
    public override double GetValueAtRowIndex(DataProfile profile, int rowIndex, int outputColumnIndex)
    {
      if (this.outputColumnData == null)
      {
        return 0.0;
      }

      return this.outputColumnData[rowIndex];
    }

    protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
    {
      base.GetPropertyGroups(propertyGroups);

      // The unit choices go in the main group, and the threshold goes in a separate g-force group.
      PropertyGroup mainGroup = new PropertyGroup(PropertyGroup.MainGroupName);
      propertyGroups.Add(mainGroup);

      mainGroup.Properties.Add(new EnumProperty(inputUnitProperty, UltraGauge.Properties.Resources.DistanceToSpeedCalculator_InputUnit));
      mainGroup.Properties.Add(new EnumProperty(outputUnitProperty, UltraGauge.Properties.Resources.DistanceToSpeedCalculator_OutputUnit));

      mainGroup = new PropertyGroup(UltraGauge.Properties.Resources.PropertyGroup_GForce_Name);
      propertyGroups.Add(mainGroup);

      mainGroup.Properties.Add(new DoubleProperty(gForceThresholdProperty, UltraGauge.Properties.Resources.PropertyGroup_GForce_MaxValue, 0.0, float.MaxValue, 1.0));
    }

    /// <summary>
    /// The factors convert distance units per time unit into units per hour, which treats the time
    /// column as seconds: 1 m/s × 3.6 = 3.6 km/h, and 1 ft/s × 0.681818182 ≈ 0.68 mph. An enum
    /// value outside the listed cases is returned unchanged.
    /// </summary>
    private double ConvertInputUnitsToOutputUnits(double speed)
    {
      if (this.outputUnit == SpeedUnit.MPH)
      {
        switch (this.inputUnit)
        {
          case DistanceUnit.Feet:
            return speed * 0.681818182;
          case DistanceUnit.Meters:
            return speed * 2.23693629;
          case DistanceUnit.Kilometers:
            return speed * 2236.93629;
          case DistanceUnit.Miles:
            return speed * 3600;
          default:
            return speed;
        }
      }
      else
      {
        switch (this.inputUnit)
        {
          case DistanceUnit.Feet:
            return speed * 1.09728;
          case DistanceUnit.Meters:
            return speed * 3.6;
          case DistanceUnit.Kilometers:
            return speed * 3600;
          case DistanceUnit.Miles:
            return speed * 5793.6384;
          default:
            return speed;
        }
      }
    }

    #endregion

    #region Properties

    public override string XmlNodeName
    {
      get { return UltraGauge.Properties.Resources.DistanceToSpeedCalculator_XmlNodeName; }
    }

    public override string Description
    {
      get { return UltraGauge.Properties.Resources.DistanceToSpeedCalculator_Description; }
    }

    /// <summary>
    /// The name of the input column holding distance
    /// </summary>
    public string InputDistanceColumnName
    {
      // The calculator has exactly one input column, so index 0 is the distance column.
      get { return this.inputColumnNames[0]; }
      set { this.inputColumnNames[0] = value; }
    }

    /// <summary>
    /// The name of the output column holding speed
    /// </summary>
    public string OutputSpeedColumnName
    {
      // Index 0 is the single output column, which holds speed.
      get { return this.outputColumnNames[0]; }
      set { this.outputColumnNames[0] = value; }
    }
    /// <summary>
    /// The G Force Threshold
    /// </summary>
    public double GForceThreshold
    {
      get { return this.gForceThreshold; }
      set { this.gForceThreshold = value; }
    }

    public DistanceUnit InputUnit
    {
      get { return this.inputUnit; }
      set { this.inputUnit = value; }
    }

    public SpeedUnit OutputUnit
    {
      get { return this.outputUnit; }
      set { this.outputUnit = value; }
    }

    #endregion
  }
}
