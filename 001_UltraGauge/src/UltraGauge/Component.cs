using System;

using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using UltraGauge.Property;

namespace UltraGauge
{
    /// <summary>
    /// The abstract base class of which all UltraGauge Component objects are derived
    /// </summary>
    public abstract class Component : IDisposable, ICloneable, IPropertyObject, INotifyPropertyChanged
    {
        #region Constants

        private const string xmlXAttributeName = "x";
        private const string xmlYAttributeName = "y";
        private const string xmlChildrenName = "Components";

        public const float NEAR_ZERO = 0.000001f;

        public const float MinPositionValue = -2000;
        public const float MaxPositionValue = 2000;
        public const float PositionSpinChange = 1;

        public const float MinDimensionValue = 0.000001f;
        public const float MaxDimensionValue = 2000;
        public const float DimensionSpinChange = 1;

        public const double MinDoubleDataValue = -3.4028234663852886e+38;
        public const double MaxDoubleDataValue = 3.4028234663852886e+38;
        public const double DoubleDataValueSpinChange = 1;

        public const float MinAngleValue = -360;
        public const float MaxAngleValue = 360;
        public const float AngleSpinChange = 1;

        public const float MinTransparencyValue = 0f;
        public const float MaxTransparencyValue = 1f;
        public const float TransparencySpinChange = 0.1f;

        public const float MinPenSize = 0;
        public const float MaxPenSize = 100;
        public const float PenSpinChange = 1;

        public const float MinFontSize = 1.0f;
        public const float MaxFontSize = 200.0f;
        public const float FontSpinChange = 1.0f;

        // Property names the editors bind to by reflection.
        public const string LINE_COLOR = "PenSettings";
        public const string TEST_VALUE = "TestValue";

        #endregion

        // DLL Wrappers
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        #region Static Fields

        private static ImageAttributes _defaultImageAttributes;

        private static Pen s_meterGuidesHighlightPen;
        private static Pen s_meterGuidesDarkPen;
        private static Pen s_warningPen;
        private static Brush s_warningBrush;

        protected static DataProfile sampleDataLogger = null;
        protected static int sampleDataXColumnIndex = -1;
        protected static int sampleDataYColumnIndex = -1;

        #endregion

        #region Fields

        private PropertyChangedEventHandler _propertyChangedEvent;
        private bool _disposed;

        protected float x, y;

        protected float width, height;

        protected Component parent;
        protected ObservableCollection<Component> children;

        bool selected;

        #endregion

        #region Constructors
        /// <summary>
        /// The shared pens and brush are clones or new objects, so changing their width or colour
        /// never alters the system Pens.
        /// </summary>
        static Component()
        {
            _defaultImageAttributes = new ImageAttributes();

            s_meterGuidesHighlightPen = (Pen)Pens.Yellow.Clone();

            s_meterGuidesDarkPen = (Pen)Pens.DarkBlue.Clone();
            // The dark pen is wider so it outlines the one-pixel yellow highlight.
            s_meterGuidesDarkPen.Width = 3;

            s_warningPen = (Pen)Pens.DarkRed.Clone();

            // Alpha 127 is about half opaque, so the component under the warning stays visible.
            s_warningBrush = new SolidBrush(Color.FromArgb(127, Color.Orange));
        }

        /// <summary>
        /// Base Component Constructor
        /// </summary>
        public Component()
        {
            // Start out with bad dimensions. They will be set from the 
            // Deserialize() function prior to anyone using them

            x = -1;
            y = -1;

            width = -1;
            height = -1;

            children = new ObservableCollection<Component>();
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Loads the default file used to generate the Default Gauge and Default Input / Default Preview.
        /// </summary>
        public static void LoadSampleData()
        {
            // Shared by every component for previewing. A failed open leaves the logger assigned
            // but without column indices.
            sampleDataLogger = DataProfileManager.Singleton.GetProfile(ProfileNameStrings.DefaultGaugePreviewProfileName);

            string openDataResult = sampleDataLogger.OpenDataFile(Path.Combine(Configuration.LayoutSettings.Instance().RootDirectory(), "0-50-0 Rev3.csv"));

            if (openDataResult != null)
            {
                Trace.WriteLine("Couldn't Open Default Gauge Previewing Profile: " + openDataResult);
            }
            else
            {
                sampleDataXColumnIndex = sampleDataLogger.GetMappedColumnIndex(DataProfileManager.Singleton.GpsXDataType);
                sampleDataYColumnIndex = sampleDataLogger.GetMappedColumnIndex(DataProfileManager.Singleton.GpsYDataType);

                // Missing GPS columns are only logged; loading carries on and the indices stay -1.
                if (sampleDataXColumnIndex == -1 || sampleDataYColumnIndex == -1)
                {
                    Trace.WriteLine("Problem with default profile to preview gauges");
                }

                sampleDataLogger.InitializeGPSExtent();
                sampleDataLogger.InitializeLapOffsets();
            }
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Destructor used to make sute we dispose if the Dispose() call doesn't happen for some reason
        /// </summary>
        ~Component()
        {
            Dispose(false);
        }
        #endregion

        #region Methods

        #region Dispose
        /// <summary>
        /// Implementation of the standard IDisposable pattern, with Dispose() calling Dispose(true)
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Everything has been released, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of the standard IDisposable pattern
        /// </summary>
        /// <param name="disposing">
        /// true if this was called from the user to dispose this object, false if it was called from
        /// the Garbage Collector.
        /// </param>
        /// <remarks>
        /// When called from the Garbage Collector, do not manipulate any member objects. They may have
        /// already been disposed. Only release what is in this object that needs it.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second dispose. Children are only touched when disposing is true,
            // because in a finalizer they may already be finalized.
            if (!_disposed)
            {
                if (disposing)
                {
                    // wohoo this is the first time we've been disposed. Free up all
                    // childrens now before moving on

                    foreach (Component c in children)
                    {
                        c.Dispose();
                    }

                    // The collection is cleared so that children already disposed cannot be
                    // reached through this tree again.
                    children.Clear();
                }

                _disposed = true;
            }
        }
        #endregion

        #region Property Changes

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChangedEvent += value; }
            remove { _propertyChangedEvent -= value; }
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            // The handler is copied to a local so an unsubscribe on another thread between the
            // null check and the call cannot cause a null call.
            PropertyChangedEventHandler handler = _propertyChangedEvent;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The Help Topic to use when the Settings grid for this component is active
        /// </summary>
        public virtual string PropertiesHelpTopic
        {
            get { return UltraGauge.Properties.Resources.Component_PropertiesHelpTopic; }
        }

