/*
 * Turns a version 2 gauge file into version 3 by loading the XML, writing version 3 on the Gauge
 * node and saving the result to outFile. When versionOnly is false it also rewrites the sync flags
 * and fills in the missing input flags before saving.
 */
using System.Xml;
using UltraGauge;
using FileVersions;

namespace PluginHost
{
	/// <summary>
	/// Upgrades a gauge file from version 2 to version 3. A needle's single syncWithParent flag
	/// becomes the separate value-range and angle-range flags, and each gauge input gets the
	/// fastest-lap flag, off.
	/// </summary>
	class ToolsPlugin : FileVersion
	{
		private const string TAG_GAUGE = "Gauge";
		private const string ATTR_VERSION = "version";
		private const string SYNC_WITH_PARENT = "syncWithParent";
		private const string SYNC_VALUE_RANGE_WITH_PARENT = "syncValueRangeWithParent";
		private const string SYNC_ANGLE_RANGE_WITH_PARENT = "syncAngleRangeWithParent";
		private const string GAUGE_INPUTS = "Inputs/Input";
		private const string ATTR_FROM_FASTEST_LAP_SAME_POS = "fromFastestLapSamePos";

		public override void Upgrade(string fileName, string outFile, bool versionOnly)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(fileName);
			XmlElement gaugeNode = (XmlElement)XMLTools.GetFirstChildXmlNode(doc, TAG_GAUGE);

			XMLTools.AddAttribute(doc, gaugeNode, ATTR_VERSION, "3");
			if (!versionOnly)
			{
				// The XPath starts with //, so it matches elements anywhere in the document, not
				// only under gaugeNode. Both new flags take the old flag's text unchanged.
				foreach (XmlElement component in gaugeNode.SelectNodes("//*[@" + SYNC_WITH_PARENT + "]"))
				{
					string sync = component.GetAttribute(SYNC_WITH_PARENT);
					component.RemoveAttribute(SYNC_WITH_PARENT);
					XMLTools.AddAttribute(doc, component, SYNC_VALUE_RANGE_WITH_PARENT, sync);
					XMLTools.AddAttribute(doc, component, SYNC_ANGLE_RANGE_WITH_PARENT, sync);
				}

				// This path is relative, so it reaches only Input elements under Inputs directly
				// below gaugeNode. An input that already has the flag keeps its value.
				foreach (XmlElement input in gaugeNode.SelectNodes(GAUGE_INPUTS))
				{
					if (!input.HasAttribute(ATTR_FROM_FASTEST_LAP_SAME_POS))
					{
						XMLTools.AddAttribute(doc, input, ATTR_FROM_FASTEST_LAP_SAME_POS, false);
					}
				}
			}
			doc.Save(outFile);
		}
	}
}
