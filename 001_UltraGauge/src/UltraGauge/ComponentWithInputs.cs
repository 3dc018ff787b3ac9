/*
 * Binds each named input slot that a subclass declares to a gauge input name. It reads and writes
 * these bindings as an Inputs element, copies them when cloning, configures them against data
 * loggers, and renames or clears them when gauge inputs change. Slots are positional: entry i of
 * inputs pairs with InputNames[i]. DeSerialize, SetDefaults or CloneFrom must fill inputs before
 * Serialize, Configure or the reference methods run, since those walk the array directly.
 */
namespace UltraGauge
{
	using System;
	using System.Xml;
	using System.Xml.XPath;
	using System.Collections.Generic;
	using UltraGauge.Property;

	public abstract class ComponentWithInputs : Component, IDisposable
	{
		private const string InputsNodeName = "Inputs";
		private const string InputNodeName = "Input";
		private const string NameAttributeName = "name";

		/// <summary>
		/// One entry per InputNames slot, in the same order; null until DeSerialize, SetDefaults or
		/// CloneFrom assigns it.
		/// </summary>
		protected IList<Input> inputs;

		/// <summary>
		/// The count sets the array size, and the order pairs each slot with the name attribute
		/// written to XML.
		/// </summary>
		public abstract IList<string> InputNames
		{
			get;
		}

		public ComponentWithInputs()
		{
		}

		~ComponentWithInputs()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Hides the base Dispose, runs the virtual Dispose(true) and suppresses the finalizer, so
		/// Dispose(false) does not run again later.
		/// </summary>
		public new void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
			base.DeSerialize(gaugeDir, componentNode);
			XPathNavigator inputsNode = XMLTools.GetRequiredSingleNode(componentNode, "Inputs");
			this.inputs = new Input[this.InputNames.Count];
			int slot = 0;
			foreach (string inputName in this.InputNames)
			{
				// The slot name is placed into the XPath predicate, so the slot "Speed" selects
				// Input[@name="Speed"], and that node's text becomes the gauge input name.
				string gaugeInputName = XMLTools.GetRequiredStringValue(inputsNode, "Input[@name=\"" + inputName + "\"]");
				this.inputs[slot++] = new Input(gaugeInputName);
			}
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
			base.Serialize(gaugeDir, xmlDoc, componentNode);
			XmlElement inputsNode = XMLTools.AddSubNode(xmlDoc, componentNode, "Inputs");
			int slot = 0;
			// Mirrors DeSerialize by writing one Input element per slot, with the slot name as its
			// attribute and the gauge input name as its text.
			foreach (Input input in this.inputs)
			{
				XmlElement inputNode = XMLTools.AddSubNode(xmlDoc, inputsNode, "Input");
				XMLTools.AddAttribute(xmlDoc, inputNode, "name", this.InputNames[slot++]);
				XMLTools.AddNodeText(xmlDoc, inputNode, input.Name);
			}
		}