        public virtual string FriendlyName
        {
            get { return UltraGauge.Properties.Resources.Component_FriendlyName; }
        }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Name of the XML node that this Component should be serialized to and deserialized from
        /// </summary>
        public abstract string XmlNodeName
        {
            get;
        }

        /// <summary>
        /// Description of this kind of component. Will be used in the drag and drop area of the toolbox
        /// </summary>
        public abstract string Description
        {
            get;
        }

        /// <summary>
        /// Creates and empty copy of this component.
        /// </summary>
        /// <returns>
        /// A copy of this component - but empty. Do not call on of the Deserialize, Clone, or CloneTo functions
        /// with it and expect it to do anything. Call the Deserialize(), CloneFrom(), or CloneTo() function
        /// from this result to fill in the object.
        /// </returns>
        public abstract Component CreateInstance();

        /// <summary>
        /// Gets all configured Property Groups for display in the Settings grid.
        /// The order of operations for this function is:
        ///     1) Call PropertyGroups.Add(properties) for each new group to add ... in the order you want it to appear in the grid.
        ///     2) Now call Base.GetPropertyGroups(propertyGroups) for the base class (only if you actually have a base class).
        /// Step (2) will cause Base Class Property Groups to be added ***after*** all the ones you've just added - so they
        /// appear at the end, which is what we want.
        /// </summary>
        /// <returns>
        /// An IList of PropertyGroup objects. 
        /// </returns>
        public virtual IList<PropertyGroup> GetPropertyGroups()
        {
            List<PropertyGroup> propertyGroups = new List<PropertyGroup>();
            // The protected overload appends groups; subclasses add theirs around the base call to
            // control grid order.
            GetPropertyGroups(propertyGroups);

            return propertyGroups;
        }

        /// <summary>
        /// Returns an ImageAttributes object that can be used on a CDrawImage call
        /// </summary>
        /// <param name="transparency">
        /// Transparency value to include in the ImageAttribute returned. Value between 0.0 and 1.0
        /// </param>
        /// <returns>
        /// The ImageAttributes desired - suitable for passing to any of the DrawImage* functions in Graphics
        /// </returns>
        protected ImageAttributes MakeImageAttributes(float transparency)
        {
            // An identity matrix except the alpha scale, so colours stay as they are and alpha is
            // multiplied by transparency. 0 draws nothing and 1 leaves the image unchanged.
            float[][] matrixItems =
            {
                new float[] {1, 0, 0, 0, 0},
                new float[] {0, 1, 0, 0, 0},
                new float[] {0, 0, 1, 0, 0},
                new float[] {0, 0, 0, transparency, 0},
                new float[] {0, 0, 0, 0, 1}
            };

            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);

            ImageAttributes imageAttributes = new ImageAttributes();
            // ColorAdjustType.Bitmap limits the matrix to bitmap drawing, so these attributes only
            // change DrawImage calls.
            imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            return imageAttributes;
        }

        /// <summary>
        /// Handles contructing the destination and source rects and performing the Y-Flipping which is required every time
        /// we call Graphics.DrawImage
        /// </summary>
        /// <param name="buffer">Buffer to draw on</param>
        /// <param name="bitmap">Bitmap to draw</param>
        /// <param name="imageAttributes">Attributes to use in drawing the image</param>
        /// <param name="x">Gauge Space X coordinate to draw image at</param>
        /// <param name="y">Gauge Space Y coordinate to draw image at</param>
        /// <param name="drawX">Source Bitmap X coordinate</param>
        /// <param name="drawY">Source Bitmap Y coordinate</param>
        /// <param name="drawWidth">Source Bitmap portion width</param>
        /// <param name="drawHeight">Source Bitmap portion width</param>
        /// <param name="xAspect">Gauge-To-Buffer X-Direction conversion ratio</param>
        /// <param name="yAspect">Gauge-To-Buffer Y-Direction conversion ratio</param>
        /// <param name="flipY">flip the y direction while drawing</param>
        protected void DrawImagePortion(Graphics buffer, Bitmap bitmap, ImageAttributes imageAttributes,
            float x, float y, float drawX, float drawY, float drawWidth, float drawHeight, double xAspect, double yAspect, bool flipY)
        {
            // Gauge-space values are scaled to buffer pixels separately per axis. Example: x=10
            // with xAspect=1.5 gives a left edge of 15.
            float actualLeft = (float)(x * xAspect);
            float actualWidth = (float)(drawWidth * xAspect);

            float actualTop = (float)(y * yAspect);
            float actualHeight = (float)(drawHeight * yAspect);

            if (flipY)
            {
                // In the flipped case the destination top is measured up from the bottom of the
                // visible clip. The source rectangle starts at drawHeight - drawY with a negative
                // height, so GDI+ reads the rows bottom-up. The destination top subtracts the
                // scaled height, so it lines up for any yAspect.
                buffer.DrawImage(bitmap,
                    new Rectangle((int)Math.Round(actualLeft), (int)Math.Round(buffer.VisibleClipBounds.Height - actualHeight - actualTop),
                        (int)Math.Round(actualWidth), (int)Math.Round(actualHeight)),
                    drawX, drawHeight - drawY, drawWidth, -drawHeight,
                    GraphicsUnit.Pixel, imageAttributes == null ? _defaultImageAttributes : imageAttributes);
            }
            else
            {
                buffer.DrawImage(bitmap,
                    new Rectangle((int)Math.Round(actualLeft), (int)Math.Round(actualTop), (int)Math.Round(actualWidth), (int)Math.Round(actualHeight)),
                    drawX, drawY, drawWidth, drawHeight,
                    GraphicsUnit.Pixel, imageAttributes == null ? _defaultImageAttributes : imageAttributes);
            }
        }

        /// <summary>
        /// Handles contructing the destination and source rects and performing the Y-Flipping which is required every time
        /// we call Graphics.DrawImage
        /// </summary>
        /// <param name="buffer">Buffer to draw on</param>
        /// <param name="bitmap">Bitmap to draw</param>
        /// <param name="imageAttributes">Attributes to use in drawing the image</param>
        /// <param name="x">Gauge Space X coordinate to draw image at</param>
        /// <param name="y">Gauge Space Y coordinate to draw image at</param>
        /// <param name="xAspect">Gauge-To-Buffer X-Direction conversion ratio</param>
        /// <param name="yAspect">Gauge-To-Buffer Y-Direction conversion ratio</param>
        /// <param name="flipY">flip the y direction while drawing</param>
        protected void DrawImage(Graphics buffer, Bitmap bitmap, ImageAttributes imageAttributes,
            float x, float y, double xAspect, double yAspect, bool flipY)
        {
            DrawImagePortion(buffer, bitmap, imageAttributes, x, y, 0.0f, 0.0f, bitmap.Width, bitmap.Height, xAspect, yAspect, flipY);
        }

