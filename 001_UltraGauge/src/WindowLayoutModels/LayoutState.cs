using System.Windows;
using System.Xml;
using System.Xml.XPath;

namespace WindowLayoutModels
{
    /// <summary>
    /// The remembered placement of one window: its position, and for the windows created with a
    /// size also its size and maximized state. The values given to the constructor are the
    /// defaults that Reset goes back to.
    /// </summary>
    internal class LayoutState
    {
        private const string LeftAttributeName = "left";
        private const string TopAttributeName = "top";
        private const string WidthAttributeName = "width";
        private const string HeightAttributeName = "height";
        private const string MaximizedAttributeName = "maximized";

        private readonly bool hasSize;
        private readonly double defaultLeft;
        private readonly double defaultTop;
        private readonly double defaultWidth;
        private readonly double defaultHeight;
        private readonly bool defaultMaximized;

        private double left;
        private double top;
        private double width;
        private double height;
        private bool maximized;

        /// <summary>
        /// A position only: the window keeps the size its own layout gives it.
        /// </summary>
        public LayoutState(double left, double top)
        {
            defaultLeft = left;
            defaultTop = top;
            Reset();
        }

        public LayoutState(double left, double top, double width, double height, bool maximized)
        {
            hasSize = true;
            defaultLeft = left;
            defaultTop = top;
            defaultWidth = width;
            defaultHeight = height;
            defaultMaximized = maximized;
            Reset();
        }

        public void Reset()
        {
            left = defaultLeft;
            top = defaultTop;
            width = defaultWidth;
            height = defaultHeight;
            maximized = defaultMaximized;
        }

        /// <summary>
        /// Reads the attributes of node; a missing attribute keeps the current value.
        /// </summary>
        public void LoadFromXml(XPathNavigator node)
        {
            left = UltraGauge.XMLTools.GetDoubleAttribute(node, LeftAttributeName, left).Value;
            top = UltraGauge.XMLTools.GetDoubleAttribute(node, TopAttributeName, top).Value;
            if (hasSize)
            {
                width = UltraGauge.XMLTools.GetDoubleAttribute(node, WidthAttributeName, width).Value;
                height = UltraGauge.XMLTools.GetDoubleAttribute(node, HeightAttributeName, height).Value;
                maximized = UltraGauge.XMLTools.GetBoolAttribute(node, MaximizedAttributeName, maximized).Value;
            }
        }

        /// <summary>
        /// Reads the child element called name; without one the current values stay.
        /// </summary>
        public void LoadFromXml(XPathNavigator parent, string name)
        {
            XPathNavigator node = UltraGauge.XMLTools.GetSingleNode(parent, name);
            if (node != null)
            {
                LoadFromXml(node);
            }
        }

        /// <summary>
        /// Writes the values as attributes of node.
        /// </summary>
        public void SaveToXml(XmlDocument document, XmlNode node)
        {
            UltraGauge.XMLTools.AddAttribute(document, node, LeftAttributeName, left);
            UltraGauge.XMLTools.AddAttribute(document, node, TopAttributeName, top);
            if (hasSize)
            {
                UltraGauge.XMLTools.AddAttribute(document, node, WidthAttributeName, width);
                UltraGauge.XMLTools.AddAttribute(document, node, HeightAttributeName, height);
                UltraGauge.XMLTools.AddAttribute(document, node, MaximizedAttributeName, maximized);
            }
        }

        /// <summary>
        /// Writes the values into a new child element called name.
        /// </summary>
        public void SaveToXml(XmlDocument document, XmlNode parent, string name)
        {
            SaveToXml(document, UltraGauge.XMLTools.AddSubNode(document, parent, name));
        }

        /// <summary>
        /// Places the window; call before it is shown.
        /// </summary>
        public void ApplyToWindow(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = left;
            window.Top = top;
            if (hasSize)
            {
                window.Width = width;
                window.Height = height;
                window.WindowState = maximized ? WindowState.Maximized : WindowState.Normal;
            }
        }

        /// <summary>
        /// Takes the window's placement; a maximized window gives its normal bounds.
        /// </summary>
        public void CaptureFromWindow(Window window)
        {
            Rect bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            left = bounds.Left;
            top = bounds.Top;
            if (hasSize)
            {
                width = bounds.Width;
                height = bounds.Height;
                maximized = window.WindowState == WindowState.Maximized;
            }
        }
    }
}