		public override void CloneFrom(Component orig)
		{
			ComponentWithInputs origComponent = (ComponentWithInputs)orig;
			// The array is sized from this component's InputNames but filled from the original's
			// inputs, with each Input cloned so later edits do not reach the original.
			this.inputs = new Input[this.InputNames.Count];
			int slot = 0;
			foreach (Input input in origComponent.inputs)
			{
				this.inputs[slot++] = (Input)input.Clone();
			}
			base.CloneFrom(orig);
		}

		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// Inputs are configured before the base Configure runs.
			this.ConfigureInputs(inputs, dataLogger);
			base.Configure(transparency, inputs, dataLogger);
		}

		public override void SetDefaults()
		{
			base.SetDefaults();
			this.inputs = new Input[this.InputNames.Count];
			for (int i = 0; i < this.InputNames.Count; i++)
			{
				this.inputs[i] = new Input();
			}
		}

		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			PropertyGroup propertyGroup = new PropertyGroup("Inputs");
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new InputProperties.InputListProperty("Inputs", "Inputs"));
			base.GetPropertyGroups(propertyGroups);
		}

		public override void RemoveGaugeInputReferences(string gaugeInputName, IList<IList<int>> affectedComponentTreeIndicies, IList<int> oldInputIndicies)
		{
			IList<int> treeIndex = null;
			// For every slot bound to the removed name, the tree index and slot index are appended
			// to the parallel lists and the name is cleared. TreeIndex is fetched once, so two
			// matching slots add the same tree index twice, each with its own slot index.
			for (int i = 0; i < this.inputs.Count; i++)
			{
				Input input = this.inputs[i];
				if (input.Name != null && input.Name.Equals(gaugeInputName))
				{
					if (treeIndex == null)
					{
						treeIndex = this.TreeIndex;
					}
					affectedComponentTreeIndicies.Add(treeIndex);
					oldInputIndicies.Add(i);
					this.inputs[i].Name = null;
				}
			}
			base.RemoveGaugeInputReferences(gaugeInputName, affectedComponentTreeIndicies, oldInputIndicies);
		}

		public override void RestoreGaugeInput(string gaugeInputName, int oldInputIndex)
		{
			// Undoes one clearing recorded by RemoveGaugeInputReferences, using the slot index it
			// stored; the base method is not called.
			this.inputs[oldInputIndex].Name = gaugeInputName;
		}

		public override void UpdateGaugeInputReferences(string oldInputName, string newInputName)
		{
			foreach (Input input in this.inputs)
			{
				if (input.Name != null && input.Name.Equals(oldInputName))
				{
					input.Name = newInputName;
				}
			}
			base.UpdateGaugeInputReferences(oldInputName, newInputName);
		}

		protected void ConfigureInputs(IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			if (dataLogger != null)
			{
				foreach (Input input in this.inputs)
				{
					input.Configure(inputs, dataLogger);
				}
			}
			else
			{
				foreach (Input input in this.inputs)
				{
					input.Configure(inputs, dataLogger);
				}
			}
		}

		protected double GetLoggerValue(int index, IList<DataProfile> dataLogger)
		{
			return this.inputs[index].GetCurrentValue(dataLogger);
		}

		protected DataProfile GetLogger(int index, IList<DataProfile> dataLogger)
		{
			// With no logger list, the shared sample logger stands in.
			if (dataLogger == null)
			{
				return Component.sampleDataLogger;
			}
			return this.inputs[index].GetLogger(dataLogger);
		}

		protected int GetLoggerColumnIndex(int index, IList<DataProfile> dataLogger)
		{
			if (dataLogger != null)
			{
				return this.inputs[index].DataColumnIndex;
			}
			// With no logger list, the column is looked up by input type in the sample logger's
			// mapping.
			return Component.sampleDataLogger.GetMappedColumnIndex(this.inputs[index].Type);
		}

		protected int GetDataFileIndex(int index)
		{
			return this.inputs[index].DataFileIndex;
		}

		protected int GetDataColumnIndex(int index)
		{
			return this.inputs[index].DataColumnIndex;
		}

		public IList<Input> Inputs
		{
			get
			{
				return this.inputs;
			}
		}

		public override bool HasValidSettings
		{
			get
			{
				return this.HasValidInputs;
			}
		}

		public bool HasValidInputs
		{
			get
			{
				if (this.inputs == null)
				{
					return false;
				}
				foreach (Input input in this.inputs)
				{
					// Requires only a non-empty gauge input name in every slot; data binding is
					// not checked.
					if (input == null || input.Name == null || input.Name.Length == 0)
					{
						return false;
					}
				}
				return true;
			}
		}

		public bool HasHookedUpInputs
		{
			get
			{
				if (this.inputs == null)
				{
					return false;
				}
				foreach (Input input in this.inputs)
				{
					// Also requires a data file index and either a column index or a column name,
					// where -1 marks an index that is not set.
					if (input == null || input.Name == null || input.Name.Length == 0 || input.DataFileIndex == -1 || (input.DataColumnIndex == -1 && input.DataColumnName == null))
					{
						return false;
					}
				}
				return true;
			}
		}
	}
}