        /// <summary>
        /// Draws the whole bitmap scaled into the given rectangle.
        /// </summary>
        /// <param name="buffer">Buffer to draw on</param>
        /// <param name="bitmap">Bitmap to draw</param>
        /// <param name="imageAttributes">Attributes to use in drawing the image</param>
        /// <param name="x">X coordinate to draw the bitmap at</param>
        /// <param name="y">Y coordinate to draw the bitmap at</param>
        /// <param name="width">Width to draw the bitmap with</param>
        /// <param name="height">Height to draw the bitmap with</param>
        protected void DrawImage(Graphics buffer, Bitmap bitmap, ImageAttributes imageAttributes,
            float x, float y, float width, float height)
        {
            buffer.DrawImage(bitmap,
                new Rectangle((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(width), (int)Math.Round(height)),
                    0, 0, bitmap.Width, bitmap.Height,
                        GraphicsUnit.Pixel, imageAttributes);
        }

        protected PointF RotatePoint(PointF point, double radians)
        {
            // Standard 2D rotation about the origin. A positive angle turns +X toward +Y, which on
            // a y-down surface looks clockwise. Example: (1,0) at PI/2 becomes (0,1).
            return new PointF((float)(point.X * Math.Cos(radians) - point.Y * Math.Sin(radians)),
                              (float)(point.X * Math.Sin(radians) + point.Y * Math.Cos(radians)));
        }

        /// <summary>
        /// Handles constructing the destination and source rects and performing the Y-Flipping required every time
        /// we call Graphics.DrawImage, and applying an additional rotation angle to the image.
        /// </summary>
        /// <param name="buffer">Buffer to draw on</param>
        /// <param name="bitmap">Bitmap to draw</param>
        /// <param name="imageAttributes">Attributes to use in drawing the image</param>
        /// <param name="x">Gauge Space X coordinate to draw the bitmap's top-left corner at</param>
        /// <param name="y">Gauge Space Y coordinate to draw the bitmap's top-left corner at</param>
        /// <param name="flipY">Vertically flip the image while drawing</param>
        /// <param name="axisX">Gauge Space X coordinate of the bitmap's axis of rotation (where the bitmap will rotate around)</param>
        /// <param name="axisY">Gauge Space X coordinate of the bitmap's axis of rotation (where the bitmap will rotate around)</param>
        /// <param name="xAspect">Gauge-To-Buffer X-Direction conversion ratio</param>
        /// <param name="yAspect">Gauge-To-Buffer Y-Direction conversion ratio</param>
        /// <param name="angle">Degrees of gauge-space rotation to apply to the portion of the bitmap while drawing</param>
        protected void DrawRotatedImage(Graphics buffer, Bitmap bitmap, ImageAttributes imageAttributes,
            float x, float y, bool flipY, float axisX, float axisY, double xAspect, double yAspect, float angle)
        {
            DrawRotatedImage(buffer, bitmap, imageAttributes, x, y, bitmap.Width, bitmap.Height, flipY, axisX, axisY,
                xAspect, yAspect, angle);
        }

        /// <summary>
        /// Handles constructing the destination and source rects and performing the Y-Flipping required every time
        /// we call Graphics.DrawImage, and applying an additional rotation angle to the image.
        /// </summary>
        /// <param name="buffer">Buffer to draw on</param>
        /// <param name="bitmap">Bitmap to draw</param>
        /// <param name="imageAttributes">Attributes to use in drawing the image</param>
        /// <param name="x">Gauge Space X coordinate to draw the bitmap's top-left corner at</param>
        /// <param name="y">Gauge Space Y coordinate to draw the bitmap's top-left corner at</param>
        /// <param name="width">Number of Gauge-Space units to use when scaling the image width from pixels to gauge units</param>
        /// <param name="height">Number of Gauge Space units to use when scaling the image height from pixels to gauge units</param>
        /// <param name="flipY">Vertically flip the image while drawing</param>
        /// <param name="axisX">Gauge Space X coordinate of the bitmap's axis of rotation (where the bitmap will rotate around)</param>
        /// <param name="axisY">Gauge Space X coordinate of the bitmap's axis of rotation (where the bitmap will rotate around)</param>
        /// <param name="xAspect">Gauge-To-Buffer X-Direction conversion ratio</param>
        /// <param name="yAspect">Gauge-To-Buffer Y-Direction conversion ratio</param>
        /// <param name="angle">Degrees of gauge-space rotation to apply to the portion of the bitmap while drawing</param>
        protected void DrawRotatedImage(Graphics buffer, Bitmap bitmap, ImageAttributes imageAttributes,
            float x, float y, float width, float height, bool flipY, float axisX, float axisY, double xAspect, double yAspect,
            float angle)
        {
            // The corners are rotated about the axis point in gauge space, moved to (x, y), and
            // only then scaled by the aspects. Because of that order, unequal aspects skew the
            // image rather than just rotating it.
            const double oneDegreeInRadians = Math.PI / 180.0f;
            double radians = angle * oneDegreeInRadians;

            // make the corners such that the origin is in the upper left corner of the bitmap (NOT at the center)

            PointF upperLeft = RotatePoint(new PointF(0 - axisX, 0 - axisY), radians);
            upperLeft.X += x;
            upperLeft.Y += y;

            PointF upperRight = RotatePoint(new PointF(width - axisX, 0 - axisY), radians);
            upperRight.X += x;
            upperRight.Y += y;

            PointF lowerLeft = RotatePoint(new PointF(0 - axisX, height - axisY), radians);
            lowerLeft.X += x;
            lowerLeft.Y += y;

            upperLeft.X = (float)(upperLeft.X * xAspect);
            upperLeft.Y = (float)(upperLeft.Y * yAspect);

            upperRight.X = (float)(upperRight.X * xAspect);
            upperRight.Y = (float)(upperRight.Y * yAspect);

            lowerLeft.X = (float)(lowerLeft.X * xAspect);
            lowerLeft.Y = (float)(lowerLeft.Y * yAspect);

            // DrawImage with a three-point array maps the source's upper-left, upper-right and
            // lower-left corners to these points. The fourth corner is implied, and that is what
            // carries the rotation through to the image.
            PointF[] points = { upperLeft, upperRight, lowerLeft, };

            buffer.DrawImage(bitmap, points, new RectangleF(0, 0, bitmap.Width, bitmap.Height),
                GraphicsUnit.Pixel, imageAttributes == null ? _defaultImageAttributes : imageAttributes);
        }

        /// <summary>
        /// Handles disposing of previous image and opening and loading a new image.
        /// </summary>
        /// <param name="image">Bitmap to be created.</param>
        /// <param name="gaugeDir">Gauge directory.</param>
        /// <param name="filename">New image filename.</param>
        protected void OpenGaugeImageFile(ref Bitmap image, string gaugeDir, string filename)
        {
            #region Dispose of the image.

            // Any previous image is released before loading. Even when no new filename is given,
            // the old one is dropped and the ref ends up null.
            if (image != null)
            {
                image.Dispose();
                image = null;
            }


            // If there is no need to load a new image, we are finished.

            if (filename == null || filename.Length == 0)
            {
                return;
            }
            #endregion

            #region Load new image.

            // Add directory to filename.

            if (gaugeDir == null)
            {
                // A null directory falls back to the owning gauge's directory. This throws if the
                // component has not been attached under a Gauge yet.
                gaugeDir = GetGaugeDir();
            }

            String path = Path.Combine(gaugeDir, filename);

            // Attempt to load image.

            try
            {
                image = ImageManager.Singleton.GetImage(path);
            }

            // Catch Exceptions, throw new exception with appropriate
            // image file.
            catch (Exception)
            {
                // Any load failure is rethrown as a message that carries the full path, and the
                // original exception is discarded.
                throw new Exception("Image Error: There has been an issue adding: \"" + path +
                    "\" Please ensure that this image exists and that you are within your 48 hour limit");
            }
            #endregion
        }

        public virtual void DeSerialize(string gaugeDir, XPathNavigator componentNode)
        {
            // A missing x or y attribute defaults to 0, replacing the -1 placeholders set by the
            // constructor.
            this.x = XMLTools.GetFloatAttribute(componentNode, xmlXAttributeName, 0).Value;
            this.y = XMLTools.GetFloatAttribute(componentNode, xmlYAttributeName, 0).Value;

            // Every element under the Components child node is a nested component, read in
            // document order. That order becomes draw order.
            XPathNodeIterator components = componentNode.Select(xmlChildrenName + "/*");

            while (components.MoveNext())
            {
                Component c = null;

                try
                {
                    // An element name with no registered component is logged and skipped, so one
                    // unknown element does not stop the load.
                    c = GaugeManager.Singleton.GetComponent(components.Current.Name);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Couldn't create component for XML element: " + components.Current.Name + ". Skipping.");
                }

                if (c != null)
                {
                    // The registered component is used only as a prototype; a fresh instance is
                    // created so that no two gauges share a child.
                    c = c.CreateInstance();
                    // The parent is set before the child deserializes, because a child that loads
                    // images finds the gauge directory by walking up through its parents.
                    c.parent = this;

                    c.DeSerialize(gaugeDir, components.Current);

                    children.Add(c);
                }
            }
        }

        public virtual void Serialize(string gaugeDir,
            XmlDocument xmlDoc, System.Xml.XmlNode componentNode)
        {
            XMLTools.AddAttribute(xmlDoc, componentNode, xmlXAttributeName, this.x);
            XMLTools.AddAttribute(xmlDoc, componentNode, xmlYAttributeName, this.y);

            // A Components node is written only when there are children, which matches DeSerialize
            // treating a missing node as none.
            if (children.Count != 0)
            {
                System.Xml.XmlElement childrenNode = XMLTools.AddSubNode(xmlDoc, componentNode, xmlChildrenName);

                foreach (Component c in children)
                {
                    // Each child's element name is its XmlNodeName, which must match what the
                    // component registry looks up on load.
                    System.Xml.XmlElement childNode = XMLTools.AddSubNode(xmlDoc, childrenNode, c.XmlNodeName);
                    c.Serialize(gaugeDir, xmlDoc, childNode);
                }
            }
        }

        /// <summary>
        /// Copy data from the provided component to the current component. Children are copied, 
        /// need new / empty copy available to assign parent.
        /// </summary>
        /// <param name="orig">
        /// Component to copy data from.
        /// </param>
        public virtual void CloneFrom(Component orig)
        {
            // Width and height are not copied here; a subclass that keeps them has to copy them
            // itself.
            this.x = orig.x;
            this.y = orig.y;
            this.selected = orig.selected;

            foreach (Component origChild in orig.children)
            {
                // Children are deep-cloned and re-parented so the copy shares no nodes with the
                // original tree.
                Component thisChild = (Component)origChild.Clone();
                thisChild.parent = this;
                this.children.Add(thisChild);
            }
        }

        /// <summary>
        /// Called to allow the component to prepare for drawing and recalculate any nonsense it needs to
        /// after the component is deserialized.
        /// </summary>
        /// <param name="transparency">
        /// current value of the Transparency global for the gauge - as set in the GaugeManager
        /// </param>
        /// <param name="dataLogger">
        /// Current spreadsheet of data to use for analog inputs.
        /// </param>
        public virtual void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // Configuration runs parent first and then children in order; an override should call
            // the base so that children are configured too.
            foreach (Component c in this.children)
            {
                c.Configure(transparency, inputs, dataLogger);
            }
        }

