/*
 * Holds a border pen's width and color settings, reads and writes them as XML attributes, and
 * builds the System.Drawing.Pen used for drawing. Width and colors come from DeSerialize or one of
 * the SetToDefaults overloads; Configure must follow before Pen returns anything but null, and
 * must run again after Resize, Width or color changes for the pen to reflect them. The class owns
 * that pen and releases it in Configure and Dispose.
 */
namespace UltraGauge
{

    /// <summary>
    /// Wraps the pen settings class for serialization of meter borders.
    /// </summary>
    public class PenSettings : System.IDisposable
    {
        #region Local Constants
        private const string WidthAttibuteName   = "penWidth";
        private const string WidthElementName    = "PenWidth";
        #endregion Local Constants

        #region Local Variables
        /// <summary>
        /// Set on the first Dispose call so that later calls, including the one from the finalizer,
        /// do nothing.
        /// </summary>
        private bool localDisposeStatus;

        private float     width;
        private ColorSettings colorSettings;
        private System.Drawing.Pen pen;
        #endregion Local Variables

        #region Constructors (1)
        public PenSettings()
        {
            width = -1.0F;
        }

        public PenSettings(System.Xml.XPath.XPathNavigator componentNode, string prefix)
        {
            width = -1.0F;
            DeSerialize(componentNode, prefix);
        }
        #endregion Constructors

        #region Dispose
        ~PenSettings()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the pen is released only through an explicit Dispose,
        /// following the usual pattern of not touching other managed objects during finalization.
        /// </summary>
        void Dispose(bool fromDispose)
        {
            if (!localDisposeStatus)
            {
                // Release the pen
                if (fromDispose && pen != null)
                {
                    pen.Dispose();
                }

                localDisposeStatus = true;
            }
        }
        #endregion Dispose

        #region DeSerialize
        public void DeSerialize(System.Xml.XPath.XPathNavigator componentNode, string prefix)
        {
            // With no prefix the attribute is penWidth; with a prefix such as border it becomes
            // borderPenWidth. Serialize uses the same naming, so the two must stay in step.
            if (prefix == null)
            {
                width = XMLTools.GetRequiredFloatAttribute(componentNode, WidthAttibuteName);
            }
            else
            {
                width = XMLTools.GetRequiredFloatAttribute(componentNode, prefix + WidthElementName);
            }

            // ColorSettings is given the same node and prefix, replacing any earlier color
            // settings.
            colorSettings = new ColorSettings(componentNode, prefix);
        }
        #endregion DeSerialize

        #region Serialize
        public void Serialize(System.Xml.XmlDocument xmlDoc, System.Xml.XmlNode componentNode, string prefix)
        {
            if (prefix == null)
            {
                XMLTools.AddAttribute(xmlDoc, componentNode, WidthAttibuteName, width);
            }
            else
            {
                XMLTools.AddAttribute(xmlDoc, componentNode, prefix + WidthElementName, width);
            }

            // Throws if neither DeSerialize nor SetToDefaults has run, because colorSettings is
            // still null.
            colorSettings.Serialize(xmlDoc, componentNode, prefix);
        }
        #endregion Serialize

        #region Configure
        /// <summary>
        /// transparency is passed to ColorSettings.Configure, and the pen is built from the
        /// resulting alpha, red, green and blue with the current width. colorSettings must be set
        /// first, otherwise a NullReferenceException is thrown after the old pen has already been
        /// released.
        /// </summary>
        public void Configure(float transparency)
        {
            // Release any old pens prior to creating a new one to avoid a memory leak if one exists.
            if (pen != null)
            {
                pen.Dispose();
                pen = null;
            }

            // Convert any indexed colors to RGB.
            colorSettings.Configure(transparency);

            // Now that we are guaranteed a width and colors configure the pen.
            pen = new System.Drawing.Pen(
                System.Drawing.Color.FromArgb(
                    this.colorSettings.Alpha,
                    this.colorSettings.Red,
                    this.colorSettings.Green,
                    this.colorSettings.Blue),
                width);
        }
        #endregion Configure

        #region SetToDefaults (1)
        public void SetToDefaults(float width, float transparency, int red, int green, int blue)
        {
            this.width = width;
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(transparency, red, green, blue);
        }

        public void SetToDefaults(float width, System.Drawing.Color color)
        {
            this.width = width;
            colorSettings = new ColorSettings();
            colorSettings.SetToDefaults(color);
        }
        #endregion SetToDefaults

        #region Resize
        public void Resize(double deltaCombinedRatio)
        {
            // Scales the width and clamps it to a small positive floor: width 2 with ratio 0.5
            // gives 1, while a ratio of 0 gives 0.000001. The pen keeps its old width until
            // Configure runs again.
            width = (float)System.Math.Max(0.000001F, width * deltaCombinedRatio);
        }
        #endregion Resize

        #region Clone
        public object Clone()
        {
            // The copy gets the width and a cloned ColorSettings but no pen, so it needs its own
            // Configure call.
            PenSettings retVal = new PenSettings();

            retVal.width = width;
            retVal.colorSettings = (ColorSettings)colorSettings.Clone();

            return retVal;
        }
        #endregion Clone

        #region PROPERTY Pen
        public System.Drawing.Pen Pen
        {
            get
            {
                return pen;
            }
        }
        #endregion PROPERTY Pen

        #region PROPERTY Width
        public float Width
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
        #endregion PROPERTY Width

        #region PROPERTY ColorSettings
        public ColorSettings ColorSettings
        {
            get
            {
                return colorSettings;
            }
        }
        #endregion PROPERTY ColorSettings
    }
}
