using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using UltraGauge.Property;

namespace UltraGauge
{
    /// <summary>Class for an analog face. Not technically an indicator since it cannot have
    /// a <see cref="Input">data value</see> associated with it</summary>
    public class AnalogFace : Component, IDisposable
    {
        public override string XmlNodeName => UltraGauge.Properties.Resources.AnalogFace_XmlNodeName;
        public override string Description => UltraGauge.Properties.Resources.AnalogFace_Description;

        public override string PropertiesHelpTopic
        {
            get { return UltraGauge.Properties.Resources.AnalogFace_PropertiesHelpTopic; }
        }

        public override string FriendlyName
        {
            get { return UltraGauge.Properties.Resources.AnalogFace_FriendlyName; }
        }

        public override float Left => x - halfWidth;
        public override float Top => y - halfHeight;

        public override bool HasAFixedAspectRatio
        {
            get { return true; }
        }
        
        /// <summary>The minimum value of the analog face</summary>
        public double MinValue
        {
            get { return minValue; }
            set { minValue = value; }
        }

        /// <summary>The maximum value of the analog face</summary>
        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        /// <summary>The minimum angle of the analog face</summary>
        public float MinAngle
        {
            get { return minAngle; }
            set { minAngle = value; }
        }

        /// <summary>The maximum angle of the analog face</summary>
        public float MaxAngle
        {
            get { return maxAngle; }
            set { maxAngle = value; }
        }

        /// <summary>The radius of the arc of the analog face</summary>
        public float ArcRadius
        {
            get { return arcRadius; }
            set { arcRadius = value; }
        }

        /// <summary>The pen settings for the arc of the analog face</summary>
        public PenSettings ArcPenSettings
        {
            get { return arcPenSettings; }
        }

        // The pen settings for the minor ticks of the analog face
        public AnalogTickSettings MinorTickSettings
        {
            get { return minorTickSettings; }
        }

        // The pen settings for the major ticks of the analog face
        public AnalogTickSettings MajorTickSettings
        {
            get { return majorTickSettings; }
        }

        // The offset of the labels from the arc radius
        public float LabelOffset
        {
            get { return labelOffset; }
            set { labelOffset = value; }
        }

        // The settings for the text
        public GaugeTextSettings TextSettings
        {
            get { return textSettings; }
        }

        private const string MinValueAttrib = "minValue";
        private const string MaxValueAttrib = "maxValue";
        private const string MinAngleAttrib = "minAngle";
        private const string MaxAngleAttrib = "maxAngle";
        private const string ArcRadiusAttrib = "arcRadius";
        private const string ArcTag = "arc";
        private const string MinorTicksTag = "minor";
        private const string MajorTicksTag = "major";
        private const string LabelOffsetAttrib = "labelOffset";

        private bool disposed;

        // The minimum value of the analog face
        private double minValue;

        // The maximum value of the analog face
        private double maxValue;

        // The minimum angle (degrees) of the analog face
        private float minAngle;

        // The maximum angle (degrees) of the analog face
        private float maxAngle;

        // The arc radius of the analog face
        private float arcRadius;

        // The pen settings of the arc of the analog face
        private PenSettings arcPenSettings;

        // The pen settings for the minor ticks of the analog face
        private AnalogTickSettings minorTickSettings;

        // The pen settings for the major ticks of the analog face
        private AnalogTickSettings majorTickSettings;

        // The offset of the labels from the arc radius
        private float labelOffset;

        // The settings for the text
        private GaugeTextSettings textSettings;

        // These values will be computed in Configure
        private float halfWidth;
        private float halfHeight;

        /// <summary>Constructor</summary>
        public AnalogFace()
        {
            // don't calc these at this time because we've not yet resized
            minValue = -1; 
            maxValue = -1;
            minAngle = -1; 
            maxAngle = -1; 
            arcRadius = -1; 
            labelOffset = -1;
            halfWidth = -1;
            halfHeight = -1;
        }

        /// <summary>Destructor</summary>
        ~AnalogFace()
        {
            Dispose(false);

        }

