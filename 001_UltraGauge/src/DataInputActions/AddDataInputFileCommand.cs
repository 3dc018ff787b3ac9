/*
 * Parses named parameters into a file name and a data profile, then on Execute hands both to the
 * gauge window's data input routine as one automation step.
 */
using System;
using UltraGauge;

namespace DataInputActions
{
    internal class AddDataInputFileCommand : Automation.IGaugeCommand, ICloneable
    {
        public void AddParameter(string name, object value)
        {
            // Only "file" and "profile" are recognized; other names are ignored, and a repeated
            // name overwrites the earlier value.
            if (name == "file")
            {
                this.fileName = value.ToString();
            }
            else if (name == "profile")
            {
                string profileName = value.ToString();
                // The profile name is resolved through the shared profile manager and wrapped in a
                // new DataProfile owned by this command.
                this.profile = new DataProfile(DataProfileManager.Singleton.GetProfile(profileName));
            }
        }

        public void Execute(UltraGaugeWindow window)
        {
            window.AddDataInputFile(this.fileName, this.profile);
        }

        public bool IsComplete(UltraGaugeWindow window)
        {
            return true;
        }

        public string XmlNodeName
        {
            get
            {
                return "setinputfile";
            }
        }

        public object Clone()
        {
            AddDataInputFileCommand result = new AddDataInputFileCommand();
            // Clone replays each set field through AddParameter, so unset fields stay null in the
            // copy.
            if (this.fileName != null)
            {
                result.AddParameter("file", this.fileName);
            }
            if (this.profile != null)
            {
                result.AddParameter("profile", this.profile);
            }
            return result;
        }

        private string fileName;
        private DataProfile profile;
    }
}
