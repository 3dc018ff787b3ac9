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
        private readonly string nodeName;

        public ComponentModel2() : this("ComponentSettings")
        {
        }

        /// <summary>A section of the same kind under another element name.</summary>
        protected ComponentModel2(string nodeName)
        {
            this.nodeName = nodeName;
        }

        public void LoadFromXml(XPathNavigator parent)
        {
            // Nothing is stored in the section, so there is nothing to read from it.
        }

        public void SaveToXml(XmlDocument document, XmlNode parent)
        {
            UltraGauge.XMLTools.AddSubNode(document, parent, nodeName);
        }

        public void Reset()
        {
            // No values to restore.
        }
    }
}
