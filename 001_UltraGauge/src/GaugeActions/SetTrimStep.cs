using System;
using System.Collections.Generic;

using UltraGauge;
using Automation;

namespace GaugeActions
{
  /// <summary>
  /// SetTrimStep is an internal command that does not appear in the user interface and is used
  /// to set the trim start and end times of the gauge window while testing.
  /// </summary>
  internal class SetTrimStep : IGaugeCommand, ICloneable
  {
      #region Private Variables

    private Dictionary<string, double> parameters;

    #endregion

    #region Constructors

    public SetTrimStep()
    {
        this.parameters = new Dictionary<string, double>();
        this.parameters.Add("trimStartTime", 0.0);
        this.parameters.Add("trimEndTime", -1.0);
    }

    #endregion

    #region Methods

    public void AddParameter(string name, object value)
    {
        // Any name is accepted and the value is converted to double, so a value that cannot be
        // converted throws here. Names other than the two trim keys are stored but never read.
        this.parameters[name] = Convert.ToDouble(value);
    }

    public void Execute(UltraGaugeWindow window)
    {
        // Both keys always exist because the constructor seeds them (a negative end trims to the
        // end of the video), so this lookup cannot miss.
        window.TestSetTrim(this.parameters["trimStartTime"], this.parameters["trimEndTime"]);
    }

    public bool IsComplete(UltraGaugeWindow window)
    {
        // Trimming counts as finished as soon as Execute returns, so the script moves straight on
        // to the next step.
        return true;
    }

    #endregion

    #region Properties

    public string XmlNodeName
    {
        get { return "rKBldqksRFXc83WwI4d"; }
    }

    #endregion

    #region ICloneable Members

    public object Clone()
    {
        SetTrimStep clone = new SetTrimStep();

        if (this.parameters != null)
        {
            clone.parameters["trimStartTime"] = this.parameters["trimStartTime"];
            clone.parameters["trimEndTime"] = this.parameters["trimEndTime"];
        }

        return clone;
    }

    #endregion
  }
}
