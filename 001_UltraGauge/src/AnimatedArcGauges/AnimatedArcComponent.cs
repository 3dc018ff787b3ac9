/*
 * Draws a circular arc whose sweep grows with one logged input value, for use on a gauge face. Its
 * value range and angle range can be copied from a parent AnalogFace during Configure, and it is
 * saved to and loaded from XML attributes. The pen is created only by SetDefaults, DeSerialize or
 * CloneFrom, so one of these must run before Configure, ResizeToRect, Draw or Serialize, which all
 * use it. Configure computes the width, height and half sizes that Left and Top rely on, and Draw
 * turns the value's position in the value range into a sweep over the angle range.
 */
namespace AnimatedArcGauges
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;
    using System.Xml.XPath;
    using UltraGauge;
    using UltraGauge.Property;
    using StringTable;

    /// <summary>
    /// Owns its PenSettings and releases it through the dispose pattern below.
    /// </summary>
    internal class AnimatedArcComponent : ComponentWithInputs, IDisposable
    {
        private bool disposed;
        private float radius;
        private bool syncValueRangeWithParent;
        private bool syncAngleRangeWithParent;
        private double minValue;
        private double maxValue;
        private float minAngle;
        private float maxAngle;
        private PenSettings penSettings;
        private double testValue;
        /// <summary>
        /// Half of the configured width and height, set by Configure and used to place the top-left
        /// corner around the centre point.
        /// </summary>
        private float halfWidth;
        private float halfHeight;
        /// <summary>
        /// Shared by all instances and filled once by the static constructor.
        /// </summary>
        private static string[] inputNames;
        private const string RadiusAttribute = "radius";
        private const string SyncValueRangeAttribute = "syncValueRangeWithParent";
        private const string SyncAngleRangeAttribute = "syncAngleRangeWithParent";
        private const string MinValueAttribute = "minValue";
        private const string MaxValueAttribute = "maxValue";
        private const string MinAngleAttribute = "minAngle";
        private const string MaxAngleAttribute = "maxAngle";

        /// <summary>
        /// Numeric fields start at -1 and the pen at null until SetDefaults, DeSerialize or
        /// CloneFrom assigns real values.
        /// </summary>
        public AnimatedArcComponent()
        {
            this.radius = -1f;
            this.minValue = -1.0;
            this.maxValue = -1.0;
            this.minAngle = -1f;
            this.maxAngle = -1f;
            this.halfWidth = -1f;
            this.halfHeight = -1f;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AnimatedArcComponent()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The base is disposed on every call, while the flag makes sure the pen is released at
        /// most once and only when called from Dispose, not from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!this.disposed)
            {
                if (disposing && (this.penSettings != null))
                {
                    this.penSettings.Dispose();
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// The centre moves to the middle of the target rectangle, and the radius and pen are
        /// scaled together, for example radius 50 at scale 0.5 becomes 25. The radius is clamped to
        /// at least 1E-06, which is also the editor's lower bound.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double scaleX, double scaleY, double scale)
        {
            base.ResizeToRect(rect, scaleX, scaleY, scale);
            this.x = rect.Left + (rect.Width / 2f);
            this.y = rect.Top + (rect.Height / 2f);
            this.radius = (float) Math.Max((double) 1E-06f, this.radius * scale);
            this.penSettings.Resize(scale);
        }

        public override string PropertiesHelpTopic
        {
            get
            {
                return UltraGauge.Properties.Resources.AnimatedArcComponent_PropertiesHelpTopic;
            }
        }

        public override string FriendlyName
        {
            get
            {
                return UltraGauge.Properties.Resources.AnimatedArcComponent_FriendlyName;
            }
        }

        public override string XmlNodeName
        {
            get
            {
                return UltraGauge.Properties.Resources.AnimatedArcComponent_XmlNodeName;
            }
        }

        public override string Description
        {
            get
            {
                return UltraGauge.Properties.Resources.AnimatedArcComponent_Description;
            }
        }

        public override IList<string> InputNames
        {
            get
            {
                return inputNames;
            }
        }

        /// <summary>
        /// x is the centre of the arc, so the edge is half the configured width to the left; before
        /// Configure runs, halfWidth is still -1.
        /// </summary>
        public override float Left
        {
            get
            {
                return (this.x - this.halfWidth);
            }
        }

        public override float Top
        {
            get
            {
                return (this.y - this.halfHeight);
            }
        }

        /// <summary>
        /// Width and height are always set equal in Configure, so the bounding box stays square.
        /// </summary>
        public override bool HasAFixedAspectRatio
        {
            get
            {
                return true;
            }
        }

        public bool SyncValueRangeWithParent
        {
            get
            {
                return this.syncValueRangeWithParent;
            }
            // Unlike the range and angle setters, the two sync setters raise a property-changed
            // notification.
            set
            {
                this.syncValueRangeWithParent = value;
                this.OnPropertyChanged(StringTable.Get(4136));
            }
        }

        /// <summary>
        /// Inverse view of the sync flag with no setter.
        /// </summary>
        public bool DoNotSyncValueRangeWithParent
        {
            get
            {
                return !this.syncValueRangeWithParent;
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
                this.OnPropertyChanged(StringTable.Get(4198));
            }
        }

        public bool DoNotSyncAngleRangeWithParent
        {
            get
            {
                return !this.syncAngleRangeWithParent;
            }
        }

        /// <summary>
        /// MinValue, MaxValue, MinAngle and MaxAngle are overwritten in Configure whenever the
        /// matching sync flag is on and the parent is an AnalogFace.
        /// </summary>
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

        public float Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                this.radius = value;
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
        /// The component exposes exactly one input name; Draw and InitializeTestValues read logger
        /// channel 0.
        /// </summary>
        static AnimatedArcComponent()
        {
            inputNames = new string[] { StringTable.Get(2858) };
        }

        /// <summary>
        /// Every attribute is read as required, and the pen is rebuilt from the same node,
        /// replacing any earlier instance.
        /// </summary>
        public override void DeSerialize(string gaugeDir, XPathNavigator navigator)
        {
            base.DeSerialize(gaugeDir, navigator);
            this.radius = XMLTools.GetRequiredFloatAttribute(navigator, StringTable.Get(2872));
            this.syncValueRangeWithParent = XMLTools.GetRequiredBoolAttribute(navigator, StringTable.Get(2888));
            this.syncAngleRangeWithParent = XMLTools.GetRequiredBoolAttribute(navigator, StringTable.Get(2940));
            this.minValue = XMLTools.GetRequiredDoubleAttribute(navigator, StringTable.Get(2992));
            this.maxValue = XMLTools.GetRequiredDoubleAttribute(navigator, StringTable.Get(3012));
            this.minAngle = XMLTools.GetRequiredFloatAttribute(navigator, StringTable.Get(3032));
            this.maxAngle = XMLTools.GetRequiredFloatAttribute(navigator, StringTable.Get(3052));
            this.penSettings = new PenSettings(navigator, null);
        }

        /// <summary>
        /// Attributes are written in the same order DeSerialize reads them; the pen writes its own
        /// settings to the same node.
        /// </summary>
        public override void Serialize(string gaugeDir, XmlDocument document, XmlNode node)
        {
            base.Serialize(gaugeDir, document, node);
            XMLTools.AddAttribute(document, node, StringTable.Get(3072), this.radius);
            XMLTools.AddAttribute(document, node, StringTable.Get(3088), this.syncValueRangeWithParent);
            XMLTools.AddAttribute(document, node, StringTable.Get(3140), this.syncAngleRangeWithParent);
            XMLTools.AddAttribute(document, node, StringTable.Get(3192), this.minValue);
            XMLTools.AddAttribute(document, node, StringTable.Get(3212), this.maxValue);
            XMLTools.AddAttribute(document, node, StringTable.Get(3232), this.minAngle);
            XMLTools.AddAttribute(document, node, StringTable.Get(3252), this.maxAngle);
            this.penSettings.Serialize(document, node, null);
        }

        /// <summary>
        /// The cast throws if the source is a different component type. The pen is cloned rather
        /// than shared, so disposing one copy leaves the other intact, and the base copy runs after
        /// the fields.
        /// </summary>
        public override void CloneFrom(Component source)
        {
            AnimatedArcComponent other = (AnimatedArcComponent) source;
            this.radius = other.radius;
            this.syncValueRangeWithParent = other.syncValueRangeWithParent;
            this.syncAngleRangeWithParent = other.syncAngleRangeWithParent;
            this.minValue = other.minValue;
            this.maxValue = other.maxValue;
            this.minAngle = other.minAngle;
            this.maxAngle = other.maxAngle;
            this.testValue = other.testValue;
            this.penSettings = (PenSettings) other.penSettings.Clone();
            base.CloneFrom(source);
        }

        /// <summary>
        /// The pen is configured first because its width feeds the size. With radius 50 and pen
        /// width 1, width and height are 2*50 + 2*1 = 102 and each half is 51, so the stroke fits
        /// inside the box. The base runs last, after the size is known.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            this.penSettings.Configure(transparency);
            AnalogFace parent = base.parent as AnalogFace;
            if (parent != null)
            {
                if (this.syncValueRangeWithParent)
                {
                    this.MinValue = parent.MinValue;
                    this.MaxValue = parent.MaxValue;
                }
                if (this.syncAngleRangeWithParent)
                {
                    this.MinAngle = parent.MinAngle;
                    this.MaxAngle = parent.MaxAngle;
                }
            }
            else
            {
                this.syncValueRangeWithParent = this.syncAngleRangeWithParent = false;
            }
            this.width = (this.radius * 2f) + (this.penSettings.Width * 2f);
            this.height = this.width;
            this.halfWidth = this.width / 2f;
            this.halfHeight = this.height / 2f;
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new AnimatedArcComponent();
        }

        /// <summary>
        /// The test value is seeded from the live value on channel 0 so design-time drawing starts
        /// from current data.
        /// </summary>
        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            this.testValue = base.GetLoggerValue(0, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// Test values are used when asked for or when no logger is given.
        /// </summary>
        public override void Draw(Graphics graphics, float offsetX, float offsetY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            double loggerValue = 0.0;
            if ((dataLogger == null) || useTestValues)
            {
                loggerValue = this.testValue;
            }
            else
            {
                loggerValue = base.GetLoggerValue(0, dataLogger);
            }
            float x = offsetX + this.x;
            float y = offsetY + this.y;
            // loggerValue is passed by reference to SafeComputeRatio, which turns it into the
            // value's share of the value range.
            double ratio = base.SafeComputeRatio(this.minValue, this.maxValue, ref loggerValue);
            // The sweep is the angle span times that ratio; with the defaults, -225 to 45 spans
            // 270 degrees, so a ratio of 0.5 gives 135 degrees, drawn from minAngle.
            float sweepAngle = (float) ((this.maxAngle - this.minAngle) * ratio);
            try
            {
                // GDI+ measures angles clockwise from the positive x axis; the rectangle is the
                // square around the offset centre.
                graphics.DrawArc(this.penSettings.Pen, new RectangleF(x - this.radius, y - this.radius, this.radius * 2f, this.radius * 2f), this.minAngle, sweepAngle);
            }
            catch (OutOfMemoryException)
            {
            }
            // An OutOfMemoryException from DrawArc is swallowed, so the base drawing still runs
            // for this frame.
            base.Draw(graphics, offsetX, offsetY, dataLogger, useTestValues);
        }

        /// <summary>
        /// Defaults give a 270-degree arc from -225 to 45 over values 0 to 100, synced to the
        /// parent, with a white pen of width 1 and the test value at the midpoint.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();
            this.radius = 50f;
            this.syncValueRangeWithParent = true;
            this.syncAngleRangeWithParent = true;
            this.minValue = 0.0;
            this.maxValue = 100.0;
            this.minAngle = -225f;
            this.maxAngle = 45f;
            this.penSettings = new PenSettings();
            this.penSettings.SetToDefaults(1f, Color.White);
            this.testValue = 50.0;
        }

        /// <summary>
        /// Adds three groups: ranges, appearance and test value.
        /// </summary>
        protected override void GetPropertyGroups(List<UltraGauge.Property.PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            UltraGauge.Property.PropertyGroup item = new UltraGauge.Property.PropertyGroup(StringTable.Get(3272));
            propertyGroups.Add(item);
            AnalogFace parent = base.parent as AnalogFace;
            // The sync options are offered only when the parent is an AnalogFace, matching
            // Configure, which ignores them otherwise.
            if (parent != null)
            {
                item.Properties.Add(new BoolProperty(StringTable.Get(3304), StringTable.Get(3356) + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + StringTable.Get(3404)));
            }
            item.Properties.Add(new DoubleProperty(StringTable.Get(3422), StringTable.Get(3442), Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0, this, StringTable.Get(3464)));
            item.Properties.Add(new DoubleProperty(StringTable.Get(3526), StringTable.Get(3546), Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0, this, StringTable.Get(3568)));
            if (parent != null)
            {
                item.Properties.Add(new BoolProperty(StringTable.Get(3630), StringTable.Get(3682) + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + StringTable.Get(3730)));
            }
            item.Properties.Add(new FloatProperty(StringTable.Get(3748), StringTable.Get(3768), Component.MinAngleValue, Component.MaxAngleValue, 1f, this, StringTable.Get(3790)));
            item.Properties.Add(new FloatProperty(StringTable.Get(3852), StringTable.Get(3872), Component.MinAngleValue, Component.MaxAngleValue, 1f, this, StringTable.Get(3894)));
            item = new UltraGauge.Property.PropertyGroup(StringTable.Get(3956));
            propertyGroups.Add(item);
            // The radius bounds 1E-06 to 1000 match the lower clamp in ResizeToRect.
            item.Properties.Add(new FloatProperty(StringTable.Get(3984), StringTable.Get(4000), 1E-06f, 1000f, 1f));
            item.Properties.Add(new PenProperty(StringTable.Get(4024), StringTable.Get(4050)));
            item = new UltraGauge.Property.PropertyGroup(StringTable.Get(4060));
            propertyGroups.Add(item);
            item.Properties.Add(new DoubleProperty(StringTable.Get(4090), StringTable.Get(4112), Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0));
        }
    }
}
