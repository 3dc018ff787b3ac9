/*
 * Holds the settings of one full-frame title (on or off, length, fade flags and fade lengths,
 * text, background color and text styling) and writes them to and reads them from XML: attributes
 * on the title's own element, plus a TitleText child for the text. The parameterless constructor
 * supplies the defaults, and the copy constructor clones both settings objects so that two titles
 * never share them. Configure turns the stored settings into what the renderer reads. DeSerialize
 * disposes the old text settings before replacing them. Dispose releases the text settings once;
 * the finalizer only sets the flag.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace UltraGauge
{
    /// <summary>
    /// A full-frame title over the video: the start title or the end credits. Its text, colors and
    /// timing are drawn by Project.DrawGauges.
    /// </summary>
    public class TitleData : IDisposable
    {
        /// <summary>
        /// Serialize and DeSerialize both look up attributes by these names, so renaming one stops
        /// files written under the old name from being read.
        /// </summary>
        private const string ENABLED_ATTRIB = "enabled";
        private const string DURATION_ATTRIB = "durationSecs";
        private const string FADE_IN_ATTRIB = "fadeIn";
        private const string FADE_OUT_ATTRIB = "fadeOut";
        private const string FADE_IN_DURATION_ATTRIB = "fadeInDurationSecs";
        private const string FADE_OUT_DURATION_ATTRIB = "fadeOutDurationSecs";
        /// <summary>
        /// Handed to ColorSettings so that its attributes carry this prefix and sit on the title's
        /// element beside the title's own attributes.
        /// </summary>
        private const string BACKGROUND_PREFIX = "background";
        /// <summary>
        /// The title text is written as the text of this child element rather than as an attribute.
        /// </summary>
        private const string TEXT_NODENAME = "TitleText";

        /// <summary>
        /// Makes Dispose run its body at most once, whether Dispose is called again or the
        /// finalizer runs later.
        /// </summary>
        private bool disposed;
        private bool enabled;
        private double durationSecs;
        private bool fadeIn;
        private bool fadeOut;
        private double fadeInDurationSecs;
        private double fadeOutDurationSecs;
        private string text;
        private ColorSettings backgroundColor;
        private GaugeTextSettings textSettings;

        /// <summary>
        /// A disabled title: white centred text on black, five seconds with one-second fades.
        /// </summary>
        public TitleData()
        {
            enabled = false;
            durationSecs = 5.0;
            fadeIn = true;
            fadeOut = true;
            fadeInDurationSecs = 1.0;
            fadeOutDurationSecs = 1.0;
            text = "";
            backgroundColor = new ColorSettings();
            backgroundColor.SetToDefaults(Color.Black);
            textSettings = new GaugeTextSettings();
            textSettings.SetToDefaults(false, -1, -1, "Arial", 36, true, false, false, null, StringAlignment.Center, StringAlignment.Center, Color.White);
        }

        /// <summary>
        /// A deep copy; the copy's settings are its own to dispose.
        /// </summary>
        public TitleData(TitleData other)
        {
            enabled = other.enabled;
            durationSecs = other.durationSecs;
            fadeIn = other.fadeIn;
            fadeOut = other.fadeOut;
            fadeInDurationSecs = other.fadeInDurationSecs;
            fadeOutDurationSecs = other.fadeOutDurationSecs;
            text = other.text;
            // Cloning gives the copy its own settings, so editing or disposing one title leaves
            // the other alone; TitleDialog depends on this to keep an unchanged snapshot while the
            // live title is edited.
            backgroundColor = (ColorSettings)other.backgroundColor.Clone();
            textSettings = (GaugeTextSettings)other.textSettings.Clone();
        }

        ~TitleData()
        {
            // Passing false leaves textSettings alone, because during finalization it may already
            // have been finalized; only the flag is set.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to do, so it is skipped.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    textSettings.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Builds the font, brush and colors the renderer reads; titles are drawn fully opaque and
        /// fade through the alpha of these colors.
        /// </summary>
        public void Configure()
        {
            // Both receive 1.0, the full-opacity factor, so any fading must come from elsewhere.
            backgroundColor.Configure(1.0f);
            textSettings.Configure(1.0f);
        }

        public void Serialize(XmlDocument doc, XmlElement node)
        {
            XMLTools.AddAttribute(doc, node, ENABLED_ATTRIB, enabled);
            XMLTools.AddAttribute(doc, node, DURATION_ATTRIB, durationSecs);
            XMLTools.AddAttribute(doc, node, FADE_IN_ATTRIB, fadeIn);
            XMLTools.AddAttribute(doc, node, FADE_OUT_ATTRIB, fadeOut);
            XMLTools.AddAttribute(doc, node, FADE_IN_DURATION_ATTRIB, fadeInDurationSecs);
            XMLTools.AddAttribute(doc, node, FADE_OUT_DURATION_ATTRIB, fadeOutDurationSecs);
            // The background and text settings add their values to node itself; only the title
            // text gets a child element.
            backgroundColor.Serialize(doc, node, BACKGROUND_PREFIX);
            textSettings.Serialize(doc, node);
            XmlElement textNode = XMLTools.AddSubNode(doc, node, TEXT_NODENAME);
            XMLTools.AddNodeText(doc, textNode, text);
        }

        public void DeSerialize(XPathNavigator node)
        {
            // Each value uses a Required getter, so every attribute that Serialize writes is
            // expected to be present here.
            enabled = XMLTools.GetRequiredBoolAttribute(node, ENABLED_ATTRIB);
            durationSecs = XMLTools.GetRequiredDoubleAttribute(node, DURATION_ATTRIB);
            fadeIn = XMLTools.GetRequiredBoolAttribute(node, FADE_IN_ATTRIB);
            fadeOut = XMLTools.GetRequiredBoolAttribute(node, FADE_OUT_ATTRIB);
            fadeInDurationSecs = XMLTools.GetRequiredDoubleAttribute(node, FADE_IN_DURATION_ATTRIB);
            fadeOutDurationSecs = XMLTools.GetRequiredDoubleAttribute(node, FADE_OUT_DURATION_ATTRIB);
            backgroundColor = new ColorSettings(node, BACKGROUND_PREFIX);
            // The old settings are disposed before the field is overwritten, so their resources
            // are released instead of being left to the finalizer.
            textSettings.Dispose();
            textSettings = new GaugeTextSettings(node, false);
            text = XMLTools.GetRequiredStringValue(node, TEXT_NODENAME);
        }

        public bool Enabled { get { return enabled; } set { enabled = value; } }
        public double DurationSecs { get { return durationSecs; } set { durationSecs = value; } }
        public bool FadeIn { get { return fadeIn; } set { fadeIn = value; } }
        public bool FadeOut { get { return fadeOut; } set { fadeOut = value; } }
        public double FadeInDurationSecs { get { return fadeInDurationSecs; } set { fadeInDurationSecs = value; } }
        public double FadeOutDurationSecs { get { return fadeOutDurationSecs; } set { fadeOutDurationSecs = value; } }
        public string Text { get { return text; } set { text = value; } }
        /// <summary>
        /// The settings object is returned as is, so a caller such as TitleDialog changes this
        /// title's settings directly.
        /// </summary>
        public ColorSettings BackgroundColor { get { return backgroundColor; } }
        public GaugeTextSettings TextSettings { get { return textSettings; } }
    }
}
