using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using UltraGauge;
using UltraGauge.Property;
using FileEditors;

namespace Gauges.Needles
{
    /// <summary>
    /// The NonLinearImageNeedle component is used to show a non-linear animation, based on an image file.
    /// </summary>
    internal class NonLinearImageNeedle : ComponentWithInputs, IDisposable
    {
        // XML Attribute Names
        private const string SyncOnAttribute = "syncWithParent";
        private const string TransparencyAttribute = "transparency";
        private const string WidthAttribute = "width";
        private const string HeightAttribute = "height";
        private const string ImageAttribute = "src";
        private const string AxisXAttribute = "axisX";
        private const string AxisYAttribute = "axisY";
        private const string SyncValueRangeWithParentAttribute = "syncValueRangeWithParent";
        private const string SyncAngleRangeWithParentAttribute = "syncAngleRangeWithParent";
        private const string MinValueAttribute = "minValue";
        private const string MaxValueAttribute = "maxValue";
        private const string MinAngleAttribute = "minAngle";
        private const string MaxAngleAttribute = "maxAngle";

        // The list of input names
        private static string[] inputNames = new string[] { "Value" };
        
        /// <summary>
        /// Sets an empty image.
        /// </summary>
        public NonLinearImageNeedle()
            : base()
        {
            // A value of -1 marks these as unset until DeSerialize or SetDefaults assigns them.
            transparency = -1;
            imageWidth = -1;
            imageHeight = -1;
        }

        /// <summary>
        /// Finalizes the object.
        /// </summary>
        ~NonLinearImageNeedle()
        {
            // The finalizer passes false, so managed bitmaps are not touched during finalization.
            Dispose(false);
        }        

        /// <summary>
        /// Releases the resources used by the needle.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by the needle.
        /// </summary>
        /// <param name="disposing">Indicates whether or not the method was explicitly called. If false, some operations prohibited</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The disposed flag makes repeated Dispose calls harmless. The base class is still
            // called every time.
            if (!disposed)
            {
                if (disposing)
                {
                    if (needleImage != null)
                        needleImage.Dispose();
                    if (imageAttributes != null)
                        imageAttributes.Dispose();
                }

                disposed = true;
            }
        }

        #region Base Class Overrides

        /// <summary>
        /// Returns the HelpTopic used in the Properties Dialog
        /// </summary>
        public override string PropertiesHelpTopic
        {
            get
            {
                return UltraGauge.Properties.Resources.NonLinearImageNeedle_PropertiesHelpTopic;
            }
        }

        /// <summary>
        /// Returns the friendly name of the component.
        /// </summary>
        public override string FriendlyName
        {
            get
            {
                return UltraGauge.Properties.Resources.NonLinearImageNeedle_FriendlyName;
            }
        }

        /// <summary>
        /// Returns an array with the names of the inputs.
        /// </summary>
        public override System.Collections.Generic.IList<string> InputNames
        {
            get
            {
                return inputNames;
            }
        }

