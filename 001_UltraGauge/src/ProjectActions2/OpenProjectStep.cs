using System;

using UltraGauge;
using Automation;

namespace ProjectActions2
{
  /// <summary>
  /// OpenProjectStep is an internal command that does not appear in the user interface and is used
  /// to open a project file while testing.  It is complete once the project's media is loaded.
  /// </summary>
  internal class OpenProjectStep : IGaugeCommand, ICloneable
  {
      #region Private Variables

    private string projectName;

    #endregion

    #region Constructors

    public OpenProjectStep()
    {
    }

    #endregion

    #region Methods

    public void AddParameter(string name, object value)
    {
        // The name argument is ignored, so whatever value is passed last becomes the project name.
        // A null value throws here.
        this.projectName = value.ToString();
    }

    public void Execute(UltraGaugeWindow window)
    {
        window.OpenProject(this.projectName);
    }

    public bool IsComplete(UltraGaugeWindow window)
    {
        // The step stays pending until the window reports its media loaded, not merely when
        // OpenProject returns.
        return window.MediaIsLoaded;
    }

    #endregion

    #region Properties

    public string XmlNodeName
    {
        get { return "rKBldqkxRFWB83dxI4e"; }
    }

    #endregion

    #region ICloneable Members

    public object Clone()
    {
        OpenProjectStep clone = new OpenProjectStep();

        if (this.projectName != null)
        {
            // Passing null as the name works only because AddParameter ignores the name.
            clone.AddParameter(null, this.projectName);
        }

        return clone;
    }

    #endregion
  }
}
