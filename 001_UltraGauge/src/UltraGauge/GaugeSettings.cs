using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Xml;
using System.Xml.XPath;




namespace UltraGauge
{
	/// <summary>
	/// GaugeSettings class encapsulates a gauge's settings within a project.
	/// In particular it stores it's name (which refers to a Gauge defined
	/// in a library), and it's InputMapping list, which configures how this
	/// instance of the gauge has been hooked up to present data from from
	/// specific data columns.
	/// </summary>
	public class GaugeSettings
	{
		string gaugeName; // Name
		float transparency; // Transparency
		float x; // X
		float y; // Y

		Dictionary<string, InputMapping> inputMappings; // InputMappings

		/// <summary>
		/// Construct a default GaugeSettings instance.
		/// </summary>
		public GaugeSettings()
		{
			// Each constructor sets transparency to 1 itself because no constructor chains to
			// another.
			transparency = 1;
			inputMappings = new Dictionary<string, InputMapping>();
		}

		/// <summary>
		/// Construct a GaugeSettings instance, specifying the gauge name.
		/// </summary>
		public GaugeSettings(string gaugeName)
		{
			transparency = 1;
			inputMappings = new Dictionary<string, InputMapping>();
			this.gaugeName = gaugeName;
		}

		/// <summary>
		/// Construct a new GaugeSettings instance, initializing it's values
		/// from an existing GaugeSettings instance.
		/// </summary>
		/// <param name="other">The GaugeSettings instance on which the new
		/// instance is based.</param>
		public GaugeSettings(GaugeSettings other)
		{
			// The default is set and then overwritten by the copy; the mappings are copied as new
			// InputMapping instances so editing the copy leaves the original unchanged.
			transparency = 1;
			inputMappings = new Dictionary<string, InputMapping>();
			gaugeName = other.gaugeName;
			transparency = other.transparency;
			x = other.x;
			y = other.y;
			foreach (KeyValuePair<string, InputMapping> pair in other.inputMappings)
			{
				inputMappings.Add(pair.Key, new InputMapping(pair.Value));
			}
		}

		/// <summary>
		/// Construct a new instance, initializing it's values by deserializing
		/// it from an xsi:tree XML gauge node.
		/// </summary>
		/// <param name="gaugeNode">The XML node for the gauge.</param>
		/// <param name="template">A flag indicating whether to create an instance
		/// or a template.</param>
		public GaugeSettings(XPathNavigator gaugeNode, bool template)
		{
			transparency = 1;
			inputMappings = new Dictionary<string, InputMapping>();
			// The dictionary must exist before DeSerialize, which adds to it rather than replacing
			// it.
			DeSerialize(gaugeNode, template);
		}

		/// <summary>
		/// Initialize the instance by deserailzing it from an xsi:tree XML gauge node.
		/// </summary>
		/// <param name="gaugeNode">The XML node for the gauge.</param>
		/// <param name="template">A flag indicating whether to create an instance
		/// or a template.</param>
		public void DeSerialize(XPathNavigator gaugeNode, bool template)
		{
			gaugeName = XMLTools.GetRequiredStringAttribute(gaugeNode, NAME_ATTRIBUTE);
			transparency = XMLTools.GetRequiredFloatAttribute(gaugeNode, TRANSPARENCY_ATTRIBUTE);
			x = XMLTools.GetRequiredFloatAttribute(gaugeNode, X_ATTRIBUTE);
			y = XMLTools.GetRequiredFloatAttribute(gaugeNode, Y_ATTRIBUTE);

			// Template nodes carry only the input name and the fastest-lap flag; data file index
			// and column are read only for project instances.
			XPathNodeIterator iterator = gaugeNode.Select(INPUT_MAPPING_NODE_NAME);
			while (iterator.MoveNext())
			{
				XPathNavigator mappingNode = iterator.Current;
				InputMapping mapping = new InputMapping();
				mapping.GaugeInput = XMLTools.GetRequiredStringAttribute(mappingNode, GAUGE_INPUT_ATTRIBUTE);
				mapping.FromFastestLapSamePos = XMLTools.GetBoolAttribute(mappingNode, FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE, false).Value;
				if (!template)
				{
					mapping.DataFileIndex = XMLTools.GetRequiredInt32Attribute(mappingNode, DATA_FILE_INDEX_ATTRIBUTE);
					mapping.DataColumn = XMLTools.GetRequiredStringAttribute(mappingNode, DATA_COLUMN_ATTRIBUTE);
				}
				// Add throws on a duplicate gaugeInput, so a file that repeats an input name fails
				// to load.
				inputMappings.Add(mapping.GaugeInput, mapping);
			}
		}

