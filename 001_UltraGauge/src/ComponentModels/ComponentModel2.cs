using System.Xml;
using System.Xml.XPath;

namespace ComponentModels
{
    /// <summary>
    /// The component section of the settings file. It holds no values yet, so it writes an empty
    /// element and loads whether or not that element is there.
    /// </summary>
    internal class ComponentModel2
    {
        private const string NodeName = "ComponentSettings";

        public void LoadFromXml(XPathNavigator parent)
        {
            // Nothing is stored in the section, so there is nothing to read from it.
        }

        public void SaveToXml(XmlDocument document, XmlNode parent)
        {
            UltraGauge.XMLTools.AddSubNode(document, parent, NodeName);
        }

        public void Reset()
        {
            // No values to restore.
        }
    }
}
