using System;
using System.Linq;

using System.Drawing;
using System.Windows.Media.Effects;

using System.Xml;
using System.Xml.XPath;



namespace UltraGauge
{
	/// <summary>
	/// The AnalogTickSettings class encapsulate the settings for an analog tick.
	/// For major ticks there are two lengths, an exterior and interior length,the
	/// interior being added to the radius, and the exterior being subtracted.
	/// For minor ticks (and others) there is only a normal length, added to the
	/// radius, or subtracted from it, depending upon the ending ratio and the isRadiusInner
	/// flag.
	/// </summary>
	public class AnalogTickSettings : IDisposable, ICloneable
	{
		/// <summary>Initialize an AnalogTickSettings instance to hard-coded defaults.</summary>
		public AnalogTickSettings()
		{
			// -1 marks unit and length as not yet set until DeSerialize or SetToDefaults runs;
			// penSettings is null until then, so Serialize, Configure, Resize and Clone would
			// throw.
			unit = -1;
			length = -1;
		}

		/// <summary>Initialize an AnalogTickSettings instance by reading from a tickNode.</summary>
		/// <param name="componentNode">The XML node of the tick component.</param>
		/// <param name="prefix">The prefix to use when searching for attributes.</param>
		public AnalogTickSettings(XPathNavigator componentNode, string prefix)
		{
			unit = -1;
			length = -1;
			DeSerialize(componentNode, prefix);
		}

		/// <summary>Finalize the instance.</summary>
		~AnalogTickSettings()
		{
			// The finalizer passes false so the pen, a managed object that may already be
			// finalized, is not touched.
			Dispose(false);
		}

		/// <summary>Dispose the instance.</summary>
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>Dispose the instance.</summary>
		/// <param name="disposing">flag to reflect whether we're called from Dispose, or the finalizer.</param>
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (penSettings != null)
					{
						penSettings.Dispose();
					}
				}
				disposed = true;
			}
		}

		/// <summary>Initialize an instance by deserializing it from the tickNode.</summary>
		/// <param name="componentNode">The tick component node.</param>
		/// <param name="prefix">The prefix to use when searching for attributes.</param>
		public void DeSerialize(XPathNavigator componentNode, string prefix)
		{
			// Attribute names are the prefix plus a fixed suffix, so several tick kinds can be
			// stored on one component node under different prefixes.
			unit = XMLTools.GetRequiredDoubleAttribute(componentNode, prefix + TICK_UNIT_ATTRIBUTE);
			length = XMLTools.GetRequiredFloatAttribute(componentNode, prefix + TICK_LENGTH_ATTRIBUTE);
			penSettings = new PenSettings(componentNode, prefix + TICK_PEN_PREFIX);
		}

		/// <summary>Serialize this instance from the componentNode.</summary>
		/// <param name="xmlDoc">The XML document.</param>
		/// <param name="componentNode">The tick component node.</param>
		/// <param name="prefix">The prefix to use when adding attributes.</param>
		public void Serialize(XmlDocument xmlDoc, XmlNode componentNode, string prefix)
		{
			XMLTools.AddAttribute(xmlDoc, componentNode, prefix + TICK_UNIT_ATTRIBUTE, unit);
			XMLTools.AddAttribute(xmlDoc, componentNode, prefix + TICK_LENGTH_ATTRIBUTE, length);
			penSettings.Serialize(xmlDoc, componentNode, prefix + TICK_PEN_PREFIX);
		}

		/// <summary>Configure the pen for the tick.</summary>
		/// <param name="transparency">The pen transparency.</param>
		public void Configure(float transparency)
		{
			penSettings.Configure(transparency);
		}

		/// <summary>Sets the settings for a tick to also accommodate a new unit.</summary>
		/// <param name="unit">The unit (in radians).</param>
		/// <param name="length">The length of the tick.</param>
		/// <param name="width">The width of the tick.</param>
		/// <param name="transparency">The transparency of the tick.</param>
		/// <param name="red">The red component (0-255).</param>
		/// <param name="green">The green component (0-255).</param>
		/// <param name="blue">The blue component (0-255).</param>
		public void SetToDefaults(float unit, float length, float width, float transparency, int red, int green, int blue)
		{
			this.unit = unit;
			this.length = length;
			// Any previous PenSettings is replaced without being disposed.
			penSettings = new PenSettings();
			penSettings.SetToDefaults(width, transparency, red, green, blue);
		}

		/// <summary>Sets the settings for a tick to also accommodate a new unit.</summary>
		/// <param name="unit">The unit (in radians).</param>
		/// <param name="length">The length of the tick.</param>
		/// <param name="width">The width of the tick.</param>
		/// <param name="color">The Color of the tick.</param>
		public void SetToDefaults(float unit, float length, float width, Color color)
		{
			this.unit = unit;
			this.length = length;
			penSettings = new PenSettings();
			penSettings.SetToDefaults(width, color);
		}

		/// <summary>Adjust the length and line width, by the passed ratio.</summary>
		/// <param name="deltaCombinedRatio">The ration to adjust.</param>
		public void Resize(double deltaCombinedRatio)
		{
			// Keeps the length positive when scaling down, for example 2 * 0.0000001 gives
			// 0.000001 instead of 0.0000002 or zero.
			length = (float)Math.Max(.000001f, length * deltaCombinedRatio);
			penSettings.Resize(deltaCombinedRatio);
		}

		/// <summary>Clone the instance.</summary>
		/// <returns>The cloned instance.</returns>
		public object Clone()
		{
			AnalogTickSettings newAnalogTickSettings = new AnalogTickSettings();
			newAnalogTickSettings.unit = unit;
			newAnalogTickSettings.length = length;
			// The pen settings are cloned rather than shared, so disposing either instance leaves
			// the other's pen usable.
			newAnalogTickSettings.penSettings = (PenSettings)penSettings.Clone();

			return newAnalogTickSettings;
		}

		/// <summary>Gets/sets the size of the unit (in degrees) for the tick.</summary>
		public double Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		/// <summary>Gets/sets the length of the tick.</summary>
		public float Length
		{
			get { return length; }
			set { length = value; }
		}

		/// <summary>Gets the tick pen settings.</summary>
		public PenSettings PenSettings
		{
			get { return penSettings; }
		}

		/// <summary>Gets the tick pen.</summary>
		public Pen Pen
		{
			get { return penSettings.Pen; }
		}


		const string TICK_UNIT_ATTRIBUTE = "TickUnit";
		const string TICK_LENGTH_ATTRIBUTE = "TickLength";
		const string TICK_PEN_PREFIX = "Tick";

		bool disposed;
		double unit; // unit
		float length; // length
		PenSettings penSettings;
	}
}