        /// <summary>
        /// Called to allow the component to perform any initialization needed to draw in the absense of
        /// an data file.
        /// </summary>
        /// <param name="dataLogger">
        /// Spreadsheet of data to use for analog inputs.
        /// </param>
        public virtual void InitializeTestValues(IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            foreach (Component c in this.children)
            {
                c.InitializeTestValues(inputs, dataLogger);
            }
        }

        /// <summary>
        /// Called to give the component a chance to draw itself into the provided buffer.
        /// Components are responsible for not drawing themselves when they have invalid settings, etc.
        /// </summary>
        /// <param name="buffer">
        /// Graphics area to draw in. The Component should position the gauge at (parentX + X, parentY + Y).
        /// </param>
        /// <param name="parentX">
        /// The current parent's absolute X position (including any preview border added by UltraGauge).
        /// </param>
        /// <param name="parentY">
        /// The current parent's absolute Y position (including any preview border added by UltraGauge).
        /// </param>
        /// <param name="useTestValues">
        /// True if the Draw() was called for any reason other than a run-time update. The gauge
        /// shaould initialize the Gauge's NativeValue or NativeAngle to some arbitrary, pleasing value.
        /// </param>
        public virtual void Draw(Graphics buffer, float parentX, float parentY, IList<DataProfile> dataLogger, bool useTestValues)
        {
            // The warning overlay is drawn, but children still draw afterwards.
            if (!HasValidSettings)
            {
                DrawInvalidSettingsIndicator(buffer, parentX, parentY);
            }

            foreach (Component c in children)
            {
                // Children receive this component's absolute origin, because their x and y are
                // relative to it.
                c.Draw(buffer, parentX + x, parentY + y, dataLogger, useTestValues);
            }
        }

