/*
 * Draws a gauge needle as one line from the component's pivot, rotated between a minimum and a
 * maximum angle according to where an input value lies between a minimum and a maximum value.
 * SetDefaults or DeSerialize fills the settings, CloneFrom copies them and Serialize writes them
 * back. Configure can copy the value and angle ranges from an AnalogFace parent, and it sets width
 * and height from the length, which Left and Top use. A negative length turns the needle by 180
 * degrees, and ResizeToRect keeps that sign while it scales.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

using UltraGauge.Property;
using UltraGauge.Properties;

namespace UltraGauge 
{
	/// <summary>
	/// A needle gauge component class  
	/// </summary>
	public class Needle : ComponentWithInputs, IDisposable

	{
		public override string PropertiesHelpTopic
		{
			get
			{	return Properties.Resources.Needle_PropertiesHelpTopic;
			}
		}

		public override string FriendlyName
		{
			get
			{
				return Properties.Resources.Needle_FriendlyName;
			}
		}
		/// <summary>
		/// Legacy single flag: DeSerialize still reads it and maps it onto both newer flags, while
		/// Serialize writes only the two newer attributes.
		/// </summary>
		private const string SYNC_WITH_PARENT = "syncWithParent";
		private const string LENGTH = "length";
		private const string SYNC_VALUE_RANGE_WITH_PARENT = "syncValueRangeWithParent";
		private const string SYNC_ANGLE_RANGE_WITH_PARENT = "syncAngleRangeWithParent";
		private const string MIN_VALUE = "minValue";
		private const string MAX_VALUE = "maxValue";
		private const string MIN_ANGLE = "minAngle";
		private const string MAX_ANGLE = "maxAngle";

		/// <summary>
		/// The needle has one input, so Draw and InitializeTestValues read index 0 of the logger
		/// list.
		/// </summary>
		private static string[] inputNames = new string[] { Properties.Resources.SingleInputComponent_Value};

		public override IList<string> InputNames
		{
			get
			{
				return Needle.inputNames;
			}
		}

		public Needle()
		{
			// These stay at -1 until SetDefaults or DeSerialize assigns real values.
			length = -1;
			minValue = -1;
			maxValue = -1;
			minAngle = -1;
			maxAngle = -1;
		}

		#region Destructor With Dasiy Pattern Dispose
		
		/// <summary> Finalizes an instance of the Needle class. </summary>
		~Needle()
		{
			// The finalizer passes false, so the pen settings are left alone on this path.
			Dispose(false);
		}
		
		/// <summary> Daisy Pattern Dispose. </summary>
		public new void Dispose()
		{
			// Call our common Dispose routine..
			Dispose(true);

			// Tell the GC this object has been manually disposed..
			GC.SuppressFinalize(this);
		}
		
		/// <summary> Daisy Pattern Dispose. </summary>
		protected override void Dispose(bool disposing)
		{
			// The base class is disposed on every call, while the disposed flag ensures the pen
			// settings are disposed only once.
			base.Dispose(disposing);

			if (!disposed)
			{
				if (disposing)
				{
					if (penSettings != null)
					{
						penSettings.Dispose();
					}
				}
			
				// Remember that we are disposed so we don't do it again..
				disposed = true;
			}
		}
		
		#endregion //Destructor With Dasiy Pattern Dispose

		public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
		{
            base.DeSerialize(gaugeDir, componentNode);

			length = XMLTools.GetRequiredFloatAttribute(componentNode, Needle.LENGTH);
			minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, Needle.MIN_VALUE);
			maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, Needle.MAX_VALUE);
			minAngle = XMLTools.GetRequiredFloatAttribute(componentNode, Needle.MIN_ANGLE);
			maxAngle = XMLTools.GetRequiredFloatAttribute(componentNode, Needle.MAX_ANGLE);
			// If the legacy attribute is present, its value sets both flags and the two newer
			// attributes are not read.
			if (XMLTools.GetSingleNode(componentNode, Needle.SYNC_WITH_PARENT) != null)
			{
				// just set these 2 members we just created to the deprecated member value
				bool syncWithParent = XMLTools.GetRequiredBoolAttribute(componentNode, Needle.SYNC_WITH_PARENT);
				syncValueRangeWithParent = syncWithParent;
				syncAngleRangeWithParent = syncWithParent;
			}
			else
			{
				syncValueRangeWithParent = XMLTools.GetRequiredBoolAttribute(componentNode,Needle.SYNC_VALUE_RANGE_WITH_PARENT);
				syncAngleRangeWithParent = XMLTools.GetRequiredBoolAttribute(componentNode,Needle.SYNC_ANGLE_RANGE_WITH_PARENT);
			}
			// The pen is built from the same node with a null second argument, matching the null
			// that Serialize passes.
			penSettings = new PenSettings(componentNode, null);
		}

		public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
		{
            base.Serialize(gaugeDir, xmlDoc, componentNode);

			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.LENGTH, length);
			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.SYNC_VALUE_RANGE_WITH_PARENT, syncValueRangeWithParent);
			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.SYNC_ANGLE_RANGE_WITH_PARENT, syncAngleRangeWithParent);
			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.MIN_VALUE, minValue);
			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.MAX_VALUE, maxValue);
			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.MIN_ANGLE, minAngle);
			XMLTools.AddAttribute(xmlDoc, componentNode, Needle.MAX_ANGLE, maxAngle);
			// penSettings must already be set by SetDefaults, DeSerialize or CloneFrom, or this
			// line fails.
			penSettings.Serialize(xmlDoc, componentNode, null);
		}

		public override void CloneFrom(Component orig)
		{
			// The cast throws if orig is not a Needle.
			Needle o = (Needle)orig;
			length = o.length;
			syncValueRangeWithParent = o.syncValueRangeWithParent;
			syncAngleRangeWithParent = o.syncAngleRangeWithParent;
			minValue = o.minValue;
			maxValue = o.maxValue;
			minAngle = o.minAngle;
			maxAngle = o.maxAngle;
			testValue = o.testValue;
			// This needle holds what Clone returns instead of o's reference, because Dispose on
			// this needle disposes whatever penSettings refers to.
			penSettings = (PenSettings)o.penSettings.Clone();
 			base.CloneFrom(orig);
		}


		public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)	
		{
			penSettings.Configure(transparency);
			// Syncing applies only under an AnalogFace; under any other parent, or none, both
			// flags are cleared and stay false.
			AnalogFace analogFace = parent as AnalogFace;
			if (analogFace != null)
			{
				if (syncValueRangeWithParent)
				{
					// set our values to the parent
					this.MinValue = analogFace.MinValue;
					this.MaxValue = analogFace.MaxValue;
				} 
				if (syncAngleRangeWithParent)
				{
					this.MinAngle = analogFace.MinAngle;
					this.MaxAngle = analogFace.MaxAngle;
				} 
			}
			else
			{
				syncValueRangeWithParent = syncAngleRangeWithParent = false;
			}
			// The box spans the needle's reach in every direction: a length of 50 or -50 gives 100
			// by 100, centred on x, y.
			width = Math.Abs(this.length * 2);
			height = width;
			base.Configure(transparency, inputs, dataLogger);
			
		}


		public override Component CreateInstance()
		{
			return new Needle();
		}

		public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)	
		{
			testValue = GetLoggerValue(0, dataLogger);
			base.InitializeTestValues(inputs, dataLogger);
		}

		public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger,bool useTestValues)
		{
			double value = 0;
			// The test value is used when there is no logger list or when the caller asks for test
			// values.
			if (dataLogger == null || useTestValues)			
			{
				value = testValue;
			}
			else
			{
				value = GetLoggerValue(0, dataLogger);
			}

			// value is passed by ref, so SafeComputeRatio may change it before the ratio is used.
			double ratio = SafeComputeRatio(minValue, maxValue, ref value);
			// With the default ranges, a ratio of 0.5 gives -225 + 270 * 0.5 = -90 degrees.
			double angle = minAngle + ((maxAngle - minAngle) * ratio);
			float r = this.length;
			// A negative length points the needle the other way: the angle turns by half a circle
			// and the magnitude is used as the radius.
			if (length < 0)
			{
				angle += 180;
				r = -r;
			}
			// With the y axis pointing down on screen, positive angles turn clockwise, so -90
			// degrees (the default midpoint) points straight up.
			double angleInRads = angle * Math.PI / 180;

			float oppX = (float)((double)r * Math.Cos(angleInRads));
			float oppY = (float)((double)r * Math.Sin(angleInRads));
			// x and y are relative to the parent, so the line starts at the pivot in buffer
			// coordinates.
			buffer.DrawLine(this.penSettings.Pen, parentX + x, parentY + y, parentX + x + oppX, parentY + y + oppY);

			base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
		}

		public override void SetDefaults()
		{
			base.SetDefaults();
			this.length = 50;
			syncValueRangeWithParent = true;
			syncAngleRangeWithParent = true;
			minValue = 0;
			maxValue = 100;
			// The default sweep covers 270 degrees, from -225 to 45.
			minAngle = -225;
			maxAngle = 45;
			penSettings = new PenSettings();
			penSettings.SetToDefaults(1, Color.White);
			testValue = 50;
		}

		protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		{
			base.GetPropertyGroups(propertyGroups);

			PropertyGroup pg = new PropertyGroup(Properties.Resources.Size);
			propertyGroups.Add(pg);
			AnalogFace analogFace = this.parent as AnalogFace;
			if (analogFace != null)
			{
				// The sync options are offered only under an AnalogFace, the same condition
				// Configure checks.
				pg.Properties.Add(new BoolProperty(Needle.SYNC_VALUE_RANGE_WITH_PARENT, Properties.Resources.Component_CaptionSynchronizeWith + Properties.Resources.AnalogFace_FriendlyName + Properties.Resources.Component_CaptionValues));
			}
			pg.Properties.Add(new DoubleProperty(Needle.MIN_VALUE, Properties.Resources.Component_CaptionMinValue, Component.MinDoubleDataValue, Component.MaxDoubleDataValue,1, this, Properties.Resources.Needle_TooltipMinValue));
			pg.Properties.Add(new DoubleProperty(Needle.MAX_VALUE, Properties.Resources.Component_CaptionMaxValue, Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1, this, Properties.Resources.Needle_TooltipMaxValue));
			if (analogFace != null)
			{
				pg.Properties.Add(new BoolProperty(Needle.SYNC_ANGLE_RANGE_WITH_PARENT, Properties.Resources.Component_CaptionSynchronizeWith + Properties.Resources.AnalogFace_FriendlyName + Properties.Resources.Component_CaptionAngles));
			}
			pg.Properties.Add(new FloatProperty(Needle.MIN_ANGLE, Properties.Resources.Component_CaptionMinAngle, Component.MinAngleValue, Component.MaxAngleValue, 1, this, Properties.Resources.Needle_TooltipMinAngle));
			pg.Properties.Add(new FloatProperty(Needle.MAX_ANGLE, Properties.Resources.Component_CaptionMaxAngle, Component.MinAngleValue, Component.MaxAngleValue, 1, this, Properties.Resources.Needle_TooltipMaxAngle));

			pg = new PropertyGroup(Properties.Resources.Component_CaptionArea);
			propertyGroups.Add(pg);
			// Negative lengths are allowed; Draw treats them as a reversed needle.
			pg.Properties.Add(new FloatProperty(Needle.LENGTH, Properties.Resources.Component_CaptionLength, -1000, 1000, 1));
			pg.Properties.Add(new PenProperty(Component.LINE_COLOR, Properties.Resources.ColorFill_CaptionColor));

			pg = new PropertyGroup(Properties.Resources.Component_CaptionRuntimeDebug);
			propertyGroups.Add(pg);
			pg.Properties.Add(new DoubleProperty(Component.TEST_VALUE, Properties.Resources.TextXY_CaptionTestValue, Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1));

		}

		public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
		{
			base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

			// The centre of the new rectangle becomes the pivot.
			x = rect.Left + rect.Width / 2;
			y = rect.Top + rect.Height / 2;
			float lengthTmp = System.Math.Abs(this.length);
			// Only the magnitude is scaled, with a floor of 0.000001 so the length never reaches
			// zero; the sign is put back afterwards. For example, -50 at a ratio of 0.5 becomes
			// -25.
			lengthTmp = (float)Math.Max(0.000001f, lengthTmp * deltaCombinedRatio);
			if (this.length < 0)
			{
				this.length = -lengthTmp;
			}
			else
			{
				this.length = lengthTmp;
			}
			penSettings.Resize(deltaCombinedRatio);
		}

		public override string XmlNodeName
		{
			get
			{
				return Properties.Resources.Needle_XmlNodeName;
			}
		}

		public override string Description
		{
			get
			{
				return Properties.Resources.Needle_Description;
			}
		}

		public override float Left
		{
			get
			{
				return x - width / 2;
			}
		}
		public override float Top
		{
			get
			{
				// This uses width as well; after Configure, height equals width, so the box is
				// square.
				return y - width / 2;
			}
		}
		public override bool HasAFixedAspectRatio
		{
			get
			{
				// The aspect ratio is fixed because width and height both come from the single
				// length.
				return true;
			}
		}

		public bool SyncValueRangeWithParent
		{
			get
			{		
				return this.syncValueRangeWithParent;
			}
			set
			{
				this.syncValueRangeWithParent = value;
				OnPropertyChanged(SYNC_VALUE_RANGE_WITH_PARENT); 
			}
		}

		/// <summary>
		/// Read-only inverse of SyncValueRangeWithParent.
		/// </summary>
		public bool DoNotSyncValueRangeWithParent
		{
			get
			{		
				return (!this.syncValueRangeWithParent);
			}
		}


		public bool SyncAngleRangeWithParent
		{
			get
			{		
				return this.syncAngleRangeWithParent;
			}
			set
			{
				this.syncAngleRangeWithParent = value;
				OnPropertyChanged(SYNC_ANGLE_RANGE_WITH_PARENT); 
			}
		}
		/// <summary>
		/// Read-only inverse of SyncAngleRangeWithParent.
		/// </summary>
		public bool DoNotSyncAngleRangeWithParent
		{
			get
			{		
				return (!this.syncAngleRangeWithParent);
			}
		}
		public double MinValue
		{
			get
			{
				return this.minValue;
			}
			set
			{
				this.minValue = value;
			}
		}

		public double MaxValue
		{
			get
			{
				return this.maxValue;
			}
			set
			{
				this.maxValue = value;
			}
		}

		public float MinAngle
		{
			get
			{
				return this.minAngle;
			}
			set
			{
				this.minAngle = value;
			}
		}

		public float MaxAngle
		{
			get
			{
				return this.maxAngle;
			}
			set
			{
				this.maxAngle = value;
			}
		}

		public float Length
		{
			get
			{
				return this.length;
			}
			set
			{
				this.length = value;
			}
		}
		public PenSettings PenSettings
		{
			get
			{
				return this.penSettings;
			}
		}

		public double TestValue
		{
			get
			{
				return this.testValue;
			}
			set
			{
				this.testValue = value;
			}
		}

		/// <summary>
		/// Set by Dispose(bool) after the first pass, so later calls skip the pen settings.
		/// </summary>
		private bool disposed = false;
		private float length;
		private bool syncValueRangeWithParent;
		private bool syncAngleRangeWithParent;
		private double minValue;
		private double maxValue;
		private float minAngle;
		private float maxAngle;
		/// <summary>
		/// Created by SetDefaults, DeSerialize or CloneFrom, and disposed when Dispose is called
		/// with true.
		/// </summary>
		private PenSettings penSettings;
		private double testValue;
	}


}
