/*
 * Draws a bar whose filled length follows one data value between a minimum and a maximum. The bar
 * is painted with a two-colour linear gradient that runs in one of four directions. Its settings
 * round-trip through XML attributes in Serialize and DeSerialize, and CloneFrom copies them,
 * deep-copying the colours. Configure must run before Draw because it builds the gradient brush
 * that Draw only uses, and Dispose releases that brush. Draw reads its value from the logger's
 * first input, or from testValue when there is no logger or test values are requested.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using UltraGauge.Property;

namespace UltraGauge
{
    public class Bar : ComponentWithInputs, IDisposable
    {
        /// <summary>
        /// Serialize and DeSerialize share these attribute names, so a saved bar reads back under
        /// the same keys.
        /// </summary>
        private const string WIDTH_ATTRIBUTE = "width";
        private const string HEIGHT_ATTRIBUTE = "height";
        private const string MIN_VALUE_ATTRIBUTE = "minValue";
        private const string MAX_VALUE_ATTRIBUTE = "maxValue";
        private const string START_ATTRIBUTE = "start";
        private const string END_ATTRIBUTE = "end";
        private const string DIRECTION_ATTRIBUTE = "direction";

        /// <summary>
        /// The edge the fill grows from. It sets the gradient's end points in Configure and where
        /// the fill rectangle is anchored in Draw.
        /// </summary>
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            TopToBottom,
            BottomToTop
        }

        /// <summary>
        /// The bar has a single input, so every value read uses logger index 0. The array is static
        /// and shared by all bars through InputNames.
        /// </summary>
        static string[] _inputNames = { @"Data" };

        private bool disposed = false;
        private double minValue;
        private double maxValue;
        private ColorSettings startColor;
        private ColorSettings endColor;
        private Direction direction;
        /// <summary>
        /// Null until the first Configure, and replaced each time Configure runs.
        /// </summary>
        private LinearGradientBrush gradientBrush;
        /// <summary>
        /// Drawn in place of live data when there is no logger or useTestValues is true.
        /// </summary>
        private double testValue;

        public Bar()
        {
            // Both limits start at -1 until SetDefaults or DeSerialize assigns the real ones.
            this.minValue = -1;
            this.maxValue = -1;
        }

        /// <summary>
        /// The finalizer path passes false, so the managed brush is left alone and only the flag is
        /// set.
        /// </summary>
        ~Bar()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base is called first on every call. The brush is disposed only on the explicit
        /// Dispose path and only once, because the flag makes later calls skip it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposed)
            {
                if (disposing)
                {
                    if (gradientBrush != null) gradientBrush.Dispose();
                }
                disposed = true;
            }
        }

        public override String PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.Bar_PropertiesHelpTopic;
            }
        }

        public override String FriendlyName
        {
            get
            {
                return Properties.Resources.Bar_FriendlyName;
            }
        }

        public override IList<string> InputNames
        {
            get
            {
                return _inputNames;
            }
        }

        // This method is used to restore a GaugeComponent from an Xml document.
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            width = XMLTools.GetRequiredFloatAttribute(componentNode, WIDTH_ATTRIBUTE);
            height = XMLTools.GetRequiredFloatAttribute(componentNode, HEIGHT_ATTRIBUTE);
            minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MIN_VALUE_ATTRIBUTE);
            maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MAX_VALUE_ATTRIBUTE);
            string direction = XMLTools.GetRequiredStringAttribute(componentNode, DIRECTION_ATTRIBUTE);
            startColor = new ColorSettings(componentNode, START_ATTRIBUTE);
            endColor = new ColorSettings(componentNode, END_ATTRIBUTE);

            try
            {
                // Parsing ignores case, so "lefttoright" and "LeftToRight" both load. Any parse
                // failure is rethrown with the offending text and the attribute name.
                BarDirection = (Direction)Enum.Parse(BarDirection.GetType(), direction, true);
            }
            catch (Exception)
            {
                throw new Exception("Unexpected value \"" + direction + "\" for enum \"" + DIRECTION_ATTRIBUTE + "\" in Bar tag");
            }

            // After loading, the test value starts at the top of the range, as it does in
            // SetDefaults.
            testValue = maxValue;
        } 

        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);
            XMLTools.AddAttribute(xmlDoc, componentNode, WIDTH_ATTRIBUTE, width);
            XMLTools.AddAttribute(xmlDoc, componentNode, HEIGHT_ATTRIBUTE, height);
            XMLTools.AddAttribute(xmlDoc, componentNode, MIN_VALUE_ATTRIBUTE, minValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, MAX_VALUE_ATTRIBUTE, maxValue);
            // Stored as the enum name, which DeSerialize parses back.
            XMLTools.AddAttribute(xmlDoc, componentNode, DIRECTION_ATTRIBUTE, Enum.GetName(BarDirection.GetType(), BarDirection));
            startColor.Serialize(xmlDoc, componentNode, START_ATTRIBUTE);
            endColor.Serialize(xmlDoc, componentNode, END_ATTRIBUTE);
        }

        public override void CloneFrom(Component orig)
        {
            // The cast throws InvalidCastException when orig is not a Bar.
            Bar origBar = (Bar)orig;

            this.width = origBar.width;
            this.height = origBar.height;
            this.minValue = origBar.minValue;
            this.maxValue = origBar.maxValue;
            this.BarDirection = origBar.BarDirection;
            this.testValue = origBar.testValue;
            // The colours are cloned rather than shared, so editing one bar's colours leaves the
            // other untouched. The brush is not copied, so the copy needs Configure before Draw.
            this.startColor = (ColorSettings)origBar.startColor.Clone();
            this.endColor = (ColorSettings)origBar.endColor.Clone();

            base.CloneFrom(orig);
        }

        /// <summary>
        /// Must run before Draw, because Draw fills with gradientBrush and never creates it. Call this
        /// again after changing size, direction or colours so the gradient is rebuilt.
        /// </summary>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The colours are configured before the brush below reads their alpha, red, green and
            // blue values.
            startColor.Configure(transparency);
            endColor.Configure(transparency);

            // The old brush is released before a new one replaces it.
            if (gradientBrush != null)
            {
                gradientBrush.Dispose();
                gradientBrush = null;
            }

            // The gradient spans the whole bar, from one unit before the start edge to the far
            // edge, not just the filled part, so each colour stays in the same place as the value
            // changes. For example, LeftToRight on a 75-wide bar runs from x = -1 to x = 75. If
            // BarDirection matches no case, both points stay at the origin.
            PointF p1 = new PointF(0, 0);
            PointF p2 = new PointF(0, 0);
            switch (BarDirection)
            {
                case Direction.LeftToRight:
                    p1 = new PointF(-1, 0);
                    p2 = new PointF(width, 0);
                    break;
                case Direction.RightToLeft:
                    p1 = new PointF(width, 0);
                    p2 = new PointF(-1, 0);
                    break;
                case Direction.TopToBottom:
                    p1 = new PointF(0, -1);
                    p2 = new PointF(0, height);
                    break;
                case Direction.BottomToTop:
                    p1 = new PointF(0, height);
                    p2 = new PointF(0, -1);
                    break;
            }
            gradientBrush = new LinearGradientBrush(p1, 
                                             p2, 
                                             Color.FromArgb(startColor.Alpha, startColor.Red, startColor.Green, startColor.Blue), 
                                             Color.FromArgb(endColor.Alpha, endColor.Red, endColor.Green, endColor.Blue));

            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new Bar();
        }


        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The first logger value, the Data input, becomes the new test value.
            testValue = GetLoggerValue(0, dataLogger);

            base.InitializeTestValues(inputs, dataLogger);
        }

        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            double loggerValue = 0;
            if ((dataLogger == null) || useTestValues)
            {
                loggerValue = testValue;
            }
            else
            {
                loggerValue = GetLoggerValue(0, dataLogger);
            }

            // ratio is the fraction of the length to fill, computed from the value and the range.
            double ratio = SafeComputeRatio(minValue, maxValue, ref loggerValue);

            float xTrans = parentX + x;
            float yTrans = parentY + y;

            // These stay at -1 only when BarDirection matches no case.
            float fillX = -1, fillY = -1, fillWidth = -1, fillHeight = -1;
            switch (BarDirection)
            {
                case Direction.LeftToRight:
                    fillX = 0;
                    fillY = 0;
                    fillWidth = (float)(width * ratio);
                    fillHeight = height;
                    break;
                // Reverse directions anchor the fill to the far edge. For example, width 75 and
                // ratio 0.4 give fillWidth 30 and fillX 45, so the fill covers x 45 to 75.
                case Direction.RightToLeft:
                    fillWidth = (float)(width * ratio);
                    fillHeight = height;
                    fillX = width - fillWidth;
                    fillY = 0;
                    break;
                case Direction.TopToBottom:
                    fillX = 0;
                    fillY = 0;
                    fillWidth = width;
                    fillHeight = (float)(height * ratio);
                    break;
                // The vertical case works the same way: height 25 and ratio 0.4 give fillHeight 10
                // at fillY 15, filling up from the bottom.
                case Direction.BottomToTop:
                    fillWidth = width;
                    fillHeight = (float)(height * ratio);
                    fillX = 0;
                    fillY = height - fillHeight;
                    break;
            }

            // The rectangle is filled in bar-local coordinates. The finally block undoes the
            // translation even if FillRectangle throws, so later drawing on the shared Graphics is
            // not shifted.
            buffer.TranslateTransform(xTrans, yTrans);
            try
            {
                buffer.FillRectangle(gradientBrush, new RectangleF(fillX, fillY, fillWidth, fillHeight));
            }
            finally
            {
                buffer.TranslateTransform(-xTrans, -yTrans);
            }

            // The base draw gets the untranslated parent offsets, because the transform has
            // already been reverted.
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }


        /// <summary>
        /// The default bar is 75 by 25 with range 0 to 100, red to blue, left to right, and the
        /// test value at the maximum.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();
            width = 75;
            height = 25;
            minValue = 0;
            maxValue = 100;
            // New ColorSettings objects replace any existing ones rather than being reset in
            // place.
            startColor = new ColorSettings();
            startColor.SetToDefaults(Color.Red);
            endColor = new ColorSettings();
            endColor.SetToDefaults(Color.Blue);
            BarDirection = Direction.LeftToRight;
            testValue = maxValue;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            PropertyGroup group = new PropertyGroup(Properties.Resources.MainWindow_PropertyGroup_BarSize);
            propertyGroups.Add(group);

            // These name the Width and Height properties. The lower limit
            // of 1e-06 keeps the size above zero.
            group.Properties.Add(new FloatProperty("Width", Properties.Resources.Common_Description_Width, 1e-06f, 2000f, 1.0f));
            group.Properties.Add(new FloatProperty("Height", Properties.Resources.Common_Description_Height, 1e-06f, 2000f, 1.0f));

            group = new PropertyGroup(Properties.Resources.MainWindow_PropertyGroup_BarDataRange);
            propertyGroups.Add(group);
            group.Properties.Add(new DoubleProperty(MIN_VALUE_ATTRIBUTE, Properties.Resources.Bar_Description_MinValue, MinDoubleDataValue, MaxDoubleDataValue, 1.0));
            group.Properties.Add(new DoubleProperty(MAX_VALUE_ATTRIBUTE, Properties.Resources.Bar_Description_MaxValue, MinDoubleDataValue, MaxDoubleDataValue, 1.0));

            group = new PropertyGroup(Properties.Resources.MainWindow_PropertyGroup_BarAppearance);
            propertyGroups.Add(group);
            group.Properties.Add(new EnumProperty("BarDirection", Properties.Resources.MainWindow_Description_BarDirection));
            // The dotted names reach the PreColor of the objects returned by StartColorSettings
            // and EndColorSettings.
            group.Properties.Add(new ColorProperty("StartColorSettings.PreColor", Properties.Resources.ColorSettings_Start));
            group.Properties.Add(new ColorProperty("EndColorSettings.PreColor", Properties.Resources.ColorSettings_End));

            group = new PropertyGroup(Properties.Resources.MainWindow_PropertyGroup_BarTesting);
            propertyGroups.Add(group);
            group.Properties.Add(new DoubleProperty(@"TestValue", Properties.Resources.MainWindow_Description_TestValue, MinDoubleDataValue, MaxDoubleDataValue, 1.0));
        }

        public override string XmlNodeName
        {
            get { return Properties.Resources.Bar_XmlNodeName; }
        }

        public override string Description
        {
            get { return Properties.Resources.Bar_Description; }
        }

        /// <summary>
        /// Draw reads the range, the test value and the direction on every call, so changes to them
        /// show on the next draw. Size, direction and colour changes also need Configure to rebuild
        /// the gradient.
        /// </summary>
        public double MinValue
        {
            get
            {
                return minValue;
            }

            set
            {
                minValue = value;
            }
        }

        public double MaxValue
        {
            get
            {
                return maxValue;
            }

            set
            {
                maxValue = value;
            }
        }

        /// <summary>
        /// Returns the live object, so edits change this bar directly.
        /// </summary>
        public ColorSettings StartColorSettings
        {
            get { return startColor; }
        }

        public ColorSettings EndColorSettings
        {
            get { return endColor; }
        }

        public Direction BarDirection
        {
            get { return direction; }
            set { direction = value; }
        }

        public double TestValue
        {
            get
            {
                return testValue;
            }
            set
            {
                testValue = value;
            }
        }
    }
}