        public virtual void DrawGuides(Graphics buffer, float parentX, float parentY)
        {
            if (this.Parent != null)
            {
                // Left and Top may be overridden, so the guides follow the bounding box rather
                // than raw x and y. The root gets no guides.
                int xLeft = (int)Math.Round(parentX + Left);
                int xCenter = (int)Math.Round(xLeft + (width / 2.0f));
                int xRight = (int)Math.Round(xLeft + width);

                int yTop = (int)Math.Round(parentY + Top);
                int yCenter = (int)Math.Round(yTop + (height / 2.0f));
                int yBottom = (int)Math.Round(yTop + height);

                // Anti-aliasing is off so the one-pixel corner marks stay crisp. The usual options
                // are put back afterwards.
                ImageManager.TurnOffAntiAliasing(buffer);

                // Top Left Corner
                buffer.DrawLine(s_meterGuidesDarkPen, xLeft - 1, yTop, xLeft + 7, yTop);
                // The thicker dark stroke is drawn first and a little longer, so the yellow
                // highlight drawn on top keeps a dark outline.
                buffer.DrawLine(s_meterGuidesDarkPen, xLeft, yTop - 1, xLeft, yTop + 7);
                buffer.DrawLine(s_meterGuidesHighlightPen, xLeft, yTop, xLeft + 5, yTop);
                buffer.DrawLine(s_meterGuidesHighlightPen, xLeft, yTop, xLeft, yTop + 5);

                // Top Right Corner

                buffer.DrawLine(s_meterGuidesDarkPen, xRight + 1, yTop, xRight - 6, yTop);
                buffer.DrawLine(s_meterGuidesDarkPen, xRight, yTop - 1, xRight, yTop + 7);
                buffer.DrawLine(s_meterGuidesHighlightPen, xRight, yTop, xRight - 5, yTop);
                buffer.DrawLine(s_meterGuidesHighlightPen, xRight, yTop, xRight, yTop + 5);

                // Bottom Left Corner

                buffer.DrawLine(s_meterGuidesDarkPen, xLeft - 1, yBottom, xLeft + 7, yBottom);
                buffer.DrawLine(s_meterGuidesDarkPen, xLeft, yBottom + 1, xLeft, yBottom - 6);
                buffer.DrawLine(s_meterGuidesHighlightPen, xLeft, yBottom, xLeft + 5, yBottom);
                buffer.DrawLine(s_meterGuidesHighlightPen, xLeft, yBottom, xLeft, yBottom - 5);

                // Bottom Right Corner

                buffer.DrawLine(s_meterGuidesDarkPen, xRight + 2, yBottom, xRight - 6, yBottom);
                buffer.DrawLine(s_meterGuidesDarkPen, xRight, yBottom + 2, xRight, yBottom - 6);
                buffer.DrawLine(s_meterGuidesHighlightPen, xRight, yBottom, xRight - 5, yBottom);
                buffer.DrawLine(s_meterGuidesHighlightPen, xRight, yBottom, xRight, yBottom - 5);

                // Center

                buffer.DrawLine(s_meterGuidesDarkPen, xCenter - 6, yCenter, xCenter + 7, yCenter);
                buffer.DrawLine(s_meterGuidesDarkPen, xCenter, yCenter - 6, xCenter, yCenter + 7);
                buffer.DrawLine(s_meterGuidesHighlightPen, xCenter - 5, yCenter, xCenter + 5, yCenter);
                buffer.DrawLine(s_meterGuidesHighlightPen, xCenter, yCenter - 5, xCenter, yCenter + 5);

                ImageManager.SetGraphicsOptions(buffer);
            }

            foreach (Component c in children)
            {
                c.DrawGuides(buffer, parentX + x, parentY + y);
            }
        }

        /// <summary>
        /// Walks the tree finding the leftmost component whose bounding rectangle contains the specified point.
        /// </summary>
        public Component FindChildComponent(float parentX, float parentY, float clickX, float clickY)
        {
            Component hitComponent = null;

            parentX += x;
            parentY += y;

            foreach (Component c in children)
            {
                // Children's Left/Top are relative to this component, so the accumulated origin is
                // added. Each later sibling or descendant that hits replaces the earlier match, so
                // the last hit in drawing order wins. That is the topmost one drawn.
                RectangleF bounds = new RectangleF(parentX + c.Left, parentY + c.Top, c.Width, c.Height);

                if (bounds.Contains(clickX, clickY))
                {
                    hitComponent = c;
                }

                // Descendants are searched even when the child itself was not hit, because nested
                // components may lie outside their parent's rectangle.
                Component grandChild = c.FindChildComponent(parentX, parentY, clickX, clickY);

                if (grandChild != null)
                {
                    hitComponent = grandChild;
                }
            }

            return hitComponent;
        }