        /// <summary>
        /// Initializes this ImageNeedle instance with the specifing Xml element node.
        /// </summary>
        /// <param name="gaugeDir">The file location from where the resources</param>
        /// <param name="node">Xml element node containing the information</param>
        public override void DeSerialize(string gaugeDir, XPathNavigator node)
        {
            // by calling our parent class, we are going to get the name, id, etc of this object
            base.DeSerialize(gaugeDir, node);

            // Any image already held is released before it is replaced by the one loaded from the
            // file.
            if (needleImage != null)
                needleImage.Dispose();
            needleImage = null;

            transparency = XMLTools.GetRequiredFloatAttribute(node, TransparencyAttribute);
            // A width or height of -1, or a missing attribute, means the value is taken from the
            // loaded bitmap below.
            imageWidth = XMLTools.GetFloatAttribute(node, WidthAttribute, -1).Value;
            imageHeight = XMLTools.GetFloatAttribute(node, HeightAttribute, -1).Value;
            string fileName = XMLTools.GetRequiredStringAttribute(node, ImageAttribute);
            axisX = XMLTools.GetRequiredFloatAttribute(node, AxisXAttribute);
            axisY = XMLTools.GetRequiredFloatAttribute(node, AxisYAttribute);

            minValue = XMLTools.GetRequiredDoubleAttribute(node, MinValueAttribute);
            maxValue = XMLTools.GetRequiredDoubleAttribute(node, MaxValueAttribute);
            minAngle = XMLTools.GetRequiredFloatAttribute(node, MinAngleAttribute);
            maxAngle = XMLTools.GetRequiredFloatAttribute(node, MaxAngleAttribute);
            analogStepSettings = new AnalogStepSettings(node);

            // The single syncWithParent attribute, when present, sets both sync flags and takes
            // precedence. Otherwise both separate attributes are required. Serialize only ever
            // writes the separate pair.
            if (XMLTools.GetSingleNode(node, "@" + SyncOnAttribute) != null)
            {
                bool flag = XMLTools.GetRequiredBoolAttribute(node, SyncOnAttribute);
                syncValueRangeWithParent = flag;
                syncAngleRangeWithParent = flag;
            }
            else
            {
                syncValueRangeWithParent = XMLTools.GetRequiredBoolAttribute(node, SyncValueRangeWithParentAttribute);
                syncAngleRangeWithParent = XMLTools.GetRequiredBoolAttribute(node, SyncAngleRangeWithParentAttribute);
            }

            try
            {
                // An empty src attribute is stored as a null file name. Serialize writes it back
                // as an empty string.
                if (fileName.Length == 0)
                    fileName = null;

                Bitmap image = null;
                OpenGaugeImageFile(ref image, gaugeDir, fileName);
                imageFile = fileName;
                needleImage = image;

                if (needleImage != null)
                {
                    if (imageWidth < 0)
                        imageWidth = needleImage.Width;

                    if (imageHeight < 0)
                        imageHeight = needleImage.Height;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Serializes this ImageNeedle instance to the specified XmlElement instance's parent object.
        /// </summary>
        /// <param name="gaugeDir">The file location from where the resources</param>
        /// <param name="document">Xml document used to create elements</param>
        /// <param name="node">Xml element node containing the information</param>
        public override void Serialize(String gaugeDir, XmlDocument document, XmlNode node)
        {
            // by calling our parent class, the name, id, etc. of the needle will get populated
            base.Serialize(gaugeDir, document, node);

            XMLTools.AddAttribute(document, node, TransparencyAttribute, transparency);
            XMLTools.AddAttribute(document, node, WidthAttribute, imageWidth);
            XMLTools.AddAttribute(document, node, HeightAttribute, imageHeight);
            XMLTools.AddAttribute(document, node, ImageAttribute, imageFile == null ? "" : imageFile);
            XMLTools.AddAttribute(document, node, AxisXAttribute, axisX);
            XMLTools.AddAttribute(document, node, AxisYAttribute, axisY);
            XMLTools.AddAttribute(document, node, SyncValueRangeWithParentAttribute, syncValueRangeWithParent);
            XMLTools.AddAttribute(document, node, SyncAngleRangeWithParentAttribute, syncAngleRangeWithParent);
            XMLTools.AddAttribute(document, node, MinValueAttribute, minValue);
            XMLTools.AddAttribute(document, node, MaxValueAttribute, maxValue);
            XMLTools.AddAttribute(document, node, MinAngleAttribute, minAngle);
            XMLTools.AddAttribute(document, node, MaxAngleAttribute, maxAngle);

            analogStepSettings.Serialize(document, node);
        }

        /// <summary>
        /// Clones properties of another NonLinearImageNeedle object
        /// </summary>
        /// <param name="original">Original NonLinearImageNeedle instance</param>
        public override void CloneFrom(Component original)
        {
            NonLinearImageNeedle source = (NonLinearImageNeedle)original;

            transparency = source.transparency;
            imageWidth = source.imageWidth;
            imageHeight = source.imageHeight;
            imageFile = source.imageFile;

            // The bitmap is cloned so that each needle owns and disposes its own copy.
            if (source.needleImage != null)
                needleImage = (Bitmap)source.needleImage.Clone();

            axisX = source.axisX;
            axisY = source.axisY;
            syncValueRangeWithParent = source.syncValueRangeWithParent;
            syncAngleRangeWithParent = source.syncAngleRangeWithParent;
            minValue = source.minValue;
            maxValue = source.maxValue;
            minAngle = source.minAngle;
            maxAngle = source.maxAngle;
            testValue = source.testValue;
            analogStepSettings = (AnalogStepSettings)source.analogStepSettings.Clone();

            // The base class is copied last, after this needle's fields.
            base.CloneFrom(original);
        }

        /// <summary>
        /// Configures the needle for rendering
        /// </summary>
        /// <param name="gaugeTransparency">Transparency of the parent gauge, applied on top of the needle's own</param>
        /// <param name="inputs">Collection of external inputs</param>
        /// <param name="dataLogger">Collection of data points for which the needle should be generated</param>
        public override void Configure(float gaugeTransparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The image attributes are rebuilt on every Configure, so the previous instance is
            // released first to avoid leaking GDI resources.
            if (imageAttributes != null)
            {
                imageAttributes.Dispose();
                imageAttributes = null;
            }

            // Syncing copies the parent face's value or angle range into this needle each time it
            // is configured. Any edited MinValue/MaxValue or MinAngle/MaxAngle is overwritten
            // while a sync flag is set.
            AnalogFace parentFace = parent as AnalogFace;
            if (parentFace != null)
            {
                if (syncValueRangeWithParent)
                {
                    MinValue = parentFace.MinValue;
                    MaxValue = parentFace.MaxValue;
                }

                if (syncAngleRangeWithParent)
                {
                    MinAngle = parentFace.MinAngle;
                    MaxAngle = parentFace.MaxAngle;
                }
            }
            else
            {
                // Without an AnalogFace parent there is nothing to sync with, so both flags are
                // cleared. Later serialization then stores false.
                syncValueRangeWithParent = false;
                syncAngleRangeWithParent = false;
            }

            if (needleImage != null)
            {
                // The needle's own transparency is multiplied by the gauge's before the attributes are built.
                imageAttributes = MakeImageAttributes(transparency * gaugeTransparency);

                // The bounding box is a square whose half side is the farthest distance from the
                // rotation axis to any image edge, so the image fits at every angle. For example,
                // a 100x20 image with its axis at (10, 10) gives radiusX 90 and radiusY 10, so
                // width and height are 180.
                float radiusX = Math.Max(axisX, imageWidth - axisX);
                float radiusY = Math.Max(axisY, imageHeight - axisY);
                width = Math.Max(radiusX, radiusY) * 2;
                height = width;
            }
            else
            {
                // With no image, a 50x50 area is assumed around the axis so the component still
                // has a size in the designer.
                float radiusX = Math.Max(axisX, 50 - axisX);
                float radiusY = Math.Max(axisY, 50 - axisY);
                width = Math.Max(radiusX, radiusY) * 2;
                height = width;
            }

            // The base Configure runs after width and height are set.
            base.Configure(gaugeTransparency, inputs, dataLogger);
        }

        /// <summary>
        /// Creates a new instance of the component.
        /// </summary>
        /// <returns>A new instance of the component.</returns>
        public override Component CreateInstance()
        {
            return new NonLinearImageNeedle();
        }

        /// <summary>
        /// Initializes the test values for this component
        /// </summary>
        /// <param name="inputs">Collection of external inputs</param>
        /// <param name="dataLogger">Collection of data points for which the needle should be generated</param>
        public override void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // The test value starts at the first logged value.
            testValue = GetLoggerValue(0, dataLogger);
            base.InitializeTestValues(inputs, dataLogger);
        }

        /// <summary>
        /// Renders the needle
        /// </summary>
        /// <param name="graphicsContext">Palette used for rendering</param>
        /// <param name="canvasLeft">Left Coordinate of the gauge</param>
        /// <param name="canvasTop">Top Coordinate of the gauge</param>
        /// <param name="dataLogger">Collection of data points for which the needle should be generated</param>
        /// <param name="fromDesigner">Indicates whether or not the call is being made from the designer</param>
        public override void Draw(Graphics graphicsContext, float canvasLeft, float canvasTop, IList<DataProfile> dataLogger, bool fromDesigner)
        {
            if (needleImage != null)
            {
                double value = 0.0;

                // In the designer, or when no logger is given, the needle shows TestValue so it
                // can be positioned without recorded data.
                if (fromDesigner || dataLogger == null)
                    value = testValue;
                else
                {
                    value = GetLoggerValue(0, dataLogger);
                }

                double safeMinValue = minValue;
                double safeMaxValue = maxValue;
                float safeMinAngle = minAngle;
                float safeMaxAngle = maxAngle;

                // The steps narrow the range used for interpolation. Each step at or below the
                // value becomes the new lower bound. The first step above the value becomes the
                // upper bound and ends the scan. This relies on the steps being listed in
                // ascending stepValue order. If the value is above every step, the upper bound
                // stays MaxValue/MaxAngle. If the value is below every step, the bounds stay
                // MinValue/MinAngle and the first step.
                foreach (var step in analogStepSettings.Steps)
                {
                    if (value >= step.stepValue)
                    {
                        safeMinValue = step.stepValue;
                        safeMinAngle = step.stepAngle;
                        continue;
                    }

                    safeMaxValue = step.stepValue;
                    safeMaxAngle = step.stepAngle;
                    break;
                }

                // SafeComputeRatio may adjust value, which is passed by reference. Only the
                // returned ratio is used for the angle.
                double ratio = SafeComputeRatio(safeMinValue, safeMaxValue, ref value);
                // The angle is linear in the ratio within the chosen segment. For example, with
                // bounds -90 and 0 degrees and a ratio of 0.5, the angle is -45.
                float angle = (float)(safeMinAngle + (safeMaxAngle - safeMinAngle) * ratio);
                // The needle is drawn about its axis point, placed at the component centre (x, y)
                // offset by the canvas origin.
                DrawRotatedImage(graphicsContext, needleImage, imageAttributes, canvasLeft + x, canvasTop + y, imageWidth, imageHeight, false, axisX, axisY, 1, 1, angle);
            }

            base.Draw(graphicsContext, canvasLeft, canvasTop, dataLogger, fromDesigner);
        }

        /// <summary>
        /// Sets the default values for the NonLinearImageNeedle properties.
        /// </summary>
        public override void SetDefaults()
        {
            base.SetDefaults();

            transparency = 1.0f;
            axisX = 5.0f;
            axisY = 5.0f;
            syncValueRangeWithParent = true;
            syncAngleRangeWithParent = true;

            minValue = 0.0;
            maxValue = 100;
            // The default range spans 270 degrees, from -225 to 45.
            minAngle = -225f;
            maxAngle = 45f;

            analogStepSettings = new AnalogStepSettings();
        }

        /// <summary>
        /// Gets the list of PropertyGroup objects that are typically used to populate PropertyGridEx.
        /// </summary>
        /// <param name="propertyGroups">List to which the groups should be added</param>
        protected override void GetPropertyGroups(System.Collections.Generic.List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            const string GROUP = "Non-Linear Image Needle";
            PropertyGroup group = new PropertyGroup(GROUP);
            propertyGroups.Add(group);

            AnalogFace face = parent as AnalogFace;       
            // The sync options are offered only when the parent is an AnalogFace, matching the
            // check in Configure.
            if (face != null)
                group.Properties.Add(new BoolProperty("SyncValueRangeWithParent", "Determines if the MinValue/MaxValue properties of the " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + " should be used to populate the MinValue/MaxValue properties of this object at time of configuration"));

            // The last argument names a property that enables editing. The range is editable only
            // while it is not synced with the parent.
            group.Properties.Add(new DoubleProperty("MinValue", "Minimum value shown on the " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName, MinDoubleDataValue, MaxDoubleDataValue, 1.0, this, "DoNotSyncValueRangeWithParent"));
            group.Properties.Add(new DoubleProperty("MaxValue", "Maximum value shown on the " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName, MinDoubleDataValue, MaxDoubleDataValue, 1.0, this, "DoNotSyncValueRangeWithParent"));

            if (face != null)
                group.Properties.Add(new BoolProperty("SyncAngleRangeWithParent", "Determines if the MinAngle/MaxAngle properties of the " + UltraGauge.Properties.Resources.AnalogFace_FriendlyName + " should be used to populate the MinAngle/MaxAngle properties of this object at time of configuration"));

            group.Properties.Add(new FloatProperty("MinAngle", "Angle in degrees where the needle should be positioned when the value equals the MinValue setting", MinAngleValue, MaxAngleValue, 1, this, "DoNotSyncAngleRangeWithParent"));
            group.Properties.Add(new FloatProperty("MaxAngle", "Angle in degrees where the needle should be positioned when the value equals the MaxValue setting", MinAngleValue, MaxAngleValue, 1, this, "DoNotSyncAngleRangeWithParent"));
            group.Properties.Add(new AnalogStepProperty("AnalogStepSettings", "Absolute angle calculation", this, "Determines how to absolutely determine the angle", "Defines Enable, Wrap, and list of steps"));


            group = new PropertyGroup("Image Configuration");
            propertyGroups.Add(group);
            group.Properties.Add(new FilePathProperty("ImageFile", "Directory of the image", GetGaugeDir(), this, null, "Image|*.png;*.gif;*.jpg;*.bmp;*.jpeg;*.tiff;*.wmf;*.emf|All files (*.*)|*.*", "", "", "", "Define the source image file. If the image file is outside the project directory, it will be copied over.", "Define source image, transparency, and the relative axis of rotation."));

            group = new PropertyGroup("Development Data");
            propertyGroups.Add(group);
            group.Properties.Add(new DoubleProperty("TestValue", "Value used in the designer (not used at runtime)", MinDoubleDataValue, MaxDoubleDataValue, 1));
        }

        /// <summary>
        /// Resizes the component to the specified rectangle.
        /// </summary>
        /// <param name="canvasDimensions">New dimensions</param>
        /// <param name="ratioWidth">New width ratio (should be used to resize the object)</param>
        /// <param name="ratioHeight">New height ratio (should be used to resize the object)</param>
        /// <param name="dpiScalingRatio">New DPI Scaling ratio (should be used to resize the font)</param>
        public override void ResizeToRect(System.Drawing.RectangleF canvasDimensions, double ratioWidth, double ratioHeight, double dpiScalingRatio)
        {
            const float minElementWidth = 0.000001f;

            // The larger of the two radii decides which ratio scales the image. The same ratio is
            // applied to width, height and axis, so the aspect ratio and axis position are
            // preserved.
            float radiusX = Math.Max(axisX, imageWidth - axisX);
            float radiusY = Math.Max(axisY, imageHeight - axisY);

            if (radiusX >= radiusY)
            {
                // Each value is clamped to at least 0.000001, so a zero or negative ratio never
                // produces a zero or negative size or axis.
                imageWidth = (float)Math.Max(minElementWidth, imageWidth * ratioWidth);
                imageHeight = (float)Math.Max(minElementWidth, imageHeight * ratioWidth);
                axisX = (float)Math.Max(minElementWidth, axisX * ratioWidth);
                axisY = (float)Math.Max(minElementWidth, axisY * ratioWidth);
            }
            else
            {
                imageWidth = (float)Math.Max(minElementWidth, imageWidth * ratioHeight);
                imageHeight = (float)Math.Max(minElementWidth, imageHeight * ratioHeight);
                axisX = (float)Math.Max(minElementWidth, axisX * ratioHeight);
                axisY = (float)Math.Max(minElementWidth, axisY * ratioHeight);
            }

            // The square bounds are recomputed from the scaled values, as in Configure.
            radiusX = Math.Max(axisX, imageWidth - axisX);
            radiusY = Math.Max(axisY, imageHeight - axisY);
            width = Math.Max(radiusX, radiusY) * 2;
            height = width;

            // The component is centred on the given rectangle.
            x = canvasDimensions.Left + canvasDimensions.Width / 2;
            y = canvasDimensions.Top + canvasDimensions.Height / 2;
        }

        /// <summary>
        /// Returns the Xml node name for the NonLinearImageNeedle object.
        /// </summary>
        public override string XmlNodeName
        {
            get
            {
                return UltraGauge.Properties.Resources.NonLinearImageNeedle_XmlNodeName;
            }
        }

        /// <summary>
        /// Description of the component.
        /// </summary>
        public override string Description
        {
            get
            {
                return UltraGauge.Properties.Resources.NonLinearImageNeedle_Description;
            }
        }

        /// <summary>
        /// Returns the left-most point of this component along the x-axis. 
        /// </summary>
        public override float Left
        {
            get
            {
                return x - width / 2;
            }
        }

        /// <summary>
        /// Returns the top-most point of this component along the y-axis.
        /// </summary>
        public override float Top
        {
            get
            {
                // Width is used here because the component is always square.
                return y - width / 2;
            }
        }

        /// <summary>
        /// Returns true if this component has all the settings required for it to render in the most basic way.
        /// </summary>
        public override bool HasValidSettings
        {
            get
            {
                return HasValidInputs && HasImage;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Determines if the ImageNeedle component is synched with it's parent.
        /// Property only accessible at runtime.
        /// </summary>
        public bool SyncValueRangeWithParent
        {
            get
            {
                return syncValueRangeWithParent;
            }
            set
            {
                syncValueRangeWithParent = value;
                OnPropertyChanged("SyncValueRangeWithParent");
            }
        }

        /// <summary>
        /// Inverts the SyncValueRangeWithParent value
        /// </summary>
        public bool DoNotSyncValueRangeWithParent
        {
            get
            {
                return !syncValueRangeWithParent;
            }
        }

        /// <summary>
        /// Determines if the ImageNeedle component is synched with it's parent.
        /// Property only accessible at runtime.
        /// </summary>
        public bool SyncAngleRangeWithParent
        {
            get
            {
                return syncAngleRangeWithParent;
            }
            set
            {
                syncAngleRangeWithParent = value;
                OnPropertyChanged("SyncAngleRangeWithParent");
            }
        }

        /// <summary>
        /// Inverts the SyncAngleRangeWithParent value
        /// </summary>
        public bool DoNotSyncAngleRangeWithParent
        {
            get
            {
                return !syncAngleRangeWithParent;
            }
        }

        /// <summary>
        /// Gets or sets the minimum value to be displayed.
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

        /// <summary>
        /// Gets or sets the maximum value to be displayed.
        /// </summary>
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
        /// Gets or sets the angle in degrees that corresponds to MinValue
        /// </summary>
        public float MinAngle
        {
            get { return minAngle; }
            set { minAngle = value; }
        }

        /// <summary>
        /// Gets or sets the angle in degrees that corresponds to MaxValue
        /// </summary>
        public float MaxAngle
        {
            get { return maxAngle; }
            set { maxAngle = value; }
        }

        /// <summary>
        /// Gets or sets the absolute angle value for the analog gauge steps.
        /// </summary>
        public AnalogStepSettings AnalogStepSettings
        {
            get
            {
                return analogStepSettings;
            }
            set
            {
                analogStepSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the transparency of the image needle
        /// </summary>
        public float Transparency
        {
            get
            {
                return transparency;
            }
            set
            {
                transparency = value;
            }
        }

        /// <summary>
        /// Gets or sets the filename from where the needle image is being obtained.
        /// </summary>
        public string ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                // Setting the same name again does nothing, so the image is not reloaded.
                if (imageFile == value)
                    return;

                try
                {
                    Bitmap newImage = null;
                    // The new file is opened before the old bitmap is released. If opening throws,
                    // the current image and name are kept.
                    if ((value != null) && (value.Length > 0))
                        OpenGaugeImageFile(ref newImage, null, value);

                    imageFile = value;

                    if (needleImage != null)
                        needleImage.Dispose();
                    needleImage = newImage;

                    if (needleImage != null)
                    {
                        imageWidth = needleImage.Width;
                        imageHeight = needleImage.Height;
                    }
                    else
                    {
                        // An empty or unloadable name clears the file and resets the size to -1,
                        // the unset marker.
                        imageFile = null;
                        imageWidth = -1;
                        imageHeight = -1;
                    }

                    // All dependent properties are announced so that the property grid refreshes
                    // them.
                    OnPropertyChanged("ImageFile");
                    OnPropertyChanged("NeedleImage");
                    OnPropertyChanged("ImageHeight");
                    OnPropertyChanged("ImageWidth");
                }
                catch (Exception exception)
                {
                    System.Windows.MessageBox.Show(exception.Message);
                }
            }
        }

        /// <summary>
        /// Gets the image that is used as the image for this object.
        /// </summary>
        public System.Drawing.Image NeedleImage
        {
            get
            {
                return needleImage;
            }
        }

        /// <summary>
        /// Gets or sets the center x-coordinate of the image
        /// </summary>
        public float AxisX
        {
            get
            {
                return axisX;
            }
            set
            {
                axisX = value;
            }
        }

        /// <summary>
        /// Gets or sets the center y-coordinate of the image
        /// </summary>
        public float AxisY
        {
            get
            {
                return axisY;
            }
            set
            {
                axisY = value;
            }
        }

        /// <summary>
        /// Gets or sets the value that should be used to base the position of the needle in the designer.
        /// </summary>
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

        /// <summary>
        /// Returns true if an image file has been assigned.
        /// </summary>
        public bool HasImage
        {
            get
            {
                return (needleImage != null);
            }
        }

        /// <summary>
        /// Gets or sets the width of the image. If the image file could not be opened, you can set the width property in order to draw the object.
        /// </summary>
        public float ImageWidth
        {
            get
            {
                return imageWidth;
            }
            set
            {
                imageWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of the image. If the image file could not be opened, you can set the height property in order to draw the object.
        /// </summary>
        public float ImageHeight
        {
            get
            {
                return imageHeight;
            }
            set
            {
                imageHeight = value;
            }
        }
        #endregion Properties

        #region Private Variables

        private bool disposed;
        private float transparency;
        private string imageFile;
        private Bitmap needleImage;
        private float imageWidth;
        private float imageHeight;
        private ImageAttributes imageAttributes;
        private float axisX;
        private float axisY;
        private bool syncValueRangeWithParent;
        private bool syncAngleRangeWithParent;
        private double minValue;
        private double maxValue;
        private float minAngle;
        private float maxAngle;
        private AnalogStepSettings analogStepSettings;
        private double testValue;
        #endregion
    }
}
