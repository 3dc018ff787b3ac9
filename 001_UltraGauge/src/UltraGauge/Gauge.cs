/*
 * Gauge is the root drawable component of a gauge, stored as an XML definition file inside its own
 * directory. Load reads that file and sends version mismatches through the plugin registry for
 * conversion before reading it again. It then restores the base component state, the size, the
 * named inputs and the thumbnail background colour, and Save writes the same elements back to the
 * same path. Before drawing, Configure applies per-gauge settings and hands the inputs to the base
 * class's configuration. GenerateThumbnail configures and draws a clone, then converts the result
 * into a frozen WPF bitmap.
 */
using System;
using UltraGauge.Property;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using PluginHost;
using Color = System.Drawing.Color;
using Brush = System.Windows.Media.Brush;

namespace UltraGauge
{
    /// <summary>
    /// Disposal is left to the base Component: both the finalizer and the public Dispose route
    /// through the Dispose(bool) override, which only forwards.
    /// </summary>
    public class Gauge : Component, IDisposable
    {
        public const float DEFAULT_GAUGE_WIDTH = 200F;
        public const float DEFAULT_GAUGE_HEIGHT = 200F;
        /// <summary>
        /// New gauges carry this version, and Load requires it. Any other version found in a file
        /// starts a conversion.
        /// </summary>
        const int GAUGE_DEFINITION_VERSION = 3;
        const string TAG_GAUGE = "Gauge";
        const string ATTR_VERSION = "version";
        const string ATTR_IS_READ_ONLY = "readOnly";
        const string ATTR_WIDTH = "width";
        const string ATTR_HEIGHT = "height";
        const string TAG_INPUTS = "Inputs";
        const string TAG_INPUT = "Input";
        const string ATTR_INPUT_CATEGORY = "category";
        const string ATTR_INPUT_NAME = "name";
        /// <summary>
        /// Read per input element and defaulting to false when the attribute is absent.
        /// </summary>
        const string ATTR_FROM_FASTEST_LAP_SAME_POS = "fromFastestLapSamePos";
        /// <summary>
        /// Load first checks the Gauge element for an attribute with this name, then passes the
        /// same key to ColorSettings for reading and writing.
        /// </summary>
        const string TAG_THUMBNAIL_BACKGROUND = "thumbnailBackground";

        #region Members
        /// <summary>
        /// Starts at the current version so a new gauge saves as current. Load overwrites it with
        /// the file's value, and Save writes back whatever is held here.
        /// </summary>
        private Int32 gaugeDefinitionVersion = GAUGE_DEFINITION_VERSION;
        protected bool isReadOnly = false;
        protected bool isProjectGauge = false;
        protected string gaugeDir = null;
        protected string name = null;
        protected bool showGuides = false;
        /// <summary>
        /// Named data inputs, shared by Load, Save, Configure, CloneFrom and the name checks. Load
        /// and CloneFrom append to it without clearing it first.
        /// </summary>
        protected ObservableCollection<Input> inputs = new ObservableCollection<Input>();
        /// <summary>
        /// Set to sky blue by the parameterless constructor, and by Load whenever the file gives no
        /// usable value.
        /// </summary>
        protected ColorSettings thumbnailBackgroundColorSettings = new ColorSettings();
        #endregion

        #region Static Properties
        public static string GaugesRootDir
        {
            get { return StringTable.StringTable.Get(95292); }
        }

        /// <summary>
        /// Load and Save join this name to gaugeDir with a backslash to form the definition file
        /// path.
        /// </summary>
        public static string GaugeFilename
        {
            get { return StringTable.StringTable.Get(95308); }
        }
        #endregion

        #region Constructors
        public Gauge()
            : base()
        {
            thumbnailBackgroundColorSettings.SetToDefaults(Color.SkyBlue);
        }

        /// <summary>
        /// Any exception from Load propagates out of this constructor. Load sets the thumbnail
        /// default itself when the file has none.
        /// </summary>
        public Gauge(string gaugeDir)
            : base()
        {
            Load(gaugeDir);
        }
        #endregion

