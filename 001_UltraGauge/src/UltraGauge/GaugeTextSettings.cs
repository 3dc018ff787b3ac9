/*
 * Holds a text's settings, read from attributes of a component's XML node or set through
 * SetToDefaults, and writes them back with Serialize under the same attribute names. Configure
 * turns the settings into a Font, a SolidBrush and a StringFormat, which the read-only properties
 * expose. Changing a setting property does not touch those objects until Configure runs again.
 * Resize scales the box and the font size, and Clone copies the settings without the drawing
 * objects. Dispose releases the drawing objects, while the finalizer only marks the instance
 * disposed.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace UltraGauge
{
    /// <summary>
    /// Font, colour, alignment and line direction of a gauge's or a title's text, with the GDI+
    /// font, brush and string format built from them by Configure. A text may also have a box
    /// (width and height) that is stored and resized with it.
    /// </summary>
    public class GaugeTextSettings : IDisposable, ICloneable
    {
        #region Local Constants
        private const string FontNameAttribute = "fontName";
        private const string FontSizeAttribute = "fontSize";
        private const string BoldAttribute = "fontBold";
        private const string ItalicAttribute = "fontItalic";
        private const string UnderlineAttribute = "fontUnderline";
        private const string LineStyleAttribute = "fontLineStyle";
        private const string AlignAttribute = "fontAlign";
        private const string VAlignAttribute = "fontVAlign";
        private const string ColorPrefix = "fontColor";
        private const string WidthAttribute = "textWidth";
        private const string HeightAttribute = "textHeight";
        #endregion Local Constants

        #region Local Variables
        /// <summary>
        /// Makes a second Dispose do nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Decides whether width and height are read, written and resized. Without a box they stay
        /// at -1.
        /// </summary>
        private bool hasBox;
        private int width;
        private int height;
        private string name;
        private float size;
        private bool bold;
        private bool italic;
        private bool underline;
        /// <summary>
        /// Null means no flags are set: Serialize omits the attribute, and Configure leaves the
        /// StringFormat's own defaults.
        /// </summary>
        private StringFormatFlags? lineStyle;
        private StringAlignment align;
        private StringAlignment vAlign;
        /// <summary>
        /// After the parameterless constructor this stays null until SetToDefaults. Serialize,
        /// Configure and Clone all use it, so SetToDefaults must come first.
        /// </summary>
        private ColorSettings colorSettings;

        /// <summary>
        /// These three are null until Configure runs and again after Dispose.
        /// </summary>
        private Font font;
        private Brush brush;
        private StringFormat stringFormat;
        #endregion Local Variables

        #region Constructors
        public GaugeTextSettings()
        {
            // -1 marks a width and height that are not in use.
            width = -1;
            height = -1;
        }

        /// <summary>
        /// hasBox says whether the node carries the text's box width and height.
        /// </summary>
        public GaugeTextSettings(XPathNavigator componentNode, bool hasBox)
        {
            this.hasBox = hasBox;
            width = -1;
            height = -1;
            if (hasBox)
            {
                width = XMLTools.GetRequiredInt32Attribute(componentNode, WidthAttribute);
                height = XMLTools.GetRequiredInt32Attribute(componentNode, HeightAttribute);
            }
            name = XMLTools.GetRequiredStringAttribute(componentNode, FontNameAttribute);
            size = XMLTools.GetRequiredFloatAttribute(componentNode, FontSizeAttribute);
            bold = XMLTools.GetRequiredBoolAttribute(componentNode, BoldAttribute);
            italic = XMLTools.GetRequiredBoolAttribute(componentNode, ItalicAttribute);
            underline = XMLTools.GetRequiredBoolAttribute(componentNode, UnderlineAttribute);
            // The line style is written only when one is set.
            lineStyle = (StringFormatFlags?)XMLTools.GetEnumAttribute(componentNode, LineStyleAttribute, typeof(StringFormatFlags), null);
            align = (StringAlignment)XMLTools.GetRequiredEnumAttribute(componentNode, AlignAttribute, typeof(StringAlignment));
            vAlign = (StringAlignment)XMLTools.GetRequiredEnumAttribute(componentNode, VAlignAttribute, typeof(StringAlignment));
            // Colour attributes use the "fontColor" prefix, the same one Serialize writes, so a
            // node written here reads back unchanged.
            colorSettings = new ColorSettings(componentNode, ColorPrefix);
        }
        #endregion Constructors

        #region Dispose
        ~GaugeTextSettings()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer, fromDispose is false and the GDI+ objects are left alone, as they
        /// may already have been finalized. Either way the instance is marked disposed.
        /// </summary>
        private void Dispose(bool fromDispose)
        {
            if (!disposed)
            {
                if (fromDispose)
                {
                    ReleaseDrawingObjects();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Each object is set to null after disposal, so a later call, from Configure or Dispose,
        /// skips it.
        /// </summary>
        private void ReleaseDrawingObjects()
        {
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
            if (brush != null)
            {
                brush.Dispose();
                brush = null;
            }
            if (stringFormat != null)
            {
                stringFormat.Dispose();
                stringFormat = null;
            }
        }
        #endregion Dispose

        #region Serialize
        /// <summary>
        /// The box attributes are written only when hasBox is set, so a node written here is read
        /// with the same hasBox value.
        /// </summary>
        public void Serialize(XmlDocument xmlDoc, XmlNode componentNode)
        {
            if (hasBox)
            {
                XMLTools.AddAttribute(xmlDoc, componentNode, WidthAttribute, width);
                XMLTools.AddAttribute(xmlDoc, componentNode, HeightAttribute, height);
            }
            XMLTools.AddAttribute(xmlDoc, componentNode, FontNameAttribute, name);
            XMLTools.AddAttribute(xmlDoc, componentNode, FontSizeAttribute, size);
            XMLTools.AddAttribute(xmlDoc, componentNode, BoldAttribute, bold);
            XMLTools.AddAttribute(xmlDoc, componentNode, ItalicAttribute, italic);
            XMLTools.AddAttribute(xmlDoc, componentNode, UnderlineAttribute, underline);
            if (lineStyle.HasValue)
            {
                XMLTools.AddAttribute(xmlDoc, componentNode, LineStyleAttribute, lineStyle.Value);
            }
            XMLTools.AddAttribute(xmlDoc, componentNode, AlignAttribute, align);
            XMLTools.AddAttribute(xmlDoc, componentNode, VAlignAttribute, vAlign);
            colorSettings.Serialize(xmlDoc, componentNode, ColorPrefix);
        }
        #endregion Serialize

        #region SetToDefaults
        /// <summary>
        /// Replaces colorSettings with a fresh instance. The existing drawing objects keep the old
        /// values until Configure.
        /// </summary>
        public void SetToDefaults(bool hasBox, int width, int height, string face, float size, bool bold, bool italic, bool underline,
            StringFormatFlags? lineStyle, StringAlignment align, StringAlignment vAlign, Color color)
        {
            this.hasBox = hasBox;
            this.width = width;
            this.height = height;
            this.name = face;
            this.size = size;
            this.bold = bold;
            this.italic = italic;
            this.underline = underline;
            this.lineStyle = lineStyle;
            this.align = align;
            this.vAlign = vAlign;
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(color);
        }
        #endregion SetToDefaults

        #region Configure
        /// <summary>
        /// Rebuilds Font, Brush and StringFormat from the current settings; call again after any
        /// change.
        /// </summary>
        public void Configure(float transparency)
        {
            // The previous objects are disposed first, so calling Configure again and again does
            // not pile up GDI+ handles.
            ReleaseDrawingObjects();

            // The transparency is applied to the colour settings before the brush is built from
            // their Color.
            colorSettings.Configure(transparency);

            // Style flags combine, so bold with underline gives Bold | Underline.
            FontStyle style = FontStyle.Regular;
            if (bold)
            {
                style |= FontStyle.Bold;
            }
            if (italic)
            {
                style |= FontStyle.Italic;
            }
            if (underline)
            {
                style |= FontStyle.Underline;
            }
            // With this constructor the size is in points.
            font = new Font(name, size, style);
            brush = new SolidBrush(colorSettings.Color);

            stringFormat = new StringFormat();
            // Without a line style the StringFormat keeps its default flags.
            if (lineStyle.HasValue)
            {
                stringFormat.FormatFlags = lineStyle.Value;
            }
            stringFormat.Alignment = align;
            stringFormat.LineAlignment = vAlign;
        }
        #endregion Configure

        #region Resize
        /// <summary>
        /// The box follows the width and height ratios, the font size the combined one. The same
        /// floor as PenSettings keeps the size above zero.
        /// </summary>
        public void Resize(double deltaRatioWidth, double deltaRatioHeight, double deltaCombinedRatio)
        {
            if (hasBox)
            {
                // The cast truncates: width 101 at ratio 0.5 gives 50.5, which becomes 50.
                // Repeated shrinking and growing can lose pixels.
                width = (int)(width * deltaRatioWidth);
                height = (int)(height * deltaRatioHeight);
            }
            // Size 12 at ratio 1.5 becomes 18. A ratio of 0 gives 0.000001 instead of 0, so
            // Configure never builds a Font of size zero.
            size = (float)Math.Max(0.000001F, size * deltaCombinedRatio);
        }
        #endregion Resize

        #region Clone
        /// <summary>
        /// The drawing objects are not copied; the clone has none until Configure is called on it.
        /// </summary>
        public object Clone()
        {
            GaugeTextSettings retVal = new GaugeTextSettings();
            // The clone gets a new ColorSettings built from PreColor rather than sharing this
            // instance's.
            retVal.SetToDefaults(hasBox, width, height, name, size, bold, italic, underline, lineStyle, align, vAlign, colorSettings.PreColor);
            return retVal;
        }
        #endregion Clone

        #region Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        public bool Bold
        {
            get { return bold; }
            set { bold = value; }
        }

        public bool Italic
        {
            get { return italic; }
            set { italic = value; }
        }

        public bool Underline
        {
            get { return underline; }
            set { underline = value; }
        }

        public StringFormatFlags? LineStyle
        {
            get { return lineStyle; }
            set { lineStyle = value; }
        }

        public StringAlignment Align
        {
            get { return align; }
            set { align = value; }
        }

        public StringAlignment VAlign
        {
            get { return vAlign; }
            set { vAlign = value; }
        }

        /// <summary>
        /// Returns the instance this object holds, so changes made through it affect this text at
        /// the next Configure.
        /// </summary>
        public ColorSettings ColorSettings
        {
            get { return colorSettings; }
        }

        public Font Font
        {
            get { return font; }
        }

        public Brush Brush
        {
            get { return brush; }
        }

        public StringFormat StringFormat
        {
            get { return stringFormat; }
        }
        #endregion Properties
    }
}
