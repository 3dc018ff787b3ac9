/*
 * Draws an arc whose sweep follows one logged data value, mapping value to angle piecewise through
 * a list of steps rather than along one straight line from the minimum to the maximum. Range,
 * radius, pen and step settings are written to and read from XML attributes and are copied by
 * CloneFrom. Configure may copy the value and angle ranges from a parent AnalogFace, then derives
 * width and height from the radius plus the pen width. Draw finds the pair of step bounds around
 * the current value, takes the fraction of the way between them, and sweeps the arc from the
 * minimum angle. Left and Top only make sense after Configure, because the half sizes start at -1.
 */
using System.Drawing;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Xml.XPath;
using UltraGauge;
using UltraGauge.Property;

namespace NonLinearArcGauge
{
    internal class NonLinearAnimatedArcComponent : ComponentWithInputs, IDisposable
    {
        const string XML_ATTR_RADIUS = "radius";
        const string XML_ATTR_SYNC_VALUE_RANGE_WITH_PARENT = "syncValueRangeWithParent";
        const string XML_ATTR_SYNC_ANGLE_RANGE_WITH_PARENT = "syncAngleRangeWithParent";
        const string XML_ATTR_MIN_VALUE = "minValue";
        const string XML_ATTR_MAX_VALUE = "maxValue";
        const string XML_ATTR_MIN_ANGLE = "minAngle";
        const string XML_ATTR_MAX_ANGLE = "maxAngle";
        /// <summary>
        /// Filled by the static constructor with the single name "Data"; Draw and
        /// InitializeTestValues both read logger input index 0.
        /// </summary>
        private static string[] sm_InputNames;
        private bool m_disposed = false;

        private float m_radius;
        private bool m_syncValueRangeWithParent;
        private bool m_syncAngleRangeWithParent;
        private double m_minValue;
        private double m_maxValue;
        private float m_minAngle;
        private float m_maxAngle;
        private PenSettings m_borderPenSettings;
        private AnalogStepSettings m_analogStepSettings;

        /// <summary>
        /// Shown instead of live data when Draw gets no logger list or is asked for artificial
        /// data.
        /// </summary>
        double m_testValue;

        /// <summary>
        /// Half of width and height, set in Configure and used by Left and Top to turn the centre
        /// point x, y into a corner.
        /// </summary>
        float m_halfWidth;
        float m_halfHeight;

        /// <summary>
        /// Every number starts at -1 and the pen and step settings stay null. SetDefaults or
        /// DeSerialize must run before Configure, Draw, Serialize or CloneFrom, which use those
        /// settings.
        /// </summary>
        public NonLinearAnimatedArcComponent() {
            m_radius = -1;
            m_minValue = -1;
            m_maxValue = -1;
            m_minAngle = -1;
            m_maxAngle = -1;
            m_halfWidth = -1;
            m_halfHeight = -1;
        }

        ~NonLinearAnimatedArcComponent() {
            this.Dispose(false);
        }

        public override string PropertiesHelpTopic {
            get { return UltraGauge.Properties.Resources.NonLinearAnimatedArcComponent_PropertiesHelpTopic; }
        }

        public override string FriendlyName {
            get { return UltraGauge.Properties.Resources.NonLinearAnimatedArcComponent_FriendlyName; }
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base is disposed first. The flag makes later calls do nothing, and the pen is
        /// disposed only on the Dispose() path, not when the finalizer calls with false.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);

            if (!m_disposed) {
                if (disposing) {
                    if (m_borderPenSettings != null) {
                        m_borderPenSettings.Dispose();
                    }
                }
                m_disposed = true;
            }
        }

        public override IList<string> InputNames {
            get { return sm_InputNames; }
        }

