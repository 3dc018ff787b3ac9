/*
 * Draws one needle as a straight line from its centre point. The needle's angle comes from a
 * single data value, mapped piecewise-linearly between a minimum and maximum value and angle, with
 * optional step points in between. Configure can copy the value and angle ranges from a parent
 * AnalogFace, and it sets a square bounding box twice the needle length across. Draw then reads
 * the value, either from the logger or from the stored test value, chooses the segment, turns the
 * ratio into an angle and draws it with the pen. The same fields are also read and written as XML
 * attributes, copied in CloneFrom and scaled in ResizeToRect.
 */
namespace Gauges.NeedleGauges
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Xml.XPath;
	using UltraGauge;
	using UltraGauge.Property;
	using UltraGauge.Properties;
	using System.Xml;
	using System.Runtime.CompilerServices;

	internal class NonLinearNeedle : ComponentWithInputs, IDisposable
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static NonLinearNeedle()
		{
			// The needle has exactly one input, so the array holds one name, taken from the string
			// table.
			NonLinearNeedle.inputNames = new string[1];
			NonLinearNeedle.inputNames[0] = StringTable.StringTable.Get(170782);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public NonLinearNeedle()
		{
			// These -1 values repeat the field initialisers. Real values arrive later through
			// SetDefaults, DeSerialize or CloneFrom.
			this.length = -1f;
			this.minValue = -1.0;
			this.maxValue = -1.0;
			this.minAngle = -1f;
			this.maxAngle = -1f;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		~NonLinearNeedle()
		{
			// A finalizer run passes false, so penSettings is left alone; another managed object
			// must not be touched during finalization.
			this.Dispose(false);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			this.Dispose(true);
			// Everything has been released already, so the finalizer no longer needs to run.
			GC.SuppressFinalize(this);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			// base.Dispose runs before the disposed check, so every call reaches the base class,
			// even repeated ones.
			base.Dispose(disposing);
			if (!this.disposed)
			{
				// penSettings is null until SetDefaults, DeSerialize or CloneFrom assigns it,
				// hence the null test.
				if (disposing && this.penSettings != null)
				{
					this.penSettings.Dispose();
				}
				this.disposed = true;
			}
		}

		public override string PropertiesHelpTopic
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return Resources.NonLinearNeedle_PropertiesHelpTopic;
			}
		}

		public override string FriendlyName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return Resources.NonLinearNeedle_FriendlyName;
			}
		}

		public override IList<string> InputNames
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// All instances share this single static array.
				return NonLinearNeedle.inputNames;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void DeSerialize(string gaugeDir, XPathNavigator nav)
		{
			// The base attributes are read first; then this needle's own attributes are read from
			// the same node. Each one is fetched through a GetRequired… call.
			base.DeSerialize(gaugeDir, nav);
			this.length = XMLTools.GetRequiredFloatAttribute(nav, StringTable.StringTable.Get(170796));
			this.minValue = XMLTools.GetRequiredDoubleAttribute(nav, StringTable.StringTable.Get(170812));
			this.maxValue = XMLTools.GetRequiredDoubleAttribute(nav, StringTable.StringTable.Get(170832));
			this.minAngle = XMLTools.GetRequiredFloatAttribute(nav, StringTable.StringTable.Get(170852));
			this.maxAngle = XMLTools.GetRequiredFloatAttribute(nav, StringTable.StringTable.Get(170872));
			this.syncValueRangeWithParent = XMLTools.GetRequiredBoolAttribute(nav, StringTable.StringTable.Get(170892));
			this.syncAngleRangeWithParent = XMLTools.GetRequiredBoolAttribute(nav, StringTable.StringTable.Get(170944));
			// The step list and the pen settings are built from the same navigator node as the
			// plain attributes.
			this.analogStepSettings = new AnalogStepSettings(nav);
			this.penSettings = new PenSettings(nav, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void Serialize(string gaugeDir, XmlDocument dom, XmlNode parent)
		{
			base.Serialize(gaugeDir, dom, parent);
			// XML attribute order carries no meaning, so writing in a different order from
			// DeSerialize is harmless.
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(170996), this.length);
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(171012), this.syncValueRangeWithParent);
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(171064), this.syncAngleRangeWithParent);
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(171116), this.minValue);
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(171136), this.maxValue);
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(171156), this.minAngle);
			XMLTools.AddAttribute(dom, parent, StringTable.StringTable.Get(171176), this.maxAngle);
			this.analogStepSettings.Serialize(dom, parent);
			this.penSettings.Serialize(dom, parent, null);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void CloneFrom(Component componentToCopy)
		{
			// The direct cast throws InvalidCastException if the source is any other component
			// type.
			NonLinearNeedle source = (NonLinearNeedle)componentToCopy;
			this.length = source.length;
			this.syncValueRangeWithParent = source.syncValueRangeWithParent;
			this.syncAngleRangeWithParent = source.syncAngleRangeWithParent;
			this.minValue = source.minValue;
			this.maxValue = source.maxValue;
			this.minAngle = source.minAngle;
			this.maxAngle = source.maxAngle;
			this.testValue = source.testValue;
			// The step and pen settings are cloned rather than shared, so later edits or disposal
			// of one needle's pen do not reach the other.
			this.analogStepSettings = (AnalogStepSettings)source.analogStepSettings.Clone();
			this.penSettings = (PenSettings)source.penSettings.Clone();
			base.CloneFrom(componentToCopy);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			this.penSettings.Configure(transparency);
			// Range syncing works only under an AnalogFace parent. Under any other parent both
			// flags are cleared, so they are later saved as false.
			AnalogFace analogFace = base.parent as AnalogFace;
			if (analogFace != null)
			{
				if (this.syncValueRangeWithParent)
				{
					this.MinValue = analogFace.MinValue;
					this.MaxValue = analogFace.MaxValue;
				}
				if (this.syncAngleRangeWithParent)
				{
					this.MinAngle = analogFace.MinAngle;
					this.MaxAngle = analogFace.MaxAngle;
				}
			}
			else
			{
				this.syncValueRangeWithParent = (this.syncAngleRangeWithParent = false);
			}
			// The box is square and its side is twice the needle length, so a needle pivoting at
			// (x, y) stays inside at any angle. For example, length 50 gives a 100 × 100 box.
			this.width = this.length * 2f;
			this.height = this.width;
			// The base Configure runs last, after width and height have been set.
			base.Configure(transparency, inputs, dataLogger);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override Component CreateInstance()
		{
			return new NonLinearNeedle();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
		{
			// Starts the test value from logger input 0, so the preview begins at the logged
			// reading.
			this.testValue = base.GetLoggerValue(0, dataLogger);
			base.InitializeTestValues(inputs, dataLogger);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void Draw(Graphics graph, float origin_x, float origin_y, IList<DataProfile> dataLogger, bool useTestValues)
		{
			// The data source depends only on whether dataLogger is null. Null means the stored
			// testValue is used; otherwise input 0 is read from the logger.
			double dataValue = 0.0;
			if (dataLogger == null)
			{
				dataValue = this.testValue;
			}
			else
			{
				dataValue = base.GetLoggerValue(0, dataLogger);
			}
			double lowValue = this.minValue;
			double highValue = this.maxValue;
			float lowAngle = this.minAngle;
			float highAngle = this.maxAngle;
			// This walk finds the segment that holds the value. Every step at or below the value
			// raises the low end, and the first step above it becomes the high end and ends the
			// search, so the steps must be in ascending value order. For example, take min
			// 0/−225°, max 100/45° and one step at 50/−45°. A value of 75 gives the segment
			// 50..100, angle −45°..45°. A value of 30 gives 0..50, angle −225°..−45°.
			foreach (AnalogStepSettings.AnalogStepInfo current in this.analogStepSettings.Steps)
			{
				if (dataValue >= current.stepValue)
				{
					lowValue = current.stepValue;
					lowAngle = current.stepAngle;
				}
				else
				{
					highValue = current.stepValue;
					highAngle = current.stepAngle;
					break;
				}
			}
			// dataValue is passed by ref, so SafeComputeRatio may change it.
			double ratio = base.SafeComputeRatio(lowValue, highValue, ref dataValue);
			// The angle is linear inside the chosen segment. With the segment −45°..45° and a
			// ratio of 0.5, the angle is −45 + 90 × 0.5 = 0°.
			double angle = (double)lowAngle + (double)(highAngle - lowAngle) * ratio;
			double radians = angle * Math.PI / 180.0;
			// GDI+ y grows downward, so 0° points right, −90° points up and positive angles turn
			// clockwise. At −225°, cos ≈ −0.707 and sin ≈ +0.707, so the tip lies down and to the
			// left.
			float dx = (float)((double)this.length * Math.Cos(radians));
			float dy = (float)((double)this.length * Math.Sin(radians));
			// The line starts at the component's (x, y), offset by the drawing origin, and ends
			// length units away at the computed angle.
			graph.DrawLine(this.penSettings.Pen, origin_x + this.x, origin_y + this.y, origin_x + this.x + dx, origin_y + this.y + dy);
			base.Draw(graph, origin_x, origin_y, dataLogger, useTestValues);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void SetDefaults()
		{
			base.SetDefaults();
			// With these defaults, values 0..100 sweep 270° from −225° (lower left) over the top
			// to 45° (lower right). A ratio of 0.5 gives −90°, straight up.
			this.length = 50f;
			this.syncValueRangeWithParent = true;
			this.syncAngleRangeWithParent = true;
			this.minValue = 0.0;
			this.maxValue = 100.0;
			this.minAngle = -225f;
			this.maxAngle = 45f;
			this.analogStepSettings = new AnalogStepSettings();
			this.penSettings = new PenSettings();
			// The default pen is 1 unit wide and white.
			this.penSettings.SetToDefaults(1f, Color.White);
			this.testValue = 50.0;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);
			PropertyGroup propertyGroup = new PropertyGroup(StringTable.StringTable.Get(171196));
			propertyGroups.Add(propertyGroup);
			// The sync checkboxes appear only under an AnalogFace parent, which matches Configure
			// clearing the flags under any other parent.
			AnalogFace analogFace = base.parent as AnalogFace;
			if (analogFace != null)
			{
				propertyGroup.Properties.Add(new BoolProperty(StringTable.StringTable.Get(171228), StringTable.StringTable.Get(171280) + Resources.AnalogFace_FriendlyName + StringTable.StringTable.Get(171328)));
			}
			// The value limits come from the shared Component data range, with an increment of
			// 1.0.
			propertyGroup.Properties.Add(new DoubleProperty(StringTable.StringTable.Get(171346), StringTable.StringTable.Get(171366), Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0, this, StringTable.StringTable.Get(171388)));
			propertyGroup.Properties.Add(new DoubleProperty(StringTable.StringTable.Get(171450), StringTable.StringTable.Get(171470), Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0, this, StringTable.StringTable.Get(171492)));
			if (analogFace != null)
			{
				propertyGroup.Properties.Add(new BoolProperty(StringTable.StringTable.Get(171554), StringTable.StringTable.Get(171606) + Resources.AnalogFace_FriendlyName + StringTable.StringTable.Get(171654)));
			}
			// The angle limits come from Component.MinAngleValue and MaxAngleValue, with an
			// increment of 1°.
			propertyGroup.Properties.Add(new FloatProperty(StringTable.StringTable.Get(171672), StringTable.StringTable.Get(171692), Component.MinAngleValue, Component.MaxAngleValue, 1f, this, StringTable.StringTable.Get(171714)));
			propertyGroup.Properties.Add(new FloatProperty(StringTable.StringTable.Get(171776), StringTable.StringTable.Get(171796), Component.MinAngleValue, Component.MaxAngleValue, 1f, this, StringTable.StringTable.Get(171818)));
			propertyGroup.Properties.Add(new AnalogStepProperty(StringTable.StringTable.Get(171880), StringTable.StringTable.Get(171920), this, StringTable.StringTable.Get(171934), StringTable.StringTable.Get(171954)));
			propertyGroup = new PropertyGroup(StringTable.StringTable.Get(171974));
			propertyGroups.Add(propertyGroup);
			// The lower bound of 1E-06 keeps this value above zero, up to a limit of 1000.
			propertyGroup.Properties.Add(new FloatProperty(StringTable.StringTable.Get(172004), StringTable.StringTable.Get(172020), 1E-06f, 1000f, 1f));
			propertyGroup.Properties.Add(new PenProperty(StringTable.StringTable.Get(172046), StringTable.StringTable.Get(172072)));
			propertyGroup = new PropertyGroup(StringTable.StringTable.Get(172084));
			propertyGroups.Add(propertyGroup);
			propertyGroup.Properties.Add(new DoubleProperty(StringTable.StringTable.Get(172114), StringTable.StringTable.Get(172136), Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override void ResizeToRect(RectangleF rect, double xscale, double yscale, double scale)
		{
			base.ResizeToRect(rect, xscale, yscale, scale);
			// The pivot moves to the centre of the new rectangle, so the square box stays centred
			// on it.
			this.x = rect.Left + rect.Width / 2f;
			this.y = rect.Top + rect.Height / 2f;
			// The length and the pen width both grow by the uniform scale, not by xscale or
			// yscale, so the needle keeps its shape.
			this.length = (float)((double)this.length * scale);
			this.penSettings.Resize(scale);
		}

		public override string XmlNodeName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return Resources.NonLinearNeedle_XmlNodeName;
			}
		}

		public override string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return Resources.NonLinearNeedle_Description;
			}
		}

		public override float Left
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// The box is centred on the pivot, so its left edge is half the width from x.
				return this.x - this.width / 2f;
			}
		}

		public override float Top
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// This uses width rather than height. Configure keeps height equal to width, so
				// the result is the same.
				return this.y - this.width / 2f;
			}
		}

		public override bool HasAFixedAspectRatio
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// The box is always a square of side 2 × length, so its aspect ratio is fixed.
				return true;
			}
		}

		public bool SyncValueRangeWithParent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.syncValueRangeWithParent;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.syncValueRangeWithParent = value;
				// Raises a change notification after the flag is stored.
				base.OnPropertyChanged(StringTable.StringTable.Get(172160));
			}
		}

		public bool DoNotSyncValueRangeWithParent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// This read-only property always returns the opposite of SyncValueRangeWithParent.
				return !this.syncValueRangeWithParent;
			}
		}

		public bool SyncAngleRangeWithParent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.syncAngleRangeWithParent;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.syncAngleRangeWithParent = value;
				base.OnPropertyChanged(StringTable.StringTable.Get(172222));
			}
		}

		public bool DoNotSyncAngleRangeWithParent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				// This read-only property always returns the opposite of SyncAngleRangeWithParent.
				return !this.syncAngleRangeWithParent;
			}
		}

		public double MinValue
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.minValue;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				// Stores the value and raises no change notification. Configure calls this setter
				// when it copies the parent's range.
				this.minValue = value;
			}
		}

		public double MaxValue
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.maxValue;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.maxValue = value;
			}
		}

		public float MinAngle
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.minAngle;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				// Like the value-range setters, this one is also called by Configure when angle
				// syncing is on.
				this.minAngle = value;
			}
		}

		public float MaxAngle
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.maxAngle;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.maxAngle = value;
			}
		}

		public AnalogStepSettings AnalogStepSettings
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.analogStepSettings;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.analogStepSettings = value;
			}
		}

		public float Length
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.length;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				// Changing the length does not resize the box straight away; Configure recomputes
				// width and height from it.
				this.length = value;
			}
		}

		public PenSettings PenSettings
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.penSettings;
			}
		}

		public double TestValue
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.testValue;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.testValue = value;
			}
		}

		private const string LengthKey = "length";

		private const string SyncValueRangeWithParentKey = "syncValueRangeWithParent";

		private const string SyncAngleRangeWithParentKey = "syncAngleRangeWithParent";

		private const string MinValueKey = "minValue";

		private const string MaxValueKey = "maxValue";

		private const string MinAngleKey = "minAngle";

		private const string MaxAngleKey = "maxAngle";

		private bool disposed;

		/// <summary>
		/// This is the distance from the pivot to the needle tip. The square box side is twice this
		/// length.
		/// </summary>
		private float length = -1f;

		private bool syncValueRangeWithParent;

		private bool syncAngleRangeWithParent;

		/// <summary>
		/// These value bounds act as the outer segment ends in Draw whenever no step lies below or
		/// above the value.
		/// </summary>
		private double minValue = -1.0;

		private double maxValue = -1.0;

		/// <summary>
		/// Angles are in degrees and measured clockwise on screen because y points down. For
		/// example, the defaults of −225° and 45° span 270°.
		/// </summary>
		private float minAngle = -1f;

		private float maxAngle = -1f;

		/// <summary>
		/// Holds the intermediate value/angle points that Draw walks in order to pick the
		/// interpolation segment.
		/// </summary>
		private AnalogStepSettings analogStepSettings;

		/// <summary>
		/// This needle owns the pen settings. Dispose(true) releases them, and CloneFrom gives each
		/// copy its own clone.
		/// </summary>
		private PenSettings penSettings;

		/// <summary>
		/// Draw uses this value whenever it gets no data logger. InitializeTestValues and
		/// SetDefaults set it, and CloneFrom copies it.
		/// </summary>
		private double testValue;

		private static string[] inputNames;
	}
}
