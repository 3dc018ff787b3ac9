/*
 * Smooths one input column of a data profile over a time window and serves the smoothed values by
 * row. Initialize does all the work up front: for each row it walks backwards, forwards or both
 * along the time column until the configured span is covered, then stores the arithmetic mean or,
 * in Angle mode, the circular mean in degrees. GetCurrentValue and GetValueAtRowIndex only read
 * that precomputed array, so they return 0 until Initialize has run on a profile with at least one
 * row. The mode and direction setters, DeSerialize and CloneFrom update each name together with
 * its index.
 */
#region -- using --

using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

using UltraGauge;
using UltraGauge.Property;

#endregion -- using --

namespace Calculators
{
    class AveragingCalculator : UltraGauge.Calculator
    {
        #region -- constructors --

        public AveragingCalculator ()
        {
            // Window length on each side, in the units of the time column; Initialize clamps it
            // per row to the time available before the first or after the last row.
            parameter = 0.5;
            // Only the name strings are set here; averagingModeIndex and averagingDirectionIndex
            // stay at their default 0, which is the index of Simple and of Backwards And Forwards,
            // so each name and index pair still agrees.
            averagingMode = averagingModes [(int)AveragingMode.Simple];

            averagingDirection = averagingDirections [(int)AveragingDirection.BackwardsAndForwards];

            // One input and one output column; the two NameProperties strings are the exact names
            // of the InputValueColumnName and OutputValueColumnName properties defined below.
            inputColumnDescriptions = new string [] { "input column" };
            inputColumnNameProperties = new string [] { "InputValueColumnName" };
            outputColumnDescriptions = new string [] { "output column" };
            outputColumnNameProperties = new string [] { "OutputValueColumnName" };

            this.InitializeColumnArrays ();
        }
        #endregion -- constructors --

        #region -- PlugIn stuff --

        public override string PropertiesHelpTopic
        {
            get { return UltraGauge.Properties.Resources.AveragingCalculator_PropertiesHelpTopic; }
        }

        public override string FriendlyName
        {
            get { return UltraGauge.Properties.Resources.AveragingCalculator_FriendlyName; }
        }

        #endregion -- PlugIn stuff --

        #region -- cloning and (de)serializing --

        public override void CloneFrom (UltraGauge.Calculator source)
        {
            base.CloneFrom (source);

            // The cast throws InvalidCastException if source is another calculator type; the
            // indices are copied along with the names, so nothing needs recomputing.
            AveragingCalculator ac = (AveragingCalculator)source;

            this.parameter = ac.parameter;
            this.averagingMode = ac.averagingMode;
            this.averagingModeIndex = ac.averagingModeIndex;

            this.averagingDirection = ac.averagingDirection;
            this.averagingDirectionIndex = ac.averagingDirectionIndex;
        }
        public override void DeSerialize (XPathNavigator nav)
        {
            base.DeSerialize (nav);

            parameter = XMLTools.GetRequiredDoubleAttribute (nav, "parameter");

            averagingMode = XMLTools.GetStringAttribute (nav, "mode", averagingModes [(int)AveragingMode.Simple]);
            // Each index is recomputed from the name just read; a name not in the table gives -1,
            // which Initialize treats as Angle mode and as scanning in both directions.
            averagingModeIndex = Array.IndexOf (averagingModes, averagingMode);

            averagingDirection = XMLTools.GetStringAttribute (nav, "direction", averagingDirections [(int)AveragingDirection.BackwardsAndForwards]);
            averagingDirectionIndex = Array.IndexOf (averagingDirections, averagingDirection);
        }

        public override void Serialize (XmlDocument doc, XmlNode node)
        {
            base.Serialize (doc, node);

            // These attribute names must stay identical to the ones read in DeSerialize.
            XMLTools.AddAttribute (doc, node, "parameter", parameter);
            XMLTools.AddAttribute (doc, node, "mode", averagingMode);
            XMLTools.AddAttribute (doc, node, "direction", averagingDirection);
        }

        #endregion -- cloning and (de)serializing --

        #region -- initialize --