		/// <summary>
		/// Serialize a Gauge Settings instance to an XML node, useful for persisting
		/// to .gpvw and .gptw files.
		/// </summary>
		/// <param name="xmlDoc">The XML document, used to serialize the GaugeSettings instance.</param>
		/// <param name="parentElement">The parent XML element node.</param>
		/// <param name="template">A flag indicating whether to create an instance or tempate
		/// XML node.</param>
		public void Serialize(XmlDocument xmlDoc, XmlElement parentElement, bool template)
		{
			XmlElement gaugeNode = XMLTools.AddSubNode(xmlDoc, parentElement, GAUGE_NODE_NAME);

			XMLTools.AddAttribute(xmlDoc, gaugeNode, NAME_ATTRIBUTE, gaugeName);
			XMLTools.AddAttribute(xmlDoc, gaugeNode, TRANSPARENCY_ATTRIBUTE, transparency);
			XMLTools.AddAttribute(xmlDoc, gaugeNode, X_ATTRIBUTE, x);
			XMLTools.AddAttribute(xmlDoc, gaugeNode, Y_ATTRIBUTE, y);

			foreach (KeyValuePair<string, InputMapping> pair in inputMappings)
			{
				InputMapping mapping = pair.Value;

				XmlElement mappingNode = XMLTools.AddSubNode(xmlDoc, gaugeNode, INPUT_MAPPING_NODE_NAME);
				XMLTools.AddAttribute(xmlDoc, mappingNode, GAUGE_INPUT_ATTRIBUTE,
					mapping.GaugeInput);
				XMLTools.AddAttribute(xmlDoc, mappingNode, FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE, mapping.FromFastestLapSamePos);
				// Templates leave out the data binding so they can be reused with different data
				// files, which matches what DeSerialize expects.
				if (!template)
				{
					XMLTools.AddAttribute(xmlDoc, mappingNode, DATA_FILE_INDEX_ATTRIBUTE, mapping.DataFileIndex);
					XMLTools.AddAttribute(xmlDoc, mappingNode, DATA_COLUMN_ATTRIBUTE, mapping.DataColumn);
				}
			}
		}

		/// <summary>Instantiate a gauge that has been set for use by this project
		/// (assuming it has been configured).  If there are no data bindings
		/// (i.e. if this is a template model), then None will be passed in.
		/// </summary>
		/// <param name="dataLogger">The active list of DataLog instances.</param>
		/// <returns>The configured gauge instance.</returns>
		public Gauge GetConfiguredGauge(IList<DataProfile> dataLogger)
		{
			/// Instantiate a new instance of the gauge.
			Gauge gauge = GaugeManager.Singleton.GetProjectGauge(gaugeName);

			if (gauge == null)
			{
				/// This happens when a Gauge has been deleted from a Gauge Library, but it's still being
				/// used by a project.
				return null;
			}

			/// Create a transfer of the InputMapping instances.  This allows us to deserialize
			/// gauges from old standalone gauge libraries which had a different list of inputs
			/// than the later project-global gauge library.  Note that there are some risks here
			/// because we may have something that is equivalent, but it's literally named differently
			/// (ie. OilPressure vs. OilPress)
			Dictionary<string, InputMapping> xferMapping = inputMappings;
			// Replaces the mapping set with one keyed exactly on the gauge's current inputs; saved
			// mappings for inputs the gauge no longer has are dropped, and new inputs get an
			// unbound mapping with file index -1.
			inputMappings = new Dictionary<string, InputMapping>();
			
			/// Copy all the inputs from the gauge, preserving any transferred settings.
			foreach (Input input in gauge.Inputs)
			{
				// The match is by exact name, so a renamed input loses its earlier binding.
				inputMappings[input.Name] = xferMapping.ContainsKey(input.Name) ?
					xferMapping[input.Name] : new InputMapping(input.Name, -1, null, input.FromFastestLapSamePos);
			}

			/// Now configure the gauge for the specified project settings.
			gauge.Configure(this, dataLogger);
	
			return gauge;
		}

		/// <summary>Returns the InputMapping for the specified gauge input.</summary>
		/// <param name="gaugeInput">The name iff the gauge input.</param>
		/// <returns>The InputMapping for the specified gauge input.</returns>
		public InputMapping GetInputMapping(string gaugeInput)
		{
			// A missing input is reported as null with a trace line instead of an exception, so
			// callers must check for null.
			try
			{
				return inputMappings[gaugeInput];
			}
			catch (KeyNotFoundException)
			{
				Trace.WriteLine("GaugeSettings.GetInputMapping: Gauge does not have an input named " +
					gaugeInput + ". Project out of sync with gauge.");
				return null;
			}
		}

		/// <summary>Gets/sets the name of the gauge.</summary>
		public string GaugeName
		{
			get { return gaugeName; }
			set { gaugeName = value; }
		}

		/// <summary>Gets/sets the transparency factor.</summary>
		public float Transparency
		{
			get { return transparency; }
			set { transparency = value; }
		}

		/// <summary>Gets/sets the x coordinate.</summary>
		public float X
		{
			get { return x; }
			set { x = value; }
		}

		/// <summary>Gets/sets the y coordinate.</summary>
		public float Y
		{
			get { return y; }
			set { y = value; }
		}

		/// <summary>Gets the input mappings dictionary.</summary>
		public Dictionary<string, InputMapping> InputMappings
		{
			get { return inputMappings; }
		}


		/// <summary>The gauge node XML node name.</summary>
		public const string GAUGE_NODE_NAME = "Gauge";
		private const string NAME_ATTRIBUTE = "name";
		private const string TRANSPARENCY_ATTRIBUTE = "transparency";
		private const string X_ATTRIBUTE = "x";
		private const string Y_ATTRIBUTE = "y";
		private const string INPUT_MAPPING_NODE_NAME = "InputMapping";
		private const string GAUGE_INPUT_ATTRIBUTE = "gaugeInput";
		private const string DATA_FILE_INDEX_ATTRIBUTE = "dataFileIndex";
		private const string DATA_COLUMN_ATTRIBUTE = "dataColumn";
		private const string FROM_FASTEST_LAP_SAME_POS_ATTRIBUTE = "fromFastestLapSamePos";
	}
}