        /// <summary>
        /// Walks the tree looking for selected components whose bounding rectangles contain the
        /// specified point.
        /// </summary>
        /// <returns>
        /// True if one more more selected Components contains the specified point.
        /// </returns>
        public bool SelectedComponentClicked(float parentX, float parentY, float clickX, float clickY)
        {
            parentX += x;
            parentY += y;

            foreach (Component c in children)
            {
                if (c.Selected)
                {
                    RectangleF bounds = new RectangleF(parentX + c.Left, parentY + c.Top, c.Width, c.Height);

                    if (bounds.Contains(clickX, clickY))
                    {
                        return true;
                    }
                }

                // Checked whether or not the child is selected, since a selected descendant can
                // sit inside an unselected parent.
                if (c.SelectedComponentClicked(parentX, parentY, clickX, clickY))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recursively finds the components contained within this components' bounding box 
        /// </summary>
        /// <param name="list">The list to add found components to</param>
        /// <param name="parentX">This components X position from the gauge</param>
        /// <param name="parentY">This components Y position from the gauge</param>
        /// <param name="selectionRect">The selection rectangle</param>
        public void FindChildComponents(ref List<Component> list, float parentX, float parentY, RectangleF selectionRect)
        {
            parentX += x;
            parentY += y;

            foreach (Component c in children)
            {
                RectangleF bounds = new RectangleF(parentX + c.Left, parentY + c.Top, c.Width, c.Height);

                // Any overlap counts; full containment is already covered by IntersectsWith.
                if (selectionRect.Contains(bounds) || selectionRect.IntersectsWith(bounds))
                {
                    list.Add(c);
                }

                c.FindChildComponents(ref list, parentX, parentY, selectionRect);
            }
        }

        /// <summary>
        /// This method walks the entire tree updating selectionRect to include all the selected components.
        /// Before calling use the function, set selectionRect.Width to 0! 
        /// </summary>
        /// <param name="parentX">
        /// This original caller is responsible for passing siimplys 0.0f into this parameter.
        /// </param>
        /// <param name="parentY">
        /// This original caller is responsible for passing siimplys 0.0f into this parameter.
        /// </param>
        /// <param name="gaugeSelection">
        /// This original caller is responsible for passing false nto this parameter.
        /// </param>
        /// <param name="selectionRect">
        /// This original caller is responsible for passing in an empty RectangleF that will
        /// be filled in with the bounding half of all selected Components.
        /// </param>
        /// <remarks>
        /// THIS IS A VERY HEAVY DOUBLE-RECURSIVE OPERATION. IT SHOULD BE CALLED VERY RARELY,
        /// AND SHOULD RARELY NEED TO BE CALLED FOR A TREE LARGER THAN LIKE, ONE PAGE.
        /// </remarks>
        public virtual void GetSelectionBox(float parentX, float parentY, bool gaugeSelection, ref RectangleF selectionRect)
        {
            parentX += this.x;
            parentY += this.y;

            foreach (Component c in children)
            {
                if (gaugeSelection || c.Selected)
                {
                    // A zero width marks "nothing collected yet". A selected component that itself
                    // has zero width therefore restarts the box at the next selected one.
                    if (selectionRect.Width == 0)
                    {
                        selectionRect.X = parentX + c.Left;
                        selectionRect.Y = parentY + c.Top;
                        selectionRect.Width = c.Width;
                        selectionRect.Height = c.Height;
                    }
                    else
                    {
                        // Right and Bottom are captured before X and Y move, because shifting the
                        // origin would otherwise shift the old far edges too.
                        float right = selectionRect.Right;
                        float bottom = selectionRect.Bottom;

                        selectionRect.X = Math.Min(selectionRect.Left, parentX + c.Left);
                        selectionRect.Y = Math.Min(selectionRect.Top, parentY + c.Top);

                        selectionRect.Width = Math.Max(right, parentX + c.Left + c.Width) - selectionRect.Left;
                        selectionRect.Height = Math.Max(bottom, parentY + c.Top + c.Height) - selectionRect.Top;
                    }
                }

                // Recursion happens for every child, selected or not, so selected descendants of
                // unselected parents are still included.
                c.GetSelectionBox(parentX, parentY, gaugeSelection, ref selectionRect);
            }
        }

        /// <summary>
        /// Moves us up one spot in the parent's children collection.
        /// </summary>
        /// <returns>
        /// false of there are no siblings to move up above, else true.
        /// </returns>
        public bool MoveUp()
        {
            // Callers must only use MoveUp and MoveDown on components with a parent; a null parent
            // throws.
            int count = this.parent.children.Count;

            if (count == 1)
            {
                return false;       // only one - nothing to do
            }

            int index = this.parent.children.IndexOf(this);

            if (index == 0)
            {
                return false;       // currently first - can't go up
            }

            // Remove then insert one step earlier swaps with the previous sibling and raises a
            // single change notification pair on the ObservableCollection.
            this.parent.children.RemoveAt(index);
            this.parent.children.Insert(index - 1, this);

            return true;
        }

        /// <summary>
        /// Moves us down one spot in the parent's children collection.
        /// </summary>
        /// <returns>
        /// false of there are no siblings to move down below, else true.
        /// </returns>
        public bool MoveDown()
        {
            int count = this.parent.children.Count;

            if (count == 1)
            {
                return false;       // only one - nothing to do
            }

            int index = this.parent.children.IndexOf(this);

            if (index == count - 1)
            {
                return false;       // currently last - can't go down
            }

            // Removing first moves the later siblings down by one, so inserting at index + 1 lands
            // just past the old next sibling.
            this.parent.children.RemoveAt(index);
            this.parent.children.Insert(index + 1, this);

            return true;
        }

        /// <summary>
        /// Moves us "out" one level in the tree. Basically, the component becomes
        /// the child of our grandparent and sibling of our parent.
        /// </summary>
        public bool MoveOut()
        {
            // Components directly under the root have no grandparent to move into.
            if (this.parent.parent == null)
            {
                // this means our parent is the Gauge - we can't become
                // a sibling of the Gauge. That's bad.

                return false;
            }

            string errorMessage;

            if (!CanBeChildOf(this.parent.parent, out errorMessage))
            {
                return false;
            }

            this.parent.children.Remove(this);

            int index = this.parent.parent.children.IndexOf(this.parent);
            // Reinsert straight after the old parent among the grandparent's children, keeping the
            // component close to its old draw order.
            this.parent.parent.children.Insert(index + 1, this);

            // Position is relative to the parent, so adding the old parent's offset keeps the
            // absolute position the same. This must run while parent still points to the old
            // parent.
            this.x = this.x + this.parent.x;
            this.y = this.y + this.parent.y;

            this.parent = this.parent.parent;

            return true;
        }

        /// <summary>
        /// Moves us "in" one level in the tree. Basically, the component becomes
        /// the last child of our previous sibling.
        /// </summary>
        public bool MoveIn()
        {
            // get our parents count before it changes when we remove ourselves

            int parentsOldCount = this.parent.children.Count;

            // A sole child has no previous sibling to become the child of.
            if (parentsOldCount == 1)
            {
                return false;       // only one - nothing to do, no previous sibling to go in.
            }

            // get our index (we are valid index even after we've been removed from the collection)

            int index = this.parent.children.IndexOf(this);

            if (index == 0)
            {
                return false;       // currently first - no previous sibling to go in
            }

            // get our new parent - ie, our previous sibling

            Component newParent = this.parent.children[index - 1];

            // see if we can be a child of that one!

            string errorMessage;

            if (!CanBeChildOf(newParent, out errorMessage))
            {
                return false;
            }

            // go ahead and move us

            this.parent.children.RemoveAt(index);
            // Appended last, so the moved component draws on top of the new parent's existing
            // children.
            newParent.children.Add(this);

            this.parent = newParent;

            // The new parent's offset is subtracted after re-parenting to keep the absolute
            // position unchanged. The previous sibling shares the old parent, so only its own
            // offset matters.
            this.x = this.x - this.parent.x;
            this.y = this.y - this.parent.y;

            return true;
        }

        /// <summary>
        /// Method with which to set values to a sane default for all objects of this Component type.
        /// This should be called, for example, anytime we're replacing a string-value like a filer
        /// name with a new filename, and we can not assume or depend upon that the currnet value for
        /// the string was valid.
        /// </summary>
        public virtual void SetDefaults()
        {
            this.x = 0;
            this.y = 0;
        }

        /// <summary>
        /// Common entry point for drawing the warning rectangle that is drawn when a component has invalid
        /// settings.
        /// </summary>
        /// <param name="parentX">
        /// The current parent's absolute X position (including any preview border added by UltraGauge).
        /// </param>
        /// <param name="parentY">
        /// The current parent's absolute Y position (including any preview border added by UltraGauge).
        /// </param>
        protected void DrawInvalidSettingsIndicator(Graphics buffer, float parentX, float parentY)
        {
            // Left and Top are virtual, so the warning box follows the same bounding box used for
            // hit testing.
            float left = parentX + Left;
            float top = parentY + Top;

            float right = left + width;
            float bottom = top + height;

            buffer.DrawRectangle(s_warningPen, left, top, width, height);
            buffer.FillRectangle(s_warningBrush, left, top, width, height);
            buffer.DrawLine(s_warningPen, left, top, right, bottom);
            buffer.DrawLine(s_warningPen, right, top, left, bottom);
        }

        /// <summary>
        /// Add our propertu groups to the ones that have already been added by child classes.
        /// </summary>
        /// <param name="properties">
        /// List of properties groups that this class should be added our PropertyGroups to.
        /// </param>
        /// <remarks>
        /// Whenever any subclass TweakUI property group for this component differs in it's values
        /// from this base implementation, it should call, the this funtion on the base first and then
        /// add *IT'S* PropertyGroup after the base classes'. This maintains te desired order of the
        /// groups in the TweakUI grid.
        /// </remarks>
        protected virtual void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            PropertyGroup group = new PropertyGroup("Location");

            group.Properties.Add(new FloatProperty("X", "X position relative to the parent corner", MinPositionValue, MaxPositionValue, PositionSpinChange));
            group.Properties.Add(new FloatProperty("Y", "Y position relative to the parent corner", MinPositionValue, MaxPositionValue, PositionSpinChange));

            // This base group is added at whatever point the subclass calls the base method, which
            // sets where Location appears.
            propertyGroups.Add(group);
        }

        /// <summary>
        /// Virtual method to determining if a given parent-child relatioship is allowed
        /// </summary>
        /// <param name="parentComponent">
        /// The Component we are considering becoming a child of
        /// </param>
        /// <param name="errorMessage">
        /// A string explaining why we can't have the relationship
        /// </param>
        /// <returns>
        /// True if the desired relationship is valid, False if not.
        /// </returns>
        public virtual bool CanBeChildOf(Component parentComponent, out string errorMessage)
        {
            // The base allows any parent; subclasses narrow this.
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Get the directory of the gauge that this component belongs to.
        /// </summary>
        /// <returns></returns>
        public string GetGaugeDir()
        {
            Component c = this.parent;

            while (c != null)
            {
                // The first Gauge found walking up supplies the directory. Reaching the root
                // without one means the parent links are broken.
                Gauge g = c as Gauge;

                if (g != null)
                {
                    return g.GaugeDir;
                }

                c = c.parent;
            }

            throw new Exception("We're wrong somewhere about how we set the parent pointers");
        }

        /// <summary>
        /// Take the input name out of this Component's name properties.
        /// </summary>
        /// <param name="gaugeInputName">
        /// The Input's Name to be removed
        /// </param>
        /// <param name="affectedComponentTreeIndicies">
        /// The tree indicies of Components are removed in this operation will be added to this List.
        /// </param>
        /// <param name="oldInputIndicies">
        /// A corresponsing List for what the Input's tree index was before we removed all text  references
        /// to the input.
        /// </param>
        public virtual void RemoveGaugeInputReferences(string gaugeInputName, IList<IList<int>> affectedComponentTreeIndicies, IList<int> oldInputIndicies)
        {
            // The base only forwards to children; subclasses that store input names do the actual
            // removal.
            foreach (Component child in this.children)
            {
                child.RemoveGaugeInputReferences(gaugeInputName, affectedComponentTreeIndicies, oldInputIndicies);
            }
        }

        /// <summary>
        /// Put the input name back together for components whose Children collection has been restored by undo.
        /// </summary>
        /// <param name="gaugeInputName">
        /// Input name to be used with appropriate tree index
        /// </param>
        /// <param name="oldInputIndex">
        /// Tree index of the gaugeInput.
        /// </param>
        public virtual void RestoreGaugeInput(string gaugeInputName, int oldInputIndex)
        {
            foreach (Component child in this.children)
            {
                child.RestoreGaugeInput(gaugeInputName, oldInputIndex);
            }
        }

        /// <summary>
        /// Update any Component name properties referencing the old input in newer form.
        /// </summary>
        /// <param name="oldInputName">
        /// Prior name, for the input name and tree index
        /// </param>
        /// <param name="newInputName">
        /// New Name, after the input name has changed while editing the input.
        /// </param>
        public virtual void UpdateGaugeInputReferences(string oldInputName, string newInputName)
        {
            foreach (Component child in this.children)
            {
                child.UpdateGaugeInputReferences(oldInputName, newInputName);
            }
        }

        /// <summary>
        /// Resizes this component to to the specified rect (in parent-space)
        /// </summary>
        public virtual void ResizeToRect(RectangleF rect, double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            // Shifts x by the same amount as the bounding box, so this also works for subclasses
            // whose Left differs from x.
            this.x = (rect.Left - this.Left) + this.x;
            this.y = (rect.Top - this.Top) + this.y;

            // Width and height are kept at least MinDimensionValue, never zero or negative.
            this.width = Math.Max(MinDimensionValue, rect.Width);
            this.height = Math.Max(MinDimensionValue, rect.Height);
        }

        /// <summary>
        /// Some property values intentionally go to zero in the range, often for a min - which would 
        /// result in a division by zero say ra the end of the range calculations. Handle that case, of course.
        /// </summary>
        /// <param name="minValue">The absilute minimum value, down which the value cannot move.</param>
        /// <param name="minValue">The absolute maximum value, up which the value cannot move.</param>
        /// <param name="value">The current value of whatever, somwhere in the range</param>
        protected virtual double SafeComputeRatio(double minValue, double maxValue, ref double value)
        {
            double ratio = 0.0;

            // Equal bounds would divide by zero. The ratio becomes a step instead: 0 below the
            // single value and 1 at or above it. For a negative bound the comparison is written on
            // negated values.
            if (maxValue == minValue)
            {
                // this is the case where the applicable range value was set to 0.0
                // Handle in a call-appropriate fashion

                if (minValue >= 0.0)
                {
                    ratio = (value < minValue) ? 0 : 1;
                }
                else
                {
                    ratio = (-value < -minValue) ? 0 : 1;
                }
            }
            else if (maxValue > minValue)
            {
                // forward

                // clamp the user value to the appropriate range

                if (value < minValue)
                {
                    value = minValue;
                }
                else if (value > maxValue)
                {
                    value = maxValue;
                }

                // Forward range. Example min=0, max=200, value=50 gives 0.25. An out-of-range
                // value is clamped first, and the clamp is written back through the ref parameter.
                ratio = (value - minValue) / (maxValue - minValue);
            }
            else
            {
                // backward

                // clamp the user value to the appropriate range

                if (value < maxValue)
                {
                    value = maxValue;
                }
                else if (value > minValue)
                {
                    value = minValue;
                }

                // Backward range, max below min: value is already clamped to [max, min], so the
                // ratio runs 0 at min to 1 at max. Example min=100, max=0, value=25 gives
                // |(25-100)/(100-0)| = 0.75.
                ratio = Math.Abs((value - minValue) / (minValue - maxValue));
            }

            return ratio;
        }
        #endregion

        #region Interface Implementations

        /// <summary>
        /// Implementation of <see cref="ICloneable.Clone"/>.
        /// </summary>
        public object Clone()
        {
            // CreateInstance gives an empty object of the same concrete type, and the virtual
            // CloneFrom fills it in across the subclass chain.
            Component clone = this.CreateInstance();
            clone.CloneFrom(this);
            
            // clone is literally a deep copy of the componnent on which this function was called.
            // It's child components have been created WITHOUT relation to the components of
            // the gauge.

            return clone;
        }


        #endregion
        #endregion

        #region Properties


        /// <summary>
        /// Different than the Clone() function above, this property returns the Component's type name in a 
        /// format that is appropriate for showing in the Tag may in the Gauge tree view.
        /// </summary>
        public string Tag
        {
            // Shown in the gauge tree; it includes the position so that siblings of the same kind
            // can be told apart.
            get { return this.FriendlyName + " [ " + this.x + "," + this.y  + " ]"; }
        }

        /// <summary>
        /// X-axis location of the component - coordinates (-2000 to 2000) relative to the parent component's top-left corner
        /// </summary>
        public float X
        {
            get { return x; }
            set { x = value; }
        }
        /// <summary>
        /// Uses the current configuration to determine the left-most edge of the bounding-box, relative to the gauge.
        /// </summary>
        public virtual float Left
        {
            get { return x; }
        }
        /// <summary>
        /// Uses the current configuration to determine the top-most edge of the bounding-box, relative to the gauge.
        /// </summary>
        public virtual float Top
        {
            get { return y; }
        }
        /// <summary>
        /// Sum of the x,y offsets of all the components this component is nested in.
        /// </summary>
        public virtual PointF AbsoluteParentOrigin
        {
            get
            {
                PointF aggregate = new PointF(0, 0);

                Component c = this.parent;

                // The loop includes the root's own offset as well as every ancestor's.
                while (c != null)
                {
                    aggregate.X = aggregate.X + c.X;
                    aggregate.Y = aggregate.Y + c.Y;

                    c = c.parent;
                }

                return aggregate;

            }
        }
        /// <summary>
        /// Y-axis location of the component - Coordinates (-2000 to 2000) relative to the parent component's top left corner
        /// </summary>
        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Unscaled width, if applicable to this component type.
        /// </summary>
        public virtual float Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        /// <summary>
        /// Unscaled height, if applicable to this component type.
        /// </summary>
        public virtual float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public Component Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public Gauge OwnerGauge
        {
            get
            {
                Component c = parent;
                while (c!= null)
                {
                    // This compares exact types, so a subclass of Gauge is not recognised here,
                    // unlike the as-cast in GetGaugeDir.
                    if (c.GetType() == typeof(Gauge)) return (Gauge)c;
                    c = c.parent;
                }
                return null;
            }
        }

        public bool HasASelectedParent
        {
            get
            {
                Component c = parent; 

                while (c != null)
                {
                    if (c.selected)
                    {
                        return true;
                    }

                    c = c.parent;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a list of integers representing our tree index in the tree
        /// </summary>
        public IList<int> TreeIndex
        {
            get
            {
                IList<int> treeIndex = new List<int>();
                Component origin = this;
                Component parent = this.parent;   // can't be gauge

                // Builds a root-to-leaf path of child indices, e.g. [2, 0] means the first child
                // of the root's third child. The root itself adds no entry.
                while (parent != null)
                {
                    int i = parent.Children.IndexOf(origin);

                    // A component not found in its parent's children means the parent links and
                    // the collections disagree.
                    if (i == -1)
                    {
                        throw new Exception("enih dnats t'naC");
                    }

                    treeIndex.Insert(0, i);

                    origin = parent;
                    parent = parent.parent;
                }

                return treeIndex;
            }
        }

        /// <summary>
        /// List of child components
        /// </summary>
        public ObservableCollection<Component> Children
        {
            get { return children; }
        }

        /// <summary>
        /// Are we selected
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// Value must be overriden for components having validation that can make them reject themselves as inoperable.
        /// </summary>
        public virtual bool HasValidSettings
        {
            get { return true; }
        }

        public virtual bool HasAFixedAspectRatio
        {
            get { return false; }
        }
        #endregion
    }
}