        /// <summary>Implements <see cref="IDisposable"/></summary>
        /// <remarks>Call GC.SuppressFinalize(this) in a derived class when you are overriding Dispose
        /// and creating a finalizer (do not override the finalizer itself. The derive class finalizer 
        /// will be called by the base class finalizer). See the following quote from 
        /// http://msdn2.microsoft.com/en-us/library/system.gc.suppressfinalize.aspx :
        /// 
        /// In addition, if your base class also has a finalizer and implements the Dispose method, 
        /// you should follow this pattern in your subclass:
        ///
        /// Your derived class should override the protected Dispose(Boolean) method. 
        /// 
        /// Your Dispose(Boolean) method should call the Dispose(Boolean) method of its 
        /// base class from within the try block.
        ///
        /// Your derived class finalizer should call Dispose(false).
        ///
        /// Call GC.SuppressFinalize from a class constructor if that class overrides the 
        /// Object.Finalize method. Otherwise, put the call in the IDisposable.Dispose method.
        /// </remarks>        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Override of UltraGauge.Component method </summary>
        protected override void Dispose(bool disposing)
        {
            // The base is disposed first and is not guarded by the disposed flag, so a second
            // Dispose still reaches the base.
            base.Dispose(disposing);

            if (!this.disposed)
            {
                if (disposing)
                {
                    // dispose managed objects
                    if (arcPenSettings != null)
                      arcPenSettings.Dispose();

                    if (minorTickSettings != null)
                      minorTickSettings.Dispose();

                    if (majorTickSettings != null)
                      majorTickSettings.Dispose();

                    if (textSettings != null)
                      textSettings.Dispose();
                }
                this.disposed = true;
            }
        }

        /// <summary>Method to deserialize this component from 
        /// an <see cref="XPathNavigator">XPath navigator</see></summary>
        /// 
        /// <param name="gaugeDir">The gauge directory</param>
        /// <param name="componentNode">The component node to read from</param>
        /// 
        /// <exception cref="SerializationException">Thrown if a required XML element or attribute is missing</exception>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MinValueAttrib);
            maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, MaxValueAttrib);
            minAngle = XMLTools.GetRequiredFloatAttribute(componentNode, MinAngleAttrib);
            maxAngle = XMLTools.GetRequiredFloatAttribute(componentNode, MaxAngleAttrib);
            arcRadius = XMLTools.GetRequiredFloatAttribute(componentNode, ArcRadiusAttrib);
            labelOffset = XMLTools.GetRequiredFloatAttribute(componentNode, LabelOffsetAttrib);
            arcPenSettings = new PenSettings(componentNode, ArcTag);
            minorTickSettings = new AnalogTickSettings(componentNode, MinorTicksTag);
            majorTickSettings = new AnalogTickSettings(componentNode, MajorTicksTag);