        public override void Initialize (UltraGauge.DataProfile nprofile)
        {
            base.Initialize (nprofile);

            // Cleared first so that a profile with no rows leaves the calculator answering 0
            // rather than serving values from an earlier profile.
            data_values = null;

            // validate
            if (nprofile.RowCount < 1)
            {
                return;
            }

            // create the data array
            data_values = new double [nprofile.RowCount];

            // produce the values
            double firstTimestamp = nprofile.GetDataValueAtRowIndex (0, nprofile.TimeColumnIndex);
            // The first and last timestamps bound the window, so neither scan runs past the ends
            // of the profile.
            double lastTimestamp = nprofile.GetDataValueAtRowIndex (nprofile.RowCount - 1, nprofile.TimeColumnIndex);

            // precalc this
            double deg2rad = Math.PI / 180d;
            // Angle mode treats each input value as degrees.
            double rad2deg = 180d / Math.PI;

            // Example with times 0,1,2,3,4, parameter 1.5, both directions and row i=2: the
            // backward scan adds rows 2 and 1, the forward scan skips row 2 and adds row 3, so the
            // output is the mean of rows 1 to 3.
            for (int i = 0; i < nprofile.RowCount; i++)
            {
                // sum and sampleCount serve Simple mode; sumcos and sumsin accumulate unit-vector
                // components for Angle mode.
                double sum = 0;
                int sampleCount = 0;
                double sumcos = 0;
                double sumsin = 0;

                // examine the samples before us, stopping if we meet the diration
                int ind = i;
                double elapsedSeconds = 0;
                // Stays false when the backward limit is 0 or less, as on the first row, which
                // leaves the forward scan to count row i itself.
                bool currentAdded = false;
                // Runs for Backwards, Backwards And Forwards, and any unrecognized direction
                // index.
                if (averagingDirectionIndex != (int)AveragingDirection.Forwards)
                {
                    // never look back past the first sample
                    double backLimit = Math.Min (nprofile.GetDataValueAtRowIndex (i, nprofile.TimeColumnIndex) - firstTimestamp, parameter);
                    // The current row is added before any time has elapsed, so the forward
                    // scan does not add it again.
                    while (elapsedSeconds < backLimit)
                    {
                        // average the sample into place
                        if (averagingModeIndex == (int)AveragingMode.Simple)
                        {
                            sum += nprofile.GetDataValueAtRowIndex (ind, inputColumnIndices [0]);
                            sampleCount++;
                        }
                        else
                        {
                            double val = nprofile.GetDataValueAtRowIndex (ind, inputColumnIndices [0]);
                            // Summing sine and cosine components instead of raw values makes 350
                            // and 10 average to 0 rather than 180.
                            sumcos += Math.Cos (val * deg2rad);
                            sumsin += Math.Sin (val * deg2rad);
                        }

                        currentAdded = true;

                        // validate
                        if (ind == 0)
                        {
                            // Row 0 has no older neighbour to measure a gap to.
                            break;
                        }

                        // add in the seconds that separates us from our newest neighbor
                        double secondsSep = nprofile.GetDataValueAtRowIndex (ind, nprofile.TimeColumnIndex) - nprofile.GetDataValueAtRowIndex (ind - 1, nprofile.TimeColumnIndex);
                        // A row is added only while its time distance from row i is still below
                        // backLimit; the gap to the next older row is added first and the loop
                        // test then decides whether that row is counted.
                        elapsedSeconds += secondsSep;

                        // move our index
                        ind--;
                    }
                }

                // examine the samples after us, stopping if we meet the diration
                if (averagingDirectionIndex != (int)AveragingDirection.Backwards)
                {
                    // never look ahead past the last sample
                    double forwardLimit = Math.Min (lastTimestamp - nprofile.GetDataValueAtRowIndex (i, nprofile.TimeColumnIndex), parameter);
                    // Restarts at row i with a fresh elapsed count, independent of how far the
                    // backward scan went.
                    ind = i;
                    elapsedSeconds = 0;
                    // On the last row forwardLimit is 0, so nothing ahead of it is added.
                    while (elapsedSeconds < forwardLimit)
                    {
                        // average the sample into place
                        if (ind == i && currentAdded)
                        {
                            // the backward scan already added the current row
                        }
                        else if (averagingModeIndex == (int)AveragingMode.Simple)
                        {
                            sum += nprofile.GetDataValueAtRowIndex (ind, inputColumnIndices [0]);
                            sampleCount++;
                        }
                        else
                        {
                            double val = nprofile.GetDataValueAtRowIndex (ind, inputColumnIndices [0]);
                            sumcos += Math.Cos (val * deg2rad);
                            sumsin += Math.Sin (val * deg2rad);
                        }

                        // validate
                        if (ind == nprofile.RowCount - 2)
                        {
                            // Stopping after row RowCount - 2 keeps ind + 1 below a valid row
                            // index.
                            break;
                        }

                        // add in the seconds by which we're separated from the current oldest
                        double secondsSeparation = nprofile.GetDataValueAtRowIndex (ind + 1, nprofile.TimeColumnIndex) - nprofile.GetDataValueAtRowIndex (ind, nprofile.TimeColumnIndex);
                        elapsedSeconds += secondsSeparation;

                        // move our index
                        ind++;
                    }
                }

                // finally
                if (averagingModeIndex == (int)AveragingMode.Simple)
                {
                    // validate sample count
                    if (sampleCount == 0)
                    {
                        // No sample was counted, which happens when both limits are 0 or less, for
                        // example with a parameter of 0 or less or a one-row profile; the input
                        // value then passes through unchanged.
                        data_values [i] = nprofile.GetDataValueAtRowIndex (i, inputColumnIndices [0]);    // don't change it
                    }
                    else
                    {
                        data_values [i] = sum / sampleCount;
                    }
                }
                else
                {
                    // Atan2 returns -180 to 180 degrees, so negative results are shifted into 0 to
                    // 360, for example -30 becomes 330; with no samples both sums are 0 and the
                    // result is 0.
                    data_values [i] = Math.Atan2 (sumsin, sumcos) * rad2deg;
                    if (data_values [i] < 0 )
                    {
                        data_values [i] += 360;
                    }
                }
            }
        }