        /// <summary>
        /// Attribute names match those in Serialize, so a saved component loads back with the same
        /// ranges and flags. The pen and step settings are read from this same node.
        /// </summary>
        public override void DeSerialize(string gaugeDir, XPathNavigator rootNode) {
            base.DeSerialize(gaugeDir, rootNode);

            m_radius = XMLTools.GetRequiredFloatAttribute(rootNode, XML_ATTR_RADIUS);

            m_syncValueRangeWithParent = XMLTools.GetRequiredBoolAttribute(rootNode, XML_ATTR_SYNC_VALUE_RANGE_WITH_PARENT);
            m_syncAngleRangeWithParent = XMLTools.GetRequiredBoolAttribute(rootNode, XML_ATTR_SYNC_ANGLE_RANGE_WITH_PARENT);
            m_minValue = XMLTools.GetRequiredDoubleAttribute(rootNode, XML_ATTR_MIN_VALUE);
            m_maxValue = XMLTools.GetRequiredDoubleAttribute(rootNode, XML_ATTR_MAX_VALUE);
            m_minAngle = XMLTools.GetRequiredFloatAttribute(rootNode, XML_ATTR_MIN_ANGLE);
            m_maxAngle = XMLTools.GetRequiredFloatAttribute(rootNode, XML_ATTR_MAX_ANGLE);

            m_borderPenSettings = new PenSettings(rootNode, null);
            m_analogStepSettings = new AnalogStepSettings(rootNode);
        }

        public override void Serialize(string gaugeDir, XmlDocument document, XmlNode rootNode) {
            base.Serialize(gaugeDir, document, rootNode);

            XMLTools.AddAttribute(document, rootNode, XML_ATTR_RADIUS, m_radius);

            XMLTools.AddAttribute(document, rootNode, XML_ATTR_SYNC_VALUE_RANGE_WITH_PARENT, m_syncValueRangeWithParent);
            XMLTools.AddAttribute(document, rootNode, XML_ATTR_SYNC_ANGLE_RANGE_WITH_PARENT, m_syncAngleRangeWithParent);
            XMLTools.AddAttribute(document, rootNode, XML_ATTR_MIN_VALUE, m_minValue);
            XMLTools.AddAttribute(document, rootNode, XML_ATTR_MAX_VALUE, m_maxValue);
            XMLTools.AddAttribute(document, rootNode, XML_ATTR_MIN_ANGLE, m_minAngle);
            XMLTools.AddAttribute(document, rootNode, XML_ATTR_MAX_ANGLE, m_maxAngle);

            m_borderPenSettings.Serialize(document, rootNode, null);
            m_analogStepSettings.Serialize(document, rootNode);
        }

