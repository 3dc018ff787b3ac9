/*
 * Computes per-lap minimum, maximum and average of one input column and serves them as three
 * output columns. Initialize scans the data profile once, lap by lap, and fills three arrays
 * indexed by lap number. GetCurrentValue and GetValueAtRowIndex then only resolve a lap number
 * (the current lap, or the lap containing a row) and read the precomputed entry. Initialize must
 * run before any value is requested, and again whenever the profile's laps change.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using System;
using UltraGauge;

class LapSummaryCalculator : Calculator
{

    /// <summary>
    /// Per-lap results indexed by lap number, filled by Initialize; all three are null when the
    /// profile has no laps.
    /// </summary>
    double[] minValues;
    double[] maxValues;
    double[] avgValues;

    public LapSummaryCalculator()
    {
        this.inputColumnDescriptions = new string[] { "Lap Summary" };
        this.inputColumnNameProperties = new string[] { "InputValueColumnName" };

        // The order of these output columns is the columnIndex order used by GetValueAtLapIndex: 0
        // is min, 1 is max, 2 is average.
        this.outputColumnDescriptions = new string[] { "Min value column", "Max value column", "Avg value column" };
        this.outputColumnNameProperties = new string[] { "MinValueColumnName", "MaxValueColumnName", "AverageValueColumnName" };

        InitializeColumnArrays();
    }



    public override string PropertiesHelpTopic
    {
        get { return UltraGauge.Properties.Resources.LapSummaryCalculator_PropertiesHelpTopic; }
    }

    public override string FriendlyName
    {
        get { return UltraGauge.Properties.Resources.LapSummaryCalculator_FriendlyName; }
    }



    public override void CloneFrom(Calculator source)
    {
        base.CloneFrom(source);
    }




    public override void DeSerialize(XPathNavigator node)
    {
        base.DeSerialize(node);
    }


    public override void Serialize(XmlDocument doc, XmlNode parentNode)
    {
        base.Serialize(doc, parentNode);
    }

    public override void Initialize(DataProfile dataProfile)
    {
        base.Initialize(dataProfile);

        // With no laps the arrays are cleared, so GetValueAtLapIndex returns NaN instead of
        // indexing stale results.
        if (dataProfile.LapCount <= 0)
        {
            minValues = null;
            maxValues = null;
            avgValues = null;

            return;
        }

        minValues = new double[dataProfile.LapCount];
        maxValues = new double[dataProfile.LapCount];
        avgValues = new double[dataProfile.LapCount];

        for (int i = 0; i < dataProfile.LapCount; i++)
        {
            // Lap i covers rows from its own offset up to one row before the next lap's offset;
            // offsets 10 and 15 give rows 10 to 14. The last lap also asks for offset i + 1, so
            // the profile must answer for one past the final lap.
            int start = dataProfile.GetLapOffset(i);
            int end = dataProfile.GetLapOffset(i + 1) - 1;
            double sum = 0;

            // NaN seeds make the first row of the lap always replace the min and max, whatever its
            // sign.
            minValues[i] = double.NaN;
            maxValues[i] = double.NaN;

            for (int j = start; j <= end; j++)
            {
                double value = dataProfile.GetDataValueAtRowIndex(j, inputColumnIndices[0]);

                sum += value;

                if (double.IsNaN(minValues[i]) || value < minValues[i])
                {
                    minValues[i] = value;
                }

                if (double.IsNaN(maxValues[i]) || value > maxValues[i])
                {
                    maxValues[i] = value;
                }
            }

            // Divides by the lap's row count, 5 in the example above. A lap with no rows leaves
            // min and max at NaN and gives 0 / 0, also NaN.
            avgValues[i] = sum / (end - start + 1);
        }
    }

    public override Calculator CreateInstance()
    {
        return new LapSummaryCalculator();
    }

    public override double GetCurrentValue(DataProfile dataProfile, int columnIndex)
    {
        // The lap number is used directly as an array index, so it must lie between 0 and LapCount
        // - 1.
        return GetValueAtLapIndex(columnIndex, dataProfile.CurrentLap);
    }

    public override double GetValueAtRowIndex(DataProfile dataProfile, int rowIndex, int columnIndex)
    {
        return GetValueAtLapIndex(columnIndex, dataProfile.GetLapNumberAtRowIndex(rowIndex));
    }


    protected override void GetPropertyGroups(List<UltraGauge.Property.PropertyGroup> propertyGroups)
    {
        base.GetPropertyGroups(propertyGroups);
    }

    private double GetValueAtLapIndex(int columnIndex, int lapIndex)
    {
        if (minValues == null)
        {
            return double.NaN;
        }

        switch (columnIndex)
        {
            case 0:
                return minValues[lapIndex];

            case 1:
                return maxValues[lapIndex];

            case 2:
                return avgValues[lapIndex];

            default:
                // Only the three output columns declared in the constructor are valid.
                throw new Exception("Value for this case must be provided: " + columnIndex);
        }
    }

    public override string XmlNodeName { get { return UltraGauge.Properties.Resources.LapSummaryCalculator_XmlNodeName; } }
    public override string Description { get { return UltraGauge.Properties.Resources.LapSummaryCalculator_Description; } }


    /// <summary>
    /// These properties are the ones named in the constructor's property-name arrays, each reading
    /// or writing one slot of the column-name arrays.
    /// </summary>
    public string InputValueColumnName { get { return this.inputColumnNames[0]; } set { this.inputColumnNames[0] = value; } }
    public string MinValueColumnName { get { return this.outputColumnNames[0]; } set { this.outputColumnNames[0] = value; } }
    public string MaxValueColumnName { get { return this.outputColumnNames[1]; } set { this.outputColumnNames[1] = value; } }
    public string AverageValueColumnName { get { return this.outputColumnNames[2]; } set { this.outputColumnNames[2] = value; } }
}