        #endregion -- initialize --

        #region -- data handling --

        public override UltraGauge.Calculator CreateInstance ()
        {
            return new AveragingCalculator ();
        }
        /// <summary>
        /// Reads the value precomputed for the profile's current row, which must lie within the row
        /// count used by the last Initialize.
        /// </summary>
        public override double GetCurrentValue (UltraGauge.DataProfile profile, int calculatorIndex)
        {
            // validate
            if (data_values == null)
            {
                return 0;
            }

            // all done
            return data_values [profile.CurrentRow];
        }
        /// <summary>
        /// Same lookup for an explicit row; calculatorIndex plays no part in the result.
        /// </summary>
        public override double GetValueAtRowIndex (UltraGauge.DataProfile profile, int row, int calculatorIndex)
        {
            // validate
            if (data_values == null)
            {
                return 0;
            }

            // all done
            return data_values [row];
        }

        #endregion --  data handling --

        #region -- properties --

        /// <summary>
        /// Adds one Calculator group whose entries name the AveragingModeString,
        /// AveragingDirectionString and Parameter properties; the mode and direction choices come
        /// straight from the static name tables.
        /// </summary>
        protected override void GetPropertyGroups (List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups (propertyGroups);

            PropertyGroup GeneralPropGroup = new PropertyGroup ("Calculator");
            propertyGroups.Add (GeneralPropGroup);

            GeneralPropGroup.Properties.Add (new StringsProperty (
                "AveragingModeString",
                "Averaging Mode",
                averagingModes,
                false));
            GeneralPropGroup.Properties.Add (new StringsProperty (
                "AveragingDirectionString",
                "Averaging Direction",
                averagingDirections,
                false));
            GeneralPropGroup.Properties.Add (new DoubleProperty (
                "Parameter",
                "Parameter",
                Single.MinValue,
                Single.MaxValue,
                1.0));
        }

        #endregion -- properties --

        #region -- xml node stuff --

        public override string XmlNodeName
        {
            get { return UltraGauge.Properties.Resources.AveragingCalculator_XmlNodeName; }
        }
        public override string Description
        {
            get { return UltraGauge.Properties.Resources.AveragingCalculator_Description; }
        }

        #endregion -- xml node stuff --

        #region -- misc public stuff --

        public string InputValueColumnName
        {
            get { return inputColumnNames [0]; }

            set { inputColumnNames [0] = value; }
        }
        public string OutputValueColumnName
        {
            get { return outputColumnNames [0]; }

            set { outputColumnNames [0] = value; }
        }
        /// <summary>
        /// Setting the name also refreshes its index; an unknown name gives -1, which Initialize
        /// handles as Angle mode.
        /// </summary>
        public string AveragingModeString
        {
            get { return averagingMode; }

            set
            {
                averagingMode = value;
                averagingModeIndex = Array.IndexOf (averagingModes, averagingMode);
            }
        }
        /// <summary>
        /// Setting the name also refreshes its index; an unknown name gives -1, which makes
        /// Initialize scan in both directions.
        /// </summary>
        public string AveragingDirectionString
        {
            get { return averagingDirection; }

            set
            {
                averagingDirection = value;
                averagingDirectionIndex = Array.IndexOf (averagingDirections, averagingDirection);
            }
        }
        /// <summary>
        /// A change affects results only at the next Initialize, because all values are precomputed
        /// there; the same holds for mode and direction.
        /// </summary>
        public double Parameter
        {
            get { return parameter; }

            set { parameter = value; }
        }
        /// <summary>
        /// Member order must match averagingModes, since the int values of these members index that
        /// array and are compared with averagingModeIndex.
        /// </summary>
        public enum AveragingMode
        {
            Simple,
            Angle
        }
        /// <summary>
        /// Member order must match averagingDirections for the same reason.
        /// </summary>
        public enum AveragingDirection
        {
            BackwardsAndForwards,
            Backwards,
            Forwards
        }
        #endregion -- misc public stuff --

        #region -- variables --

        const string PROPERTY_GROUP_NAME = "parameter";
        const string PropertyName_Mode = "mode";
        const string PropertyName_Direction = "direction";

        static string [] averagingModes = { "Simple", "Angle" };
        static string [] averagingDirections = { "Backwards And Forwards", "Backwards", "Forwards" };

        /// <summary>
        /// Holds one smoothed value per profile row, filled by Initialize; it is null before
        /// Initialize or when the profile has no rows.
        /// </summary>
        double[] data_values;

        double parameter;
        string averagingMode;
        int averagingModeIndex;
        string averagingDirection;
        int averagingDirectionIndex;
        #endregion -- variables --
    }
}