        /// <summary>
        /// The source must be a NonLinearAnimatedArcComponent, or the cast throws
        /// InvalidCastException. The pen and step settings are cloned rather than shared, and the
        /// base copy runs last.
        /// </summary>
        public override void CloneFrom(Component source) {

            NonLinearAnimatedArcComponent nlaaSource = (NonLinearAnimatedArcComponent)source;

            m_radius = nlaaSource.m_radius;

            m_syncValueRangeWithParent = nlaaSource.m_syncValueRangeWithParent;
            m_syncAngleRangeWithParent = nlaaSource.m_syncAngleRangeWithParent;
            m_minValue = nlaaSource.m_minValue;
            m_maxValue = nlaaSource.m_maxValue;
            m_minAngle = nlaaSource.m_minAngle;
            m_maxAngle = nlaaSource.m_maxAngle;

            m_testValue = nlaaSource.m_testValue;

            m_borderPenSettings = (PenSettings)nlaaSource.m_borderPenSettings.Clone();
            m_analogStepSettings = (AnalogStepSettings)nlaaSource.m_analogStepSettings.Clone();

            base.CloneFrom(source);
        }

        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger) {

            // The pen is set up first because its width is used below to size the component.
            m_borderPenSettings.Configure(transparency);

            // syncronize with the parent
            AnalogFace parentFace = this.parent as AnalogFace;

            // With no AnalogFace parent, both sync flags are cleared, so the component's own
            // ranges are used and saved.
            if (parentFace != null) {
                if (m_syncValueRangeWithParent) {
                    this.MinValue = parentFace.MinValue;
                    this.MaxValue = parentFace.MaxValue;
                }
                if (m_syncAngleRangeWithParent) {
                    this.MinAngle = parentFace.MinAngle;
                    this.MaxAngle = parentFace.MaxAngle;
                }
            }
            else {
                m_syncValueRangeWithParent = m_syncAngleRangeWithParent = false;
            }

            // The box must hold the radius plus a pen width on each side. For example, radius 50
            // and pen width 1 give width and height 102, and half sizes of 51.
            this.width = this.m_radius * 2 + m_borderPenSettings.Width * 2;
            this.height = this.width;

            this.m_halfWidth = this.width / 2;
            this.m_halfHeight = this.height / 2;

            // The base is configured only after width and height are final.
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance() {
            return new NonLinearAnimatedArcComponent();
        }

        /// <summary>
        /// Reads the test value from input 0 of the logger list, so the editor preview starts from
        /// real data.
        /// </summary>
        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger) {
            m_testValue = GetLoggerValue(0, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        public override void Draw(Graphics g, float margin, float offset, IList<DataProfile> dataLogger, bool artificialData) {

            double value = 0;

            // Uses live data only when a logger list exists and artificial data is not asked for.
            if (dataLogger == null || artificialData) {
                value = m_testValue;
            }
            else {
                value = GetLoggerValue(0, dataLogger);
            }

            // NonLinear part. Get appropriate angle range
            // also get range of nonlinear portion
            double minStepValue = this.m_minValue;
            double maxStepValue = this.m_maxValue;
            float minStepAngle = this.m_minAngle;
            float maxStepAngle = this.m_maxAngle;

            // Steps should be ascending
            foreach (AnalogStepSettings.AnalogStepInfo stepInfo in m_analogStepSettings.Steps) {
                // A value equal to a step counts as part of the upper segment.
                if (value >= stepInfo.stepValue) {

                    minStepValue = stepInfo.stepValue;
                    minStepAngle = stepInfo.stepAngle;
                }
                else {
                    maxStepValue = stepInfo.stepValue;
                    maxStepAngle = stepInfo.stepAngle;
                    break;
                }
            }

            // x and y are the arc's centre, as ResizeToRect sets them, so the rectangle below is
            // offset by the radius on each side.
            float drawX = margin + x;
            float drawY = offset + y;

            // The value is passed by ref, so the helper may change it while working out the
            // fraction.
            double stepPercentProgress = SafeComputeRatio(minStepValue, maxStepValue, ref value);
            // The fraction scales only the current segment's angle span. With bounds -90..45 and a
            // fraction of 0.5, the segment sweep is 135 * 0.5 = 67.5.
            float stepSweepAngle = (float)((maxStepAngle - minStepAngle) * stepPercentProgress);

            try {
                // GDI+ angles are in degrees, clockwise from the positive x axis. The arc starts
                // at the minimum angle, and its sweep is the full angle of the segments below plus
                // the partial segment. In the 70 example that is (-90 - -225) + 67.5 = 202.5
                // degrees.
                g.DrawArc(m_borderPenSettings.Pen,
                    new RectangleF(drawX - m_radius, drawY - m_radius, m_radius * 2, m_radius * 2), this.m_minAngle, minStepAngle - this.m_minAngle + stepSweepAngle);
            }
            catch (OutOfMemoryException) { // argument error from drawing code, non critical error.
            }

            base.Draw(g, margin, offset, dataLogger, artificialData);
        }


        /// <summary>
        /// Defaults give a 270 degree arc from -225 to 45 for values 0 to 100, with both syncs on,
        /// a white pen of width 1, no steps, and a test value in the middle.
        /// </summary>
        public override void SetDefaults() {
            base.SetDefaults();

            this.m_radius = 50;
            this.m_syncValueRangeWithParent = true;
            this.m_syncAngleRangeWithParent = true;
            this.m_minValue = 0;
            this.m_maxValue = 100;
            this.m_minAngle = -225;
            this.m_maxAngle = 45;
            this.m_borderPenSettings = new PenSettings();
            this.m_borderPenSettings.SetToDefaults(1, Color.White);
            m_analogStepSettings = new AnalogStepSettings();

            this.m_testValue = 50;
        }

        /// <summary>
        /// The sync check boxes are offered only when the parent is an AnalogFace, because
        /// Configure clears both flags otherwise.
        /// </summary>
        protected override void GetPropertyGroups(List<UltraGauge.Property.PropertyGroup> propertyGroups) {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup pgGeneral = new PropertyGroup( UltraGauge.Properties.Resources.NonLinearAnimatedArcComponent_PropertyGroup_General );
            propertyGroups.Add(pgGeneral);

            AnalogFace parentFace = this.parent as AnalogFace;
            if (parentFace != null) {
                pgGeneral.Properties.Add(
                    new BoolProperty(XML_ATTR_SYNC_VALUE_RANGE_WITH_PARENT, "When true, the value range of this gauge is the same as the value range of the container " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + "." +
                        "You must un-check this box in order to set the range of this gauge."
                ));
            }

            pgGeneral.Properties.Add(new DoubleProperty(XML_ATTR_MIN_VALUE, "The lowest value corresponding to the beginning of the arc.", MinDoubleDataValue, MaxDoubleDataValue, 1, this, "You must turn of the sync option above in order to set this property."));
            pgGeneral.Properties.Add(new DoubleProperty(XML_ATTR_MAX_VALUE, "The largest value corresponding to the end of the arc.", MinDoubleDataValue, MaxDoubleDataValue, 1, this, "You must turn of the sync option above in order to set this property."));

            if (parentFace != null) {
                pgGeneral.Properties.Add(
                    new BoolProperty(XML_ATTR_SYNC_ANGLE_RANGE_WITH_PARENT, "When true, the angle range of this gauge is the same as the angle range of the container " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + "." +
                        "You must un-check this box in order to set the angle range of this gauge."
                ));
            }
            pgGeneral.Properties.Add(new FloatProperty(XML_ATTR_MIN_ANGLE, "The angle corresponding to the minimum value", MinAngleValue, MaxAngleValue, 1, this, "You must turn off the sync option above in order to set this property."));
            pgGeneral.Properties.Add(new FloatProperty(XML_ATTR_MAX_ANGLE, "The angle corresponding to the maximum value", MinAngleValue, MaxAngleValue, 1, this, "You must turn off the sync option above in order to set this property."));
            // The hint strings state the rules Draw depends on: steps ascend in value and lie
            // within the angle range.
            pgGeneral.Properties.Add(new AnalogStepProperty("AnalogStepSettings", "Configure the nonlinear steps in the analog scale.", this, "The value of each step must be larger than all the steps that came before.", "The angle of the step must be between the min and max angle of the scale."));

            pgGeneral = new PropertyGroup("Dimensions");
            propertyGroups.Add(pgGeneral);
            // The lower bound 1e-6 matches the floor ResizeToRect keeps, so the radius never
            // reaches zero.
            pgGeneral.Properties.Add(new FloatProperty(XML_ATTR_RADIUS, "Specifies the radius of the circle. Note: This property does not " +
                "include the line width, so the width and height of " +
                "this arc form is (radius * 2) + line width.", 1e-6f, 1000f, 1));

            pgGeneral.Properties.Add(new PenProperty("PenSettings", "Draw Settings for line."));

            pgGeneral = new PropertyGroup(UltraGauge.Properties.Resources.Data_PropertyGroup);
            propertyGroups.Add(pgGeneral);
            pgGeneral.Properties.Add(new DoubleProperty("TestValue", "The value used for rendering this component in the editor.", Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1));
        }

        /// <summary>
        /// The new centre is the middle of the rectangle. The radius and pen scale by the combined
        /// ratio, for example radius 50 and ratio 0.5 give 25, and the 1e-6 floor stops the radius
        /// from collapsing to zero or going negative. Width and height are not recomputed here.
        /// </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio) {

            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            this.x = rect.Left + rect.Width / 2;
            this.y = rect.Top + rect.Height / 2;

            m_radius = (float)Math.Max(1e-6f, m_radius * deltaCombinedRatio);
            m_borderPenSettings.Resize(deltaCombinedRatio);
        }

        #region Property Definitions

        public override string XmlNodeName {
            get { return UltraGauge.Properties.Resources.NonLinearAnimatedArcComponent_XmlNodeName; }
        }

        public override string Description {
            get { return UltraGauge.Properties.Resources.NonLinearAnimatedArcComponent_Description; }
        }

        public override float Left {
            get { return this.x - this.m_halfWidth; }
        }

        public override float Top {
            get { return this.y - this.m_halfHeight; }
        }

        /// <summary>
        /// True because width is always set equal to height in Configure.
        /// </summary>
        public override bool HasAFixedAspectRatio {
            get { return true; }
        }

        /// <summary>
        /// The setter announces a change to DoNotSyncValueRangeWithParent, the inverse flag, not to
        /// this property's own name.
        /// </summary>
        public bool SyncValueRangeWithParent {
            get { return this.m_syncValueRangeWithParent; }
            set {
                this.m_syncValueRangeWithParent = value;
                this.OnPropertyChanged("DoNotSyncValueRangeWithParent");
            }
        }

        /// <summary>
        /// Read-only inverse of the sync flag. Its value changes whenever the setter above runs.
        /// </summary>
        public bool DoNotSyncValueRangeWithParent {
            get { return !this.m_syncValueRangeWithParent; }
        }

        public bool SyncAngleRangeWithParent {
            get { return this.m_syncAngleRangeWithParent; }
            set {
                this.m_syncAngleRangeWithParent = value;
                this.OnPropertyChanged("DoNotSyncAngleRangeWithParent");
            }
        }

        public bool DoNotSyncAngleRangeWithParent {
            get { return !this.m_syncAngleRangeWithParent; }
        }

        /// <summary>
        /// The range setters raise no change notice. Configure writes them directly from the parent
        /// face when syncing is on.
        /// </summary>
        public double MinValue {
            get { return this.m_minValue; }
            set { this.m_minValue = value; }
        }

        public double MaxValue {
            get { return this.m_maxValue; }
            set { this.m_maxValue = value; }
        }

        public float MinAngle {
            get { return this.m_minAngle; }
            set { this.m_minAngle = value; }
        }

        public float MaxAngle {
            get { return this.m_maxAngle; }
            set { this.m_maxAngle = value; }
        }

        public float Radius {
            get { return this.m_radius; }
            set { this.m_radius = value; }
        }

        /// <summary>
        /// Only a getter, so the pen object itself is edited in place rather than replaced.
        /// </summary>
        public PenSettings PenSettings {
            get { return this.m_borderPenSettings; }
        }

        /// <summary>
        /// Replacing the step settings does not check their order. Draw assumes the steps ascend in
        /// value.
        /// </summary>
        public AnalogStepSettings AnalogStepSettings {
            get { return m_analogStepSettings; }
            set { m_analogStepSettings = value; }
        }

        public double TestValue {
            get { return this.m_testValue; }
            set { this.m_testValue = value; }
        }

        #endregion

        /// <summary>
        /// Runs once per type before first use, so InputNames always returns the same one-element
        /// array shared by every instance.
        /// </summary>
        static NonLinearAnimatedArcComponent() {
            sm_InputNames = new string[] { "Data" };
        }
    }
}
