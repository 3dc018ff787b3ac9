using System.Xml;
using UltraGauge;
using FileVersions;

namespace PluginHost
{
	/// <summary>
	/// Upgrades a gauge file from version 1 to version 2. Version 2 requires the gauge's size, which a
	/// version 1 file may lack; a missing width or height gets the default gauge size.
	/// </summary>
	class CorePlugin : FileVersion
	{
		private const string TAG_GAUGE = "Gauge";
		private const string ATTR_VERSION = "version";
		private const string ATTR_WIDTH = "width";
		private const string ATTR_HEIGHT = "height";

		public override void Upgrade(string fileName, string outFile, bool versionOnly)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(fileName);
			XmlElement gaugeNode = (XmlElement)XMLTools.GetFirstChildXmlNode(doc, TAG_GAUGE);

			XMLTools.AddAttribute(doc, gaugeNode, ATTR_VERSION, "2");
			if (!versionOnly)
			{
				if (!gaugeNode.HasAttribute(ATTR_WIDTH))
				{
					XMLTools.AddAttribute(doc, gaugeNode, ATTR_WIDTH, Gauge.DEFAULT_GAUGE_WIDTH);
				}
				if (!gaugeNode.HasAttribute(ATTR_HEIGHT))
				{
					XMLTools.AddAttribute(doc, gaugeNode, ATTR_HEIGHT, Gauge.DEFAULT_GAUGE_HEIGHT);
				}
			}
			doc.Save(outFile);
		}
	}
}
