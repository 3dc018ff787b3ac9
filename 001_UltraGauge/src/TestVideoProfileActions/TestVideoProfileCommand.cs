/*
 * Automation command that stores one video profile name and, when executed, asks the gauge window
 * to apply it as a test.
 */
using System;
using UltraGauge;

namespace TestVideoProfileActions
{
    internal class TestVideoProfileCommand : Automation.IGaugeCommand, ICloneable
    {
        public void AddParameter(
            string name,
            object value)
        {
            // The parameter name is ignored: any parameter sets the profile name, and the last one
            // wins.
            this.profileName = value.ToString();
        }

        public void Execute(
            UltraGaugeWindow window)
        {
            window.TestSetVideoProfile(this.profileName);
        }

        public bool IsComplete(
            UltraGaugeWindow window)
        {
            return true;
        }

        public string XmlNodeName
        {
            get
            {
                return "setvideoprofile";
            }
        }

        public object Clone()
        {
            TestVideoProfileCommand result = new TestVideoProfileCommand();
            if (this.profileName != null)
            {
                // The name passed here has no effect, since AddParameter ignores it.
                result.AddParameter("profile", this.profileName);
            }
            return result;
        }

        private string profileName;
    }
}