        #region Finalizers
        ~Gauge()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Overrides
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override string FriendlyName
        {
            get { return Properties.Resources.Gauge_FriendlyName; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The gauge name is the last segment of the directory path; for example, a directory
        /// ending in "Speed" gives the name "Speed".
        /// </summary>
        public virtual void Load(string gaugeDir)
        {
            this.gaugeDir = gaugeDir;
            DirectoryInfo di = new DirectoryInfo(gaugeDir);
            name = di.Name;
            string filename = gaugeDir + '\\' + GaugeFilename;

            XPathDocument doc = null;
            try
            {
                // Any open or parse failure is replaced by one generic exception, so the caller
                // sees only this message and the file name.
                doc = new XPathDocument(filename);
            }
            catch (System.Exception)
            {
                throw new Exception("Cannot open gauge definition file: " + filename + "\nThis file is corrupted or contains errors and the gauge cannot be loaded.");
            }

            XPathNavigator nav = doc.CreateNavigator();
            XPathNavigator node = XMLTools.GetRequiredSingleNode(nav, TAG_GAUGE);
            // A missing version attribute counts as version 1, so such files always go through
            // conversion.
            gaugeDefinitionVersion = (Int32)XMLTools.GetInt32Attribute(node, ATTR_VERSION, 1);

            // A version mismatch returns early once converted; without a conversion the load fails,
            // as for a file that cannot be opened.
            if (gaugeDefinitionVersion != GAUGE_DEFINITION_VERSION)
            {
                // If deserializing returns true, then the XMLs have been converted from somthing older, and we must re-load
                if (PluginRegistry.Instance().RotateVersions(gaugeDefinitionVersion, filename))
                {
                    // RotateVersions is expected to have rewritten the file at the same path. The
                    // recursive call re-reads it and converts again if the version is still not
                    // current.
                    Load(gaugeDir);   // recursive!
                }
                else
                {
                    throw new Exception("Cannot convert gauge definition file: " + filename);
                }
                return;
            }

            // Base state is read only after the version check, so it always comes from a file of
            // the current version.
            base.DeSerialize(gaugeDir, node);

            isReadOnly = (bool)XMLTools.GetBoolAttribute(node, ATTR_IS_READ_ONLY, false);
            // Width and height use the required-attribute helpers, unlike readOnly, which falls
            // back to false.
            width = XMLTools.GetRequiredFloatAttribute(node, ATTR_WIDTH);
            height = XMLTools.GetRequiredFloatAttribute(node, ATTR_HEIGHT);

            // Each Inputs/Input child becomes one Input. Its element text is the input name, and
            // its category and name attributes select the data type from the DataProfileManager
            // singleton.
            XPathNodeIterator inputNodes = node.Select(TAG_INPUTS + "/" + TAG_INPUT);
            while (inputNodes.MoveNext())
            {
                string category = XMLTools.GetRequiredStringAttribute(inputNodes.Current, ATTR_INPUT_CATEGORY);
                string type = XMLTools.GetRequiredStringAttribute(inputNodes.Current, ATTR_INPUT_NAME);
                bool fromFastestLapSamePos = (bool)XMLTools.GetBoolAttribute(inputNodes.Current, ATTR_FROM_FASTEST_LAP_SAME_POS, false);

                DataProfileManager.DataType dataType = DataProfileManager.Singleton.GetDataType(category, type);
                inputs.Add(new Input(inputNodes.Current.Value, dataType, fromFastestLapSamePos));
            }

            // playback thumbnail background
            try
            {
                // XPathNavigator.GetAttribute returns an empty string for an absent attribute, so
                // such files take the default branch. Any exception while reading the colour also
                // falls back to sky blue instead of failing the load.
                string thumbnailBackground = node.GetAttribute(TAG_THUMBNAIL_BACKGROUND, string.Empty);
                if (!string.IsNullOrEmpty(thumbnailBackground))
                {
                    thumbnailBackgroundColorSettings.DeSerialize(node, TAG_THUMBNAIL_BACKGROUND);
                }
                else
                {
                    thumbnailBackgroundColorSettings.SetToDefaults(Color.SkyBlue);
                }
            }
            catch
            {
                thumbnailBackgroundColorSettings.SetToDefaults(Color.SkyBlue);
            }
        }

        /// <summary>
        /// Writes the element and attribute names that Load reads and overwrites the file in
        /// gaugeDir, using gaugeDir exactly as it is held.
        /// </summary>
        public virtual void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement gaugeNode = XMLTools.AddSubNode(doc, doc, TAG_GAUGE);
            XMLTools.AddAttribute(doc, gaugeNode, ATTR_VERSION, gaugeDefinitionVersion);
            // The version attribute is added before the base component serializes into the same
            // element, keeping the layout Load expects.
            base.Serialize(gaugeDir, doc, gaugeNode);
            XMLTools.AddAttribute(doc, gaugeNode, ATTR_IS_READ_ONLY, isReadOnly);
            XMLTools.AddAttribute(doc, gaugeNode, ATTR_WIDTH, width);
            XMLTools.AddAttribute(doc, gaugeNode, ATTR_HEIGHT, height);

            XmlElement inputsNode = XMLTools.AddSubNode(doc, gaugeNode, TAG_INPUTS);
            foreach (Input input in inputs)
            {
                XmlElement inputNode = XMLTools.AddSubNode(doc, inputsNode, TAG_INPUT);
                // The input name goes into element text, matching Load, which reads it back from
                // the node value.
                XMLTools.AddNodeText(doc, inputNode, input.Name);
                XMLTools.AddAttribute(doc, inputNode, ATTR_INPUT_CATEGORY, input.Type.Category);
                XMLTools.AddAttribute(doc, inputNode, ATTR_INPUT_NAME, input.Type.Name);
                XMLTools.AddAttribute(doc, inputNode, ATTR_FROM_FASTEST_LAP_SAME_POS, input.FromFastestLapSamePos);
            }

            // playback thumbnail background
            thumbnailBackgroundColorSettings.Serialize(doc, gaugeNode, TAG_THUMBNAIL_BACKGROUND);

            doc.Save(gaugeDir + '\\' + GaugeFilename);
        }

        /// <summary>
        /// A null gaugeSettings leaves inputs and position untouched and configures at full opacity
        /// 1.0. Otherwise each input looks up its mapping by its own name.
        /// </summary>
        public void Configure(GaugeSettings gaugeSettings, IList<DataProfile> dataLogger)
        {
            float transparency = 1.0F;
            if (gaugeSettings != null)
            {
                foreach (Input input in inputs)
                {
                    InputMapping inputMapping = gaugeSettings.GetInputMapping(input.Name);
                    input.Configure(inputMapping);              // update any input mappings
                }

                x = gaugeSettings.X;                            // update any position
                y = gaugeSettings.Y;

                transparency = gaugeSettings.Transparency;      // update transparency
            }

            // Calls the base overload directly, because this class's override of that overload
            // always throws.
            base.Configure(transparency, inputs, dataLogger);   // update any time-based Configuration
        }

        /// <summary>
        /// treeIndex is a path of child indices from the gauge down. For example, [2, 0] gives the
        /// first child of the third child, and null or an empty list gives the gauge itself.
        /// </summary>
        public Component GetComponent(IList<int> treeIndex)
        {
            if (treeIndex == null)
            {
                return this;                        // return root, gauge
            }

            Component component = this;
            foreach (int index in treeIndex)
            {
                component = component.Children[index]; // return treeIndex child
            }

            return component;
        }

        public bool IsInputNameUnique(string inputName)
        {
            foreach (Input input in inputs)
            {
                // The comparison ignores case under the current culture, so "Speed" and "SPEED"
                // count as duplicates.
                if (input.Name.Equals(inputName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The checks run in a fixed order (blank, duplicate, characters), and the first failing
        /// rule sets errorMessage. On success errorMessage is null.
        /// </summary>
        public bool IsInputNameValid(string inputName, out string errorMessage)
        {
            if (inputName == null || inputName.Length == 0)
            {
                errorMessage = "Invalid Input Name: Input Name cannot be blank or empty.";
                return false;
            }

            if (IsInputNameUnique(inputName) == false)
            {
                errorMessage = "Invalid Input Name: Duplicate input names are not allowed.\nAn input with the name '" + inputName + "' already exists.\nPlease select another name.";
                return false;
            }

            foreach (char ch in inputName)
            {
                // Letters, digits, whitespace and punctuation pass, and '<' and '>' are allowed
                // explicitly because they are math symbols, not punctuation. Characters such as
                // '+' or '$' are rejected.
                if (char.IsLetterOrDigit(ch) == false &&
                    char.IsWhiteSpace(ch) == false &&
                    char.IsPunctuation(ch) == false &&
                    ch != '<' && 
                    ch != '>')
                {
                    errorMessage = "Invalid Input Name: The input name '" + inputName + "' contains invalid characters.\nPlease select another name.";
                    return false;
                }
            }

            errorMessage = null;
            return true;
        }

        public void UpdateTag()
        {
            // GaugeTag has no setter, so this notification is the only way listeners learn that
            // its name or position parts changed.
            OnPropertyChanged("GaugeTag");
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////////////////////
        // Overrides
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Overrides

        public override void CloneFrom(Component orig)
        {
            // The cast throws if orig is not a Gauge. Inputs are cloned one by one and the colour
            // settings are cloned too, so later edits to the copy leave orig's objects alone.
            Gauge gauge = (Gauge)orig;
            this.isReadOnly = gauge.isReadOnly;
            this.isProjectGauge = gauge.isProjectGauge;
            this.gaugeDir = gauge.gaugeDir;
            this.name = gauge.name;
            this.width = gauge.width;
            this.height = gauge.height;

            this.thumbnailBackgroundColorSettings = (ColorSettings)gauge.thumbnailBackgroundColorSettings.Clone();

            foreach (Input input in gauge.inputs)
            {
                this.inputs.Add((Input)input.Clone());
            }

            base.CloneFrom(orig);
        }

        public override void Configure(float transparency, IList<Input> inputs, IList<DataProfile> dataLogger)
        {
            // Always throws; configure a Gauge through the two-argument overload that takes
            // GaugeSettings.
            throw new System.Exception("Gauge.Configure not supported. Use other overload.");
        }

        public override Component CreateInstance()
        {
            // The new instance gets the sky-blue thumbnail default from the parameterless
            // constructor.
            return new Gauge();
        }

        public override void Draw(
            Graphics buffer, 
            float parentX,
            float parentY,
            IList<DataProfile> dataLogger, 
            bool useTestValues)
        {
            base.Draw(buffer, parentX, parentY, dataLogger, useTestValues);
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            // Base defaults are applied first, then the size is set to 200 by 200.
            width = DEFAULT_GAUGE_WIDTH;
            height = DEFAULT_GAUGE_HEIGHT;
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////////////////////
        // Property Methods
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Property Methods
        protected override void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            base.GetPropertyGroups(propertyGroups);

            // The "Position & Size" group is added after the groups supplied by the base class.
            PropertyGroup propertyGroup = new PropertyGroup("Position & Size");
            propertyGroups.Add(propertyGroup);

            propertyGroup.Properties.Add(new FloatProperty("Width", Properties.Resources.Gauge_WidthDescription, 0.000001f, 2000.0f, 1.0f));
            propertyGroup.Properties.Add(new FloatProperty("Height", Properties.Resources.Gauge_HeightDescription, 0.000001f, 2000.0f, 1.0f));
        }
        #endregion


        public BitmapSource GenerateThumbnail()
        {
            // With no settings and no data logger, Configure leaves the clone's mappings and
            // position as they are and uses opacity 1.0.
            return GenerateThumbnail(null, null);
        }

        public BitmapSource GenerateThumbnail(GaugeSettings gaugeSettings, IList<DataProfile> dataLogger)
        {
            // A clone is configured and drawn rather than this instance, and the clone is disposed
            // when done.
            using (Gauge gauge = (Gauge)this.Clone())
            {
                // Pixel size is rounded up from this gauge's float size; for example, a width of
                // 150.2 becomes 151 pixels.
                using (Bitmap bitmap = new Bitmap((int)Math.Ceiling(this.width), (int)Math.Ceiling(this.height), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    gauge.Configure(gaugeSettings, dataLogger);                             // build representation of gauge

                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        ImageManager.SetGraphicsOptions(g);

                        // Drawing uses test values and an origin of (0, 0) regardless of the
                        // gauge's own position.
                        gauge.Draw(g, 0, 0, dataLogger, true);

                        // Guides follow this instance's showGuides flag, not the clone's.
                        if (this.showGuides)
                        {
                            gauge.DrawGuides(g, 0, 0);
                        }
                    }

                    BitmapSource bitmapSource = null;
                    IntPtr hBitmap = IntPtr.Zero;
                    try
                    {
                        // GetHbitmap creates a GDI handle, which must be released with
                        // DeleteObject. The finally block does this even if the conversion throws.
                        hBitmap = bitmap.GetHbitmap(Color.FromArgb(0, 0, 0, 0));
                        bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        if (bitmapSource.CanFreeze)
                        {
                            // A frozen BitmapSource can be shared across threads and no longer
                            // tracks changes.
                            bitmapSource.Freeze();
                        }
                    }
                    finally
                    {
                        if (hBitmap != IntPtr.Zero)
                        {
                            Component.DeleteObject(hBitmap);
                        }
                    }

                    return bitmapSource;
                }
            }
        }


        #region Properties

        public override string XmlNodeName
        {
            get { return Properties.Resources.Gauge_XmlNodeName; }
        }

        public override string Description
        {
            get { return Properties.Resources.Gauge_Description; }
        }

        public bool IsReadOnly
        {
            get { return this.isReadOnly; }
            set { this.isReadOnly = value; }
        }

        public bool IsProjectGauge
        {
            get { return this.isProjectGauge; }
            set { this.isProjectGauge = value; }
        }

        public string GaugeDir
        {
            get { return this.gaugeDir; }
            set { this.gaugeDir = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string GaugeTag
        {
            // For example, the name "Speed" at Left 10 and Top 20 gives "Speed, (10, 20)".
            get { return this.name + ", (" + Left + ", " + Top + ")"; }
        }

        public bool ShowGuides
        {
            get { return this.showGuides; }
            set { this.showGuides = value; }
        }

        public BitmapSource Thumbnail
        {
            // Every read renders a new bitmap through the clone-and-draw path, so repeated reads
            // repeat the work.
            get { return GenerateThumbnail(); }
        }

        public ObservableCollection<Input> Inputs
        {
            get { return inputs; }
        }

        public Brush ThumbnailBackgroundBrush
        {
            get 
            {
                // Each ColorSettings channel is cast to byte. A new brush is built and frozen on
                // every read.
                SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)this.thumbnailBackgroundColorSettings.Alpha, (byte)this.thumbnailBackgroundColorSettings.Red, (byte)this.thumbnailBackgroundColorSettings.Green, (byte)this.thumbnailBackgroundColorSettings.Blue));
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }

                return brush;
            }
        }

        public ColorSettings ThumbnailBackgroundColorSettings
        {
            // Returns the live settings object, so changes show up in the next brush and the next
            // Save.
            get {return this.thumbnailBackgroundColorSettings;}
        }
        #endregion
    }
}