            // Labels are drawn from textSettings, so it must be read here for Configure to measure
            // strings.
            textSettings = new GaugeTextSettings(componentNode, false);
        }

        /// <summary>Method to serialize this component to XML</summary>
        /// <param name="gaugeDir">The gauge directory</param>
        /// <param name="xmlDoc">The XML document</param>
        /// <param name="componentNode">The component node to append ourselves to</param>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            // first serialize the base settings
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            // add our attributes
            XMLTools.AddAttribute(xmlDoc, componentNode, MinValueAttrib, minValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, MaxValueAttrib, maxValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, MinAngleAttrib, minAngle);
            XMLTools.AddAttribute(xmlDoc, componentNode, MaxAngleAttrib, maxAngle);
            XMLTools.AddAttribute(xmlDoc, componentNode, ArcRadiusAttrib, arcRadius);
            XMLTools.AddAttribute(xmlDoc, componentNode, LabelOffsetAttrib, labelOffset);
            arcPenSettings.Serialize(xmlDoc, componentNode, ArcTag);
            minorTickSettings.Serialize(xmlDoc, componentNode, MinorTicksTag);
            majorTickSettings.Serialize(xmlDoc, componentNode, MajorTicksTag);
            textSettings.Serialize(xmlDoc, componentNode);
        }

        /// <summary>Override of UltraGauge.Component method </summary>
        public override void CloneFrom(Component orig)
        {
            // orig must be an AnalogFace, otherwise this cast throws InvalidCastException. The
            // settings objects are cloned so that the two faces never share pens or fonts that
            // either one may dispose.
            AnalogFace origFace = (AnalogFace)orig;
            minValue = origFace.minValue;
            maxValue = origFace.maxValue;
            minAngle = origFace.minAngle;
            maxAngle = origFace.maxAngle;
            arcRadius = origFace.arcRadius;
            labelOffset = origFace.labelOffset;
            arcPenSettings = (PenSettings)origFace.arcPenSettings.Clone();
            minorTickSettings = (AnalogTickSettings)origFace.minorTickSettings.Clone();
            majorTickSettings = (AnalogTickSettings)origFace.majorTickSettings.Clone();
            textSettings = (GaugeTextSettings)origFace.textSettings.Clone();
            
            // The base copy runs last, after every settings object is already in place.
            base.CloneFrom(orig);
        }

        /// <summary>Calculates our width and height, and does any further initialization</summary>
        /// 
        /// <param name="transparency">The gauge tranparency percent (0-100)</param>
        /// <param name="inputs">The <see cref="Input">gauge inputs</see> </param>
        /// <param name="dataLogger">The list of data profiles</param>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // configure the pen settings to use that transparency
            arcPenSettings.Configure(transparency);
            minorTickSettings.Configure(transparency);
            majorTickSettings.Configure(transparency);
            textSettings.Configure(transparency);

            // create an image to use to measure strings with. We do this since you cannot create
            // a Graphics object without having an image
            float maxStrLen = 0;
            // MeasureString needs a Graphics, and a Graphics needs an image, so a 1x1 bitmap is
            // used only to measure. Both objects are disposed straight after.
            using (Image img = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(img))
                {
                    // configure the graphics for drawing
                    ImageManager.SetGraphicsOptions(g);

                    // Only the min and max labels are measured, on the assumption that the widest
                    // label is at one end of the range. A middle value with more digits, such as a
                    // fractional step, can be wider than either end.
                    SizeF minStrSize = g.MeasureString(minValue.ToString(), textSettings.Font);
                    SizeF maxStrSize = g.MeasureString(maxValue.ToString(), textSettings.Font);
                    maxStrLen = Math.Max(minStrSize.Width, maxStrSize.Width);
                }
            }

            // Dial width is the arc diameter plus both pen half-widths on each side, plus room for
            // labels that stick out past the arc. Labels sit at arcRadius - labelOffset, so only a
            // label half-width beyond labelOffset adds space. For example, radius 50, pen 1 and
            // label offset 15 with a 40-wide label gives 100 + 2 + max(0, (20 - 15) * 2) = 112.
            width = (arcRadius * 2) + (arcPenSettings.Width * 2) + Math.Max(0, (maxStrLen / 2 - labelOffset) * 2);
            // The face is always square because HasAFixedAspectRatio is true, so height simply
            // copies width.
            height = width;

            // setup the half width and height that will be used when drawing
            halfWidth = width / 2;
            halfHeight = height / 2;

            // The base runs after width and height are set, so any children configured there see
            // the final size.
            base.Configure(transparency, inputs, dataLogger);
        }

        /// <summary>Override of UltraGauge.Component method </summary>
        public override Component CreateInstance()
        {
            return new AnalogFace();
        }

        /// <summary>Override of UltraGauge.Component method </summary>
        /// 
        /// <param name="buffer">The buffer to draw to (<see cref="Graphics"/></param>
        /// <param name="parentX">This component's parent's x coordinate </param>
        /// <param name="parentY">This component's parent's y coordinate </param>
        /// <param name="dataLogger">The list of data profiles</param>
        /// <param name="useTestValues">True if test values should be used</param>
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            float newX = parentX + x;
            float newY = parentY+ y;

            try
            {
                // draw the arc
                buffer.DrawArc(arcPenSettings.Pen, new RectangleF(newX - arcRadius, newY - arcRadius, arcRadius * 2, arcRadius * 2), 
                    minAngle, maxAngle - minAngle);
            }
            catch (OutOfMemoryException)
            {
                // an OutOfMemoryException is thrown when this fails (usually a .NET problem?). We ignore it 
                // here because the problem is noticed elsewhere 
            }

            // draw the minor ticks
            DrawTicks(buffer, newX, newY, minorTickSettings, false);

            // draw the major ticks
            DrawTicks(buffer, newX, newY, majorTickSettings, true);

            // draw the child classes
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        /// <summary>Override of UltraGauge.Component method </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();

            minValue = 0;
            maxValue = 100;
            minAngle = -225;
            maxAngle = 45;
            arcRadius = 50;
            arcPenSettings = new PenSettings();
            arcPenSettings.SetToDefaults(1, Color.White);
            minorTickSettings = new AnalogTickSettings();
            minorTickSettings.SetToDefaults(5, 4, 1, Color.White);
            majorTickSettings = new AnalogTickSettings();
            majorTickSettings.SetToDefaults(10, 8, 1, Color.White);
            labelOffset = 15;
            textSettings = new GaugeTextSettings();
            textSettings.SetToDefaults(false, -1, -1, "Arial", 8, false, false, false, null, StringAlignment.Center, StringAlignment.Center, Color.White);

            // position our top left to match the parent's
            x = arcRadius + 1;
            y = arcRadius + 1;
        }

        /// <summary>Override of <see cref="Component.GetPropertyGroups"/></summary>
        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);
            PropertyGroup g = new PropertyGroup("Face Settings");
            propertyGroups.Add(g);
            g.Properties.Add(new DoubleProperty("MinValue", "The minimum value of the face", MinDoubleDataValue, MaxDoubleDataValue, 1));
            g.Properties.Add(new DoubleProperty("MaxValue", "The maximum value of the face", MinDoubleDataValue, MaxDoubleDataValue, 1));
            g.Properties.Add(new FloatProperty("MinAngle", "The angle (degrees) of the minimum value", MinAngleValue, MaxAngleValue, 1));
            g.Properties.Add(new FloatProperty("MaxAngle", "The angle (degrees) of the maximum value", MinAngleValue, MaxAngleValue, 1));

            g = new PropertyGroup("Arc Settings");
            propertyGroups.Add(g);
            g.Properties.Add(new FloatProperty("ArcRadius", "The radius of the arc", 0.000001f, 1000, 1));
            g.Properties.Add(new PenProperty("ArcPenSettings", "Arc pen settings"));

            g = new PropertyGroup("Tick Marks Settings");
            propertyGroups.Add(g);
            g.Properties.Add(new AnalogTickProperty("MinorTickSettings", "The pen settings used to draw the minor ticks"));
            g.Properties.Add(new AnalogTickProperty("MajorTickSettings", "The pen settings used to draw the major ticks"));

            g = new PropertyGroup("Text Settings");
            propertyGroups.Add(g);
            g.Properties.Add(new FloatProperty("LabelOffset", "The offset of the labels from the arc radius", -1000, 1000, 1));
            g.Properties.Add(new TextProperty("TextSettings", "Gauge text settings"));
        }

        /// <summary>Override of UltraGauge.Component method </summary>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // resize our parent
            base.ResizeToRect(rect, deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);

            // set our new left, top without using the parent's Left and Top property because
            // those might be different from x and y (e.g. when we are embedded in another Component)
            x = rect.Left + rect.Width / 2;
            y = rect.Top + rect.Height / 2;

            // set our width height
            arcRadius = (float)Math.Max(0.000001f, arcRadius * deltaCombinedRatio);
            labelOffset = (float)(labelOffset * deltaCombinedRatio);

            // resize our pen settings
            arcPenSettings.Resize(deltaCombinedRatio);

            // resize the minor ticks
            minorTickSettings.Resize(deltaCombinedRatio);

            // resize the major ticks
            majorTickSettings.Resize(deltaCombinedRatio);

            // resize the text settings
            textSettings.Resize(deltaRatioWidth, deltaRatioHeight, deltaCombinedRatio);
        }

        // Draws ticks for the gauge
        private void DrawTicks(Graphics buffer, float newX, float newY, AnalogTickSettings settings, bool drawLabels)
        {
            // if there is no unit, exit now. This indicates that there are to be no ticks, but instead
            // of checking for this every step interval, we do it here
            if (settings.Unit == 0)
            {
                return;
            }


            // The loop adds Unit to minValue repeatedly, so floating point error can build up over
            // many steps. If maxValue is below minValue nothing is drawn. A negative Unit with
            // minValue <= maxValue never ends, because value never passes maxValue.
            for (double value = minValue; value <= maxValue; value += settings.Unit)
            {
                // scale the ratio to the angles
                double ratio = SafeComputeRatio(minValue, maxValue, ref value);
                // The value maps linearly onto the angle range. With the defaults 0..100 over
                // -225..45 degrees, the value 50 lands at -225 + 270 * 0.5 = -90, which points
                // straight up because GDI+ y grows downward.
                double angle = minAngle + (maxAngle - minAngle) * ratio;

                // convert the angle to radians and then find the intersection to the
                // ellipse at that angle
                double radianAngle = angle * Math.PI / 180;
                // Ticks run inward from the inner edge of the arc stroke, which is the radius less
                // half the pen width, for settings.Length pixels. Outer ends therefore never
                // overlap the arc line.
                float innerx = (float)((arcRadius - arcPenSettings.Width / 2 - settings.Length) * Math.Cos(radianAngle));
                float innery = (float)((arcRadius - arcPenSettings.Width / 2 - settings.Length) * Math.Sin(radianAngle));
                float outerx = (float)((arcRadius - arcPenSettings.Width / 2) * Math.Cos(radianAngle));
                float outery = (float)((arcRadius - arcPenSettings.Width / 2) * Math.Sin(radianAngle));

                // draw the line
                buffer.DrawLine(settings.Pen, newX + innerx, newY + innery, newX + outerx, newY + outery);

                // should we draw labels?
                if (drawLabels)
                {
                    // draw the labels (just a little ways further out from the inner radius of the ticks)
                    float labelX = (float)((arcRadius - labelOffset) * Math.Cos(radianAngle));
                    float labelY = (float)((arcRadius - labelOffset) * Math.Sin(radianAngle));
                    buffer.DrawString(value.ToString(), textSettings.Font, textSettings.Brush, newX + labelX, newY + labelY, textSettings.StringFormat);

                }
            }
        }
    }
}
