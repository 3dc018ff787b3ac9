using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.XPath;

using UltraGauge.Property;

namespace UltraGauge
{
    /// <summary>
    /// A image needle component of an AnalogFace. 
    /// </summary>
    public class ImageNeedle : ComponentWithInputs, IDisposable
    {
        #region private constant strings

        private const string syncWithParentAttr = "syncWithParent";

        private const string transparencyAttr = "transparency";
        private const string widthAttr = "width";
        private const string heightAttr = "height";
        private const string srcAttr = "src";
        private const string axisXAttr = "axisX";
        private const string axisYAttr = "axisY";

        private const string syncValueRangeWithParentAttr = "syncValueRangeWithParent";
        private const string syncAngleRangeWithParentAttr = "syncAngleRangeWithParent";
        private const string minValueAttr = "minValue";
        private const string maxValueAttr = "maxValue";
        private const string minAngleAttr = "minAngle";
        private const string maxAngleAttr = "maxAngle";

        #endregion

        #region static initializer

        /// <summary>
        /// Initializes the <see cref="ImageNeedle"/> class.
        /// </summary>
        static ImageNeedle()
        {
            #region static initializer

            // There is one input, the value that drives the angle. It is shared by all instances.
            sInputNames = new string[] { NSLocalizer.Localized.Value };

            #endregion
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageNeedle"/> class.
        /// </summary>
        public ImageNeedle()
            : base()
        {
            // -1 for width and height means "use the image's own size once it is loaded". Both
            // values are replaced in DeSerialize or in the ImageFile setter.
            alpha = -1f;
            imageWidth = imageHeight = -1;  // Default to image size
        }
        ~ImageNeedle()
        {
            Dispose(false);
        }
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        ///  <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources
        ///  </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The base class is released first, and the flag guards against a second Dispose. The
            // bitmap and attributes are managed objects, so they are freed only on an explicit
            // Dispose and never from the finalizer.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (image != null)
                        image.Dispose();
                    if (imageAttributes != null)
                        imageAttributes.Dispose();
                }
                m_disposed = true;
            }
        }
        /// <summary>
        /// Releases all resources used by this <see cref="ImageNeedle"/> instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Help topic for the properties of this component.
        /// </summary>
        public override string PropertiesHelpTopic
        {
            get { return Properties.Resources.ImageNeedle_PropertiesHelpTopic; }
        }
        /// <summary>
        /// Friendly Name (no spaces) of this component.
        /// </summary>
        public override string FriendlyName
        {
            get { return Properties.Resources.ImageNeedle_FriendlyName; }
        }

        #region Define InputNames

        public override IList<string> InputNames
        {
            get { return sInputNames; }
        }

        #endregion


        /// <summary>
        /// Configures this object based on the XML node.
        /// </summary>
        /// <param name="componentNode">The component node.</param>
        public override void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            base.DeSerialize(gaugeDir, componentNode);

            if (image != null)
            {
                image.Dispose();
                image = null;
            }

            // Transparency is required. It is multiplied by the transparency passed to Configure,
            // so 0.5 here with 0.8 there draws at 0.4.
            alpha = XMLTools.GetRequiredFloatAttribute(componentNode, transparencyAttr);
            // Width and height are optional and default to -1, which stands for "take it from the
            // image" once the bitmap is loaded below.
            imageWidth = XMLTools.GetFloatAttribute(componentNode, widthAttr, -1f).Value;
            imageHeight = XMLTools.GetFloatAttribute(componentNode, heightAttr, -1f).Value;
            string imageFile = XMLTools.GetRequiredStringAttribute(componentNode, srcAttr);
            axisX = XMLTools.GetRequiredFloatAttribute(componentNode, axisXAttr);
            axisY = XMLTools.GetRequiredFloatAttribute(componentNode, axisYAttr);
            minValue = XMLTools.GetRequiredDoubleAttribute(componentNode, minValueAttr);
            maxValue = XMLTools.GetRequiredDoubleAttribute(componentNode, maxValueAttr);
            minAngle = XMLTools.GetRequiredFloatAttribute(componentNode, minAngleAttr);
            maxAngle = XMLTools.GetRequiredFloatAttribute(componentNode, maxAngleAttr);

            // Put this after the attribute loads for backward compatability.
            XPathNavigator valueNode = XMLTools.GetSingleNode(componentNode, syncWithParentAttr);
            // Older files carry a single syncWithParent attribute. When it is present, it sets
            // both range flags to the same value, and the newer pair of attributes is not read at
            // all.
            if (valueNode != null)  // Backward Compatibility
            {
                bool syncWith = XMLTools.GetRequiredBoolAttribute(componentNode, syncWithParentAttr);
                syncValueRangeWithParent = syncWith;
                syncAngleRangeWithParent = syncWith;
            }
            else
            {
                // Newer files must carry both attributes, because GetRequiredBoolAttribute is used
                // here. A file that has neither the old nor the new form is rejected.
                syncValueRangeWithParent = XMLTools.GetRequiredBoolAttribute(componentNode, syncValueRangeWithParentAttr);
                syncAngleRangeWithParent = XMLTools.GetRequiredBoolAttribute(componentNode, syncAngleRangeWithParentAttr);
            }

            try
            {
                // An empty src attribute is written by Serialize when there is no image. It is
                // mapped back to null so that a load with no file round-trips to "no image".
                if (imageFile.Length == 0)
                    imageFile = null;
                Bitmap bitmapImageTmp = null;
                // OpenGaugeImageFile fills the temporary first, so a load that throws leaves
                // imageFile and image unchanged and reaches the catch below. The old image was
                // already disposed and cleared above, so in that case the field is null.
                OpenGaugeImageFile(ref bitmapImageTmp, gaugeDir, imageFile); 
                this.imageFile = imageFile;
                this.image = bitmapImageTmp;
                if (this.image != null)
                {
                    // A negative width or height means "use the image size". With a 40x200 image
                    // and no width attribute, imageWidth becomes 40. When no image loads, the -1
                    // values stay and are saved back out as -1.
                    if (imageWidth < 0f) imageWidth = (float)image.Width;
                    if (imageHeight < 0f) imageHeight = (float)image.Height;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Serializes the object to XML.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="componentNode">The component node.</param>
        public override void Serialize(string gaugeDir, XmlDocument xmlDoc, XmlNode componentNode)
        {
            base.Serialize(gaugeDir, xmlDoc, componentNode);

            XMLTools.AddAttribute(xmlDoc, componentNode, transparencyAttr, alpha);
            XMLTools.AddAttribute(xmlDoc, componentNode, widthAttr, imageWidth);
            XMLTools.AddAttribute(xmlDoc, componentNode, heightAttr, imageHeight);
            XMLTools.AddAttribute(xmlDoc, componentNode, srcAttr, imageFile == null ? "" : imageFile);
            XMLTools.AddAttribute(xmlDoc, componentNode, axisXAttr, axisX);
            XMLTools.AddAttribute(xmlDoc, componentNode, axisYAttr, axisY);
            XMLTools.AddAttribute(xmlDoc, componentNode, syncValueRangeWithParentAttr, syncValueRangeWithParent);
            XMLTools.AddAttribute(xmlDoc, componentNode, syncAngleRangeWithParentAttr, syncAngleRangeWithParent);
            XMLTools.AddAttribute(xmlDoc, componentNode, minValueAttr, minValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, maxValueAttr, maxValue);
            XMLTools.AddAttribute(xmlDoc, componentNode, minAngleAttr, minAngle);
            XMLTools.AddAttribute(xmlDoc, componentNode, maxAngleAttr, maxAngle);
        }

        #region ICloneable
        /// <summary>
        /// Copies the settings of the specified component into this instance.
        /// </summary>
        /// <param name="orig">The component to copy from.</param>
        public override void CloneFrom(Component orig)
        {
            ImageNeedle needle = (ImageNeedle)orig;

            alpha = needle.alpha;
            imageWidth = needle.imageWidth;
            imageHeight = needle.imageHeight;
            imageFile = needle.imageFile;
            // The bitmap is cloned so that the two needles never share one Bitmap. Otherwise
            // disposing either needle would break the other. If the source has no image, this
            // instance keeps whatever image it already had.
            if (needle.image != null)
                image = (Bitmap)needle.image.Clone();
            axisX = needle.axisX;
            axisY = needle.axisY;
            syncValueRangeWithParent = needle.syncValueRangeWithParent;
            syncAngleRangeWithParent = needle.syncAngleRangeWithParent;
            minValue = needle.minValue;
            maxValue = needle.maxValue;
            minAngle = needle.minAngle;
            maxAngle = needle.maxAngle;
            testValue = needle.testValue;

            // The base copy runs last, after every field of this class has been set.
            base.CloneFrom(orig);
        }
        #endregion ICloneable

        /// <summary>
        /// Configures this component for drawing in the control.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="dataLogger">The data logger.</param>
        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // ImageAttributes are rebuilt on every Configure so that a changed alpha or
            // transparency takes effect. The old ones are disposed first so they do not leak.
            if (imageAttributes != null)
            {
                imageAttributes.Dispose();
                imageAttributes = null;
            }

            // Set these for proper computation in the draw method.

            AnalogFace Af = parent as AnalogFace;
            if (Af != null)
            {
                // Ranges are pulled from the parent here, not at load time, so a needle with sync
                // on always follows the dial's current range. The local values are overwritten and
                // then saved in that form.
                if (syncValueRangeWithParent)
                {
                    MinValue = Af.MinValue;
                    MaxValue = Af.MaxValue;
                }
                if (syncAngleRangeWithParent)
                {
                    MinAngle = Af.MinAngle;
                    MaxAngle = Af.MaxAngle;
                }
            }
            else
            {
                // With no AnalogFace parent there is nothing to sync to. The flags are cleared so
                // the own min and max ranges become editable and are used.
                syncValueRangeWithParent = syncAngleRangeWithParent = false;
            }
 
            if (image == null)
            {
                // Set bounding box to dimensions of a 50x50 square in center with margins
                float widthMax = Math.Max(axisX, 50f - axisX);
                float heightMax = Math.Max(axisY, 50f - axisY);
                this.width = height = Math.Max(widthMax, heightMax) * 2f;
            }
            else
            {
                // Set the itmage attributes to handle transparency
                imageAttributes = MakeImageAttributes(alpha * transparency);
 
                // Set bounding box to dimensions of image with rotation points in the middle
                float ImageWidthMax = Math.Max(axisX, imageWidth - axisX);
                float ImageHeightMax = Math.Max(axisY, imageHeight - axisY);
                this.width = height = Math.Max(ImageWidthMax, ImageHeightMax) * 2f;
            }
            base.Configure(transparency, inputs, dataLogger);
        }

        public override Component CreateInstance()
        {
            return new ImageNeedle();
        }

        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The preview starts at the first logged value of input 0.
            this.testValue = GetLoggerValue(0, dataLogger);  // set to first input value.
            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// Draw on the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        public override void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            if (image != null)
            {
                double input = 0;
                // With no logger, or in preview mode, the needle shows testValue instead of logged
                // data.
                if (dataLogger == null || useTestValues)
                {
                    input = testValue;
                }
                else
                {
                    input = GetLoggerValue(0, dataLogger);
                }

                // Compute ratio of input between min and max value.
                double ratio = SafeComputeRatio(minValue, maxValue, ref input);

                // Compute Angle.  Position 0 is when the needle is pointing straight up.
                float angle = (float)(minAngle + (maxAngle - minAngle) * ratio);

                #region Draw Code

                // The pivot is x and y, which are the center of the square bounding box. The image
                // is rotated about (axisX, axisY) within its own pixels.
                DrawRotatedImage(buffer, image, imageAttributes, parentX + x, parentY + y,
                    imageWidth, imageHeight, false, axisX, axisY, 1d, 1d, angle);

                #endregion
            }
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();

            alpha = 1.0f;
            axisX = 5f;
            axisY = 5f;
            syncValueRangeWithParent = true;
            syncAngleRangeWithParent = true;
            minValue = 0.0;
            maxValue = 100.0;
            // The default sweep runs from -225 to 45, which is 270 degrees.
            minAngle = -225f;
            maxAngle = 45f;
        }

        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            #region Configuration Properties

            PropertyGroup propGrp = new PropertyGroup(NSLocalizer.Localized.GroupName_Configuration);
            propertyGroups.Add(propGrp); // Configuration Group

            AnalogFace af = parent as AnalogFace;
            if (af != null) // Not in all cases...
            {
                // The sync options are offered only under an AnalogFace, since Configure clears
                // them otherwise.
                propGrp.Properties.Add(new BoolProperty(Property.XmlAttributeNamesAndDesc.syncValueRangeWithParent, "Synchronize Value Range with Parent " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + ". "));
            }

            // The range fields are tied to DoNotSyncValueRangeWithParent, which makes them
            // editable only while sync is off.
            propGrp.Properties.Add(new DoubleProperty(Property.XmlAttributeNamesAndDesc.minValue,
                "Minimum input value. "
                , Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0, this, "DoNotSyncValueRangeWithParent"));

            propGrp.Properties.Add(new DoubleProperty(Property.XmlAttributeNamesAndDesc.maxValue,
                "Maximum input value. "
                , Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0, this, "DoNotSyncValueRangeWithParent"));

            if (af != null) // Not in all cases...
            {
                propGrp.Properties.Add(new BoolProperty(Property.XmlAttributeNamesAndDesc.syncAngleRangeWithParent, "Synchronize Angle Range with Parent " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + ". "));
            }

            propGrp.Properties.Add(new FloatProperty(Property.XmlAttributeNamesAndDesc.minAngle,
                "The minimum angle of the needle when input is at the minimum value. "
                , Component.MinAngleValue, Component.MaxAngleValue, 1f, this, "DoNotSyncAngleRangeWithParent"));

            propGrp.Properties.Add(new FloatProperty(Property.XmlAttributeNamesAndDesc.maxAngle,
                "The maximum angle the needle will traverce when input reaches the maximum value. Clockwise is negative, Counter-Clockwise is positive. "
                , Component.MinAngleValue, Component.MaxAngleValue, 1f, this, "DoNotSyncAngleRangeWithParent"));

            #endregion Configuration Properties

            #region Appearance Properties

            propGrp = new PropertyGroup(NSLocalizer.Localized.GroupName_Appearance);
            propertyGroups.Add(propGrp); // Appearance Group

            propGrp.Properties.Add(new FileEditors.FilePathProperty(Property.XmlAttributeNamesAndDesc.src,
                NSLocalizer.Localized.ImageNeedle_src, GetGaugeDir(), this, null, "Needle", NSLocalizer.Localized.String_SelectAFile, NSLocalizer.Localized.String_Error, NSLocalizer.Localized.String_LoadingImage, NSLocalizer.Localized.String_NoImage, NSLocalizer.Localized.String_Clear));

            #endregion Appearance Properties

            #region Data Properties

            propGrp = new PropertyGroup(NSLocalizer.Localized.GroupName_Data);
            propertyGroups.Add(propGrp);

            //Testing Value
            propGrp.Properties.Add(new DoubleProperty(Property.XmlAttributeNamesAndDesc.testValue, NSLocalizer.Localized.TestValue_Desc, 
                Component.MinDoubleDataValue, Component.MaxDoubleDataValue, 1.0));

            #endregion Data Properties

        }


        /// <summary>
        /// Resizes the component to fit within the specified rectangle.
        /// Take action to maintain aspect ratio if needed.
        /// </summary>
        /// <param name="rect">The rect.</param>
        public override void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            float widthMax = Math.Max(axisX, imageWidth - axisX);
            float heightMax = Math.Max(axisY, imageHeight - axisY);
            // A single ratio scales all four values, which keeps the image's aspect ratio and the
            // position of the pivot within it. The ratio is taken from whichever dimension
            // dominates the bounding box. Every value is clamped to at least 1e-6 so that it never
            // reaches zero or goes negative.
            if (widthMax >= heightMax)
            {
                // Weight this calc towards achording to width
                imageWidth = (float)Math.Max(1e-6f, imageWidth * deltaRatioWidth);
                imageHeight = (float)Math.Max(1e-6f, imageHeight * deltaRatioWidth);
                axisX = (float)Math.Max(1e-6f, axisX * deltaRatioWidth);
                axisY = (float)Math.Max(1e-6f, axisY * deltaRatioWidth);
            }
            else
            {
                imageWidth = (float)Math.Max(1e-6f, imageWidth * deltaRatioHeight);
                imageHeight = (float)Math.Max(1e-6f, imageHeight * deltaRatioHeight);
                axisX = (float)Math.Max(1e-6f, axisX * deltaRatioHeight);
                axisY = (float)Math.Max(1e-6f, axisY * deltaRatioHeight);
            }

            #region Set Bounding Box

            widthMax = Math.Max(axisX, imageWidth - axisX);
            heightMax = Math.Max(axisY, imageHeight - axisY);
            this.width = height = Math.Max(widthMax, heightMax)*2f;

            #endregion Set Bounding Box

            // The needle is centered in the given rectangle because x and y are its pivot, not its
            // corner.
            x = rect.Left + rect.Width / 2f;
            y = rect.Top + rect.Height / 2f;
        }

        public override string XmlNodeName
        {
            get { return Properties.Resources.ImageNeedle_XmlNodeName; }
        }

        #region Properties

        public override string Description
        {
            get { return Properties.Resources.ImageNeedle_Description; }
        }
        /// <summary>
        /// Gets the X.
        /// </summary>
        /// <value>The X.</value>
        public override float Left
        {
            get { return x - width / 2f; }
        }
        /// <summary>
        /// Gets the Y.
        /// </summary>
        /// <value>The Y.</value>
        public override float Top
        {
            // The box is square (height equals width), so width is used here for the vertical
            // offset as well.
            get { return y - width / 2f; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance has valid settings.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has valid settings; otherwise, <c>false</c>.
        /// </value>
        public override bool HasValidSettings
        {
            get
            {
                // A needle counts as valid only if it has an image loaded. With no file, it is
                // never valid, even though Configure still sizes a box for it.
                return HasValidInputs && this.HasImage;
            }
        }

        public bool SyncValueRangeWithParent
        {
            get { return syncValueRangeWithParent; }
            set { syncValueRangeWithParent = value; OnPropertyChanged(); }
        }
        public bool DoNotSyncValueRangeWithParent { get { return !syncValueRangeWithParent; } }

        public bool SyncAngleRangeWithParent
        {
            get { return syncAngleRangeWithParent; }
            set { syncAngleRangeWithParent = value; OnPropertyChanged(); }
        }
        public bool DoNotSyncAngleRangeWithParent { get { return !syncAngleRangeWithParent; } }

        public double MinValue
        {
            get { return minValue; }
            set { minValue = value;  }
        }
        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; }
        }

        public float MinAngle
        {
            get { return minAngle; }
            set { minAngle = value; }
        }
        public float MaxAngle
        {
            get { return maxAngle; }
            set { maxAngle = value; }
        }

        /// <summary>
        /// Transparency of the needle image.
        /// </summary>
        public float Transparency
        {
            get { return alpha; }
            set { alpha = value; }
        }
        /// <summary>
        /// Name of the image file defining this component's appearance.
        /// Read-Write
        /// </summary>
        public string ImageFile
        {
            get { return imageFile; }
            set
            {
                // Setting the same name again does nothing and does not reload the image.
                if (imageFile == value) return;  // No change
                try // to load the file
                {
                    Bitmap bitmapImageTmp = null;
                    // A null or empty name skips the load, which clears the image. In that case
                    // the file name is reset to null and the size to -1 below.
                    if (value != null && value.Length != 0) // Neither null nor empty string
                        OpenGaugeImageFile(ref bitmapImageTmp, null, value); 
                    // These assignments run only after the load has succeeded. If it throws, the
                    // old file and image are kept and the message is shown instead.
                    imageFile = value;
                    // Release the old image if loaded succesfully.
                    if (image != null)
                        image.Dispose();
                    image = bitmapImageTmp;
                    if (image != null)
                    {
                        // Picking a new file always resets the size to the image's own pixels,
                        // which discards any earlier resize.
                        imageWidth = image.Width;
                        imageHeight = image.Height;
                    }
                    else
                    {
                        imageFile = null;
                        imageWidth = imageHeight = -1f;
                    }
                    // The size and NeedleImage notifications are raised too, because a file change
                    // alters them as well.
                    OnPropertyChanged();
                    OnPropertyChanged("ImageWidth");
                    OnPropertyChanged("ImageHeight");
                    OnPropertyChanged("NeedleImage"); // Read-Only Helper
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// The needle image of this component or null if none.
        /// Read-Only
        /// </summary>
        public System.Drawing.Image NeedleImage
        {
            get
            {
                return image;
            }
        }
        /// <summary>
        /// The horizontal axis of the image around which this component will rotate.
        /// </summary>
        public float AxisX { get { return axisX; } set { axisX = value; } }
        /// <summary>
        /// The vertical axis of the image around which this component will rotate.
        /// </summary>
        public float AxisY { get { return axisY; } set { axisY = value; } }

        public double TestValue { get { return testValue; } set { testValue = value; } }

        /// <summary>
        /// Is there an image loaded for this needle?
        /// </summary>
        public bool HasImage
        {
            get { return image != null; }
        }
        /// <summary>
        /// The width of the image. 
        /// </summary>
        public float ImageWidth
        {
            get { return imageWidth; }
            set { imageWidth = value; }
        }
        /// <summary>
        /// The height of the image. 
        /// </summary>
        public float ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; }
        }

        #endregion


        #region private variables

        /// <summary>
        /// Expected name(s) of input(s)
        /// </summary>
        static string[] sInputNames;


        private bool m_disposed = false;

        private float alpha;

        /// <summary>
        /// The name of the file for the image.
        /// </summary>
        private string imageFile;

        /// <summary>
        /// Actual width of the image.  This value is required for the rotation computation
        /// </summary>
        private float imageWidth;
        /// <summary>
        /// Actual height of the image. This value is required for the rotation computation
        /// </summary>
        private float imageHeight;

        /// <summary>
        /// The image as stored in the file.
        /// </summary>
        private Bitmap image;

        /// <summary>
        /// The axis-axisX of rotation from the base of the needle
        /// </summary>
        private float axisX; // Center x

        /// <summary>
        /// The axis-axisY of rotation from the base of the needle
        /// </summary>
        private float axisY; // Center y


        private ImageAttributes imageAttributes;

        #region Value and angle ranges

        /// <summary>
        /// Whether to synch input value ranges with the AnalogFace.
        /// </summary>
        private bool syncValueRangeWithParent;

        /// <summary>
        /// Whether to synch input angle ranges with the AnalogFace.
        /// </summary>
        private bool syncAngleRangeWithParent;

        /// <summary>
        /// The minimum Expected Input value.  This determines the ratio to use to compute the starting point, along with the associated angle
        /// </summary>
        private double minValue;

        /// <summary>
        /// The maximum Expected Input value.  This determines the ratio to use to compute the starting point, along with the associated angle
        /// </summary>
        private double maxValue;

        /// <summary>
        /// The angle of the needle when the input is equal to the Min Input Value
        /// </summary>
        private float minAngle;

        /// <summary>
        /// The angle of the needle when the input is equal to the max Input Value
        /// </summary>
        private float maxAngle;

        #endregion

        /// <summary>
        /// Controls the position of the needle on the screen between minAngle and maxAngle.
        /// </summary>
        private double testValue;

        #endregion private variables



    }
}
