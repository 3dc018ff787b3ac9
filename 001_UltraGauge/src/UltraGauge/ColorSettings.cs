using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace UltraGauge
{
    /// <summary>
    /// A colour as set by the user (PreColor) and the ARGB it is drawn with once the gauge
    /// transparency has been applied by Configure.
    /// </summary>
    public class ColorSettings : ICloneable
    {
        #region Local Constants
        /// <summary>
        /// The colour is stored as one ARGB attribute named by the prefix, or by this name when no
        /// prefix is given.
        /// </summary>
        private const string ColorAttributeName = "color";
        #endregion Local Constants

        #region Local Variables
        private Color preColor;
        private int alpha;
        #endregion Local Variables

        #region Constructors
        public ColorSettings()
        {
        }

        public ColorSettings(XPathNavigator componentNode, string prefix)
        {
            DeSerialize(componentNode, prefix);
        }
        #endregion Constructors

        #region DeSerialize / Serialize
        public void DeSerialize(XPathNavigator componentNode, string prefix)
        {
            PreColor = Color.FromArgb(XMLTools.GetRequiredInt32Attribute(componentNode, prefix ?? ColorAttributeName));
        }

        public void Serialize(XmlDocument xmlDoc, XmlNode componentNode, string prefix)
        {
            XMLTools.AddAttribute(xmlDoc, componentNode, prefix ?? ColorAttributeName, preColor.ToArgb());
        }
        #endregion DeSerialize / Serialize

        #region SetToDefaults
        public void SetToDefaults(Color color)
        {
            PreColor = color;
        }

        /// <summary>
        /// transparency is the opacity of the colour, 0 (invisible) to 1 (opaque).
        /// </summary>
        public void SetToDefaults(float transparency, int red, int green, int blue)
        {
            PreColor = Color.FromArgb((int)(transparency * 255), red, green, blue);
        }
        #endregion SetToDefaults

        #region Configure
        /// <summary>
        /// Scales the colour's own alpha by the gauge transparency (0 draws nothing, 1 leaves the
        /// colour as set), as the image attributes of Component do.
        /// </summary>
        public void Configure(float transparency)
        {
            alpha = (int)(preColor.A * transparency);
        }
        #endregion Configure

        #region Clone
        public object Clone()
        {
            return MemberwiseClone();
        }
        #endregion Clone

        #region Properties
        /// <summary>
        /// The colour before transparency. Setting it also resets the ARGB to it until the next
        /// Configure.
        /// </summary>
        public Color PreColor
        {
            get { return preColor; }
            set
            {
                preColor = value;
                alpha = value.A;
            }
        }

        public Color Color
        {
            get { return Color.FromArgb(alpha, preColor.R, preColor.G, preColor.B); }
        }

        public int Alpha
        {
            get { return alpha; }
        }

        public int Red
        {
            get { return preColor.R; }
        }

        public int Green
        {
            get { return preColor.G; }
        }

        public int Blue
        {
            get { return preColor.B; }
        }
        #endregion Properties
    }
}
