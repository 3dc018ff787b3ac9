/*
 * Keeps the main window's user layout preferences (splitter fractions, video volume, a few
 * toggles, a thumbnail size index) and the window geometry held in a LayoutState. LoadFromXml
 * reads every value from a MainWindowSettings element and then runs ClampSettings. SaveToXml runs
 * ClampSettings and then writes the same attribute names back, so the two methods must agree on
 * every name. Geometry is handled by the LayoutState: it is moved to or from a live window by
 * ApplyToWindow and CaptureFromWindow, and nested in the same XML element. The setters accept only
 * values inside the allowed range.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace GaugeLayoutSettings
{
    /// <summary>
    /// Holds one instance's layout preferences; nothing here is static or shared.
    /// </summary>
    class WindowLayoutSettings
    {

        /// <summary>
        /// XML attribute names, one per persisted setting; LoadFromXml and SaveToXml each spell
        /// these strings inline and must use the same text, or saved values will not be found on
        /// the next load.
        /// </summary>
        private const String MainWindowName = "MainWindow";

        private const String DontShowAtStartupAttribute = "quickProjectCreatorDontShowAtStartup";

        private const String CopyFileToProjectDirAttribute = "quickProjectCreatorCopyFileToProjectDir";

        private const String MainSplitterPositionAttribute = "mainSplitterPosition";
        private const String ProjectGaugeSplitterPositionAttribute = "projectGaugeSplitterPosition";

        private const String SyncSplitterPositionAttribute = "syncSplitterPosition";

        private const String TimeAnalysisHorizontalSplitterPositionAttribute = "timeAnalysisHorizontalSplitterPosition";
        private const String TimeAnalysisVerticalSplitterPositionAttribute = "timeAnalysisVerticalSplitterPosition";

        private const String PositionAnalysisHorizontalSplitterPositionAttribute = "positionAnalysisHorizontalSplitterPosition";
        private const String PositionAnalysisVerticalSplitterPositionAttribute = "positionAnalysisVerticalSplitterPosition";

        private const String VideoVolumeAttribute = "videoVolume";

        private const String TrackPositionAttribute = "trackPosition";

        private const String CenterSyncMapOnPositionAttribute = "centerSyncMapOnPosition";

        private const String GaugeThumbSizeIndexAttribute = "gaugeThumbSizeIndex";

        private const bool DefaultDontShowAtStartup = false;

        private const bool DefaultCopyFileToProjectDir = true;

        /// <summary>
        /// Splitter defaults are fractions in the 0..1 range set by MinSplitterPosition and
        /// MaxSplitterPosition, e.g. 0.66 for the project/gauge splitter.
        /// </summary>
        private const double DefaultMainSplitterPosition = 0.5;
        private const double DefaultProjectGaugeSplitterPosition = 0.66;
        private const double DefaultSyncSplitterPosition = 0.8D;
        private const double DefaultTimeAnalysisHorizontalSplitterPosition = 0.3;
        private const double DefaultTimeAnalysisVerticalSplitterPosition = 0.3;
        private const double DefaultPositionAnalysisHorizontalSplitterPosition = 0.3;
        private const double DefaultPositionAnalysisVerticalSplitterPosition = 0.3;
        private const double DefaultVideoVolume = 0.5;

        private const bool DefaultTrackPosition = true;
        private const bool DefaultCenterSyncMapOnPosition = true;
        private const int DefaultGaugeThumbSizeIndex = 2;

        /// <summary>
        /// Initial geometry (left, top, width, height, maximized) handed to the LayoutState in the
        /// constructor.
        /// </summary>
        private const double DefaultWindowLeft = 0.0;
        private const double DefaultWindowTop = 0.0;
        private const double DefaultWindowWidth = 800;
        private const double DefaultWindowHeight = 600;

        private const bool DefaultWindowMaximized = false;
        /// <summary>
        /// Inclusive bounds passed to every ClampDouble call in this class, including the one for
        /// videoVolume, which shares the 0..1 range with the splitters.
        /// </summary>
        private const double MinSplitterPosition = 0.0;
        private const double MaxSplitterPosition = 1.0;

        /// <summary>
        /// Backing fields; each is read through a same-named method and changed through a Set
        /// method, LoadFromXml or ResetToDefaults.
        /// </summary>
        private bool dontShowAtStartup;

        private bool copyFileToProjectDir;

        private double mainSplitterPosition;
        private double projectGaugeSplitterPosition;

        private double syncSplitterPosition;

        private double timeAnalysisHorizontalSplitterPosition;
        private double timeAnalysisVerticalSplitterPosition;

        private double positionAnalysisHorizontalSplitterPosition;

        private double positionAnalysisVerticalSplitterPosition;

        private double videoVolume;

        private bool trackPosition;

        private bool centerSyncMapOnPosition;

        private int gaugeThumbSizeIndex;

        /// <summary>
        /// Owns the window geometry; this class only forwards load, save, apply, capture and reset
        /// calls to it.
        /// </summary>
        private WindowLayoutModels.LayoutState layoutState;

        /// <summary>
        /// Only copyFileToProjectDir, the two position toggles and layoutState are set here; all
        /// other fields keep their language defaults (false, 0.0, 0) until LoadFromXml or
        /// ResetToDefaults assigns them.
        /// </summary>
        public WindowLayoutSettings()
        {
            copyFileToProjectDir = DefaultCopyFileToProjectDir;

            trackPosition = true;
            centerSyncMapOnPosition = true;

            layoutState = new WindowLayoutModels.LayoutState(DefaultWindowLeft, DefaultWindowTop, DefaultWindowWidth, DefaultWindowHeight, DefaultWindowMaximized);
        }
        /// <summary>
        /// Reads all settings from the MainWindowSettings child of the navigator, then clamps them,
        /// so callers see only in-range values after loading.
        /// </summary>
        public void LoadFromXml(XPathNavigator navigator)
        {
            // Every later read, including the LayoutState's, uses this node, so the element name
            // must match the one SaveToXml creates.
            XPathNavigator settingsNode = UltraGauge.XMLTools.GetRequiredSingleNode(navigator, "MainWindowSettings");

            // Each read passes the matching default constant as its fallback argument; the result
            // is cast to the field's type.
            dontShowAtStartup = (bool) UltraGauge.XMLTools.GetBoolAttribute(settingsNode, "quickProjectCreatorDontShowAtStartup", DefaultDontShowAtStartup);
            copyFileToProjectDir = (bool) UltraGauge.XMLTools.GetBoolAttribute(settingsNode, "quickProjectCreatorCopyFileToProjectDir", DefaultCopyFileToProjectDir);

            mainSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "mainSplitterPosition", DefaultMainSplitterPosition);
            projectGaugeSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "projectGaugeSplitterPosition", DefaultProjectGaugeSplitterPosition);
            syncSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "syncSplitterPosition", DefaultSyncSplitterPosition);

            timeAnalysisHorizontalSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "timeAnalysisHorizontalSplitterPosition", DefaultTimeAnalysisHorizontalSplitterPosition);
            timeAnalysisVerticalSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "timeAnalysisVerticalSplitterPosition", DefaultTimeAnalysisVerticalSplitterPosition);

            positionAnalysisHorizontalSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "positionAnalysisHorizontalSplitterPosition", DefaultPositionAnalysisHorizontalSplitterPosition);
            positionAnalysisVerticalSplitterPosition = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "positionAnalysisVerticalSplitterPosition", DefaultPositionAnalysisVerticalSplitterPosition);

            videoVolume = (double) UltraGauge.XMLTools.GetDoubleAttribute(settingsNode, "videoVolume", DefaultVideoVolume);

            trackPosition = (bool) UltraGauge.XMLTools.GetBoolAttribute(settingsNode, "trackPosition", true);
            centerSyncMapOnPosition = (bool) UltraGauge.XMLTools.GetBoolAttribute(settingsNode, "centerSyncMapOnPosition", true);

            // The thumbnail size index is read as a 32-bit integer; its range is checked only
            // later, in ClampSettings.
            gaugeThumbSizeIndex = (int) UltraGauge.XMLTools.GetInt32Attribute(settingsNode, "gaugeThumbSizeIndex", DefaultGaugeThumbSizeIndex);

            // The geometry attributes live on the same element as the settings above, matching
            // where SaveToXml nests them.
            layoutState.LoadFromXml(settingsNode);


            // Clamping runs last, so any value read above that lies outside the range is corrected
            // before the method returns.
            ClampSettings();

        }

        /// <summary>
        /// Writes every setting as an attribute of a new MainWindowSettings element under
        /// parentNode, followed by the LayoutState's data. The geometry written is whatever
        /// layoutState holds now, so call CaptureFromWindow first to save the window's current
        /// placement.
        /// </summary>
        public void SaveToXml(XmlDocument document, XmlNode parentNode)
        {

            // Clamping changes the in-memory fields as well as the values written, so the object
            // stays in step with what was saved.
            ClampSettings();

            // The element name must match the one LoadFromXml looks up.
            XmlElement element = UltraGauge.XMLTools.AddSubNode(document, parentNode, "MainWindowSettings");

            UltraGauge.XMLTools.AddAttribute(document, element, "quickProjectCreatorDontShowAtStartup", dontShowAtStartup);
            UltraGauge.XMLTools.AddAttribute(document, element, "quickProjectCreatorCopyFileToProjectDir", copyFileToProjectDir);

            UltraGauge.XMLTools.AddAttribute(document, element, "mainSplitterPosition", mainSplitterPosition);
            UltraGauge.XMLTools.AddAttribute(document, element, "projectGaugeSplitterPosition", projectGaugeSplitterPosition);
            UltraGauge.XMLTools.AddAttribute(document, element, "syncSplitterPosition", syncSplitterPosition);

            UltraGauge.XMLTools.AddAttribute(document, element, "timeAnalysisHorizontalSplitterPosition", timeAnalysisHorizontalSplitterPosition);
            UltraGauge.XMLTools.AddAttribute(document, element, "timeAnalysisVerticalSplitterPosition", timeAnalysisVerticalSplitterPosition);

            UltraGauge.XMLTools.AddAttribute(document, element, "positionAnalysisHorizontalSplitterPosition", positionAnalysisHorizontalSplitterPosition);
            UltraGauge.XMLTools.AddAttribute(document, element, "positionAnalysisVerticalSplitterPosition", positionAnalysisVerticalSplitterPosition);

            UltraGauge.XMLTools.AddAttribute(document, element, "videoVolume", videoVolume);

            UltraGauge.XMLTools.AddAttribute(document, element, "trackPosition", trackPosition);
            UltraGauge.XMLTools.AddAttribute(document, element, "centerSyncMapOnPosition", centerSyncMapOnPosition);

            UltraGauge.XMLTools.AddAttribute(document, element, "gaugeThumbSizeIndex", gaugeThumbSizeIndex);

            // The geometry is written into the same element so that LoadFromXml finds it on
            // settingsNode.
            layoutState.SaveToXml(document, element);
        }

        /// <summary>
        /// Pushes only the stored geometry onto the window; splitter positions and the other values
        /// are read through the getters, not applied here.
        /// </summary>
        public void ApplyToWindow(UltraGauge.UltraGaugeWindow window)
        {
            layoutState.ApplyToWindow(window);
        }
        /// <summary>
        /// Copies the window's current geometry into layoutState; the other fields are unaffected.
        /// </summary>
        public void CaptureFromWindow(UltraGauge.UltraGaugeWindow window)
        {
            layoutState.CaptureFromWindow(window);
        }

        /// <summary>
        /// Puts every field back to its default constant and resets the geometry. This also covers
        /// the fields the constructor leaves at language defaults.
        /// </summary>
        public void ResetToDefaults()
        {
            dontShowAtStartup = DefaultDontShowAtStartup;
            copyFileToProjectDir = true;

            mainSplitterPosition = DefaultMainSplitterPosition;
            projectGaugeSplitterPosition = DefaultProjectGaugeSplitterPosition;
            syncSplitterPosition = DefaultSyncSplitterPosition;

            timeAnalysisHorizontalSplitterPosition = DefaultTimeAnalysisHorizontalSplitterPosition;
            timeAnalysisVerticalSplitterPosition = DefaultTimeAnalysisVerticalSplitterPosition;

            positionAnalysisHorizontalSplitterPosition = DefaultPositionAnalysisHorizontalSplitterPosition;
            positionAnalysisVerticalSplitterPosition = DefaultPositionAnalysisVerticalSplitterPosition;

            videoVolume = DefaultVideoVolume;

            trackPosition = true;
            centerSyncMapOnPosition = true;

            gaugeThumbSizeIndex = DefaultGaugeThumbSizeIndex;

            // Geometry reset is left to LayoutState, which owns those values.
            layoutState.Reset();
        }

        /// <summary>
        /// Brings every fraction into the 0..1 range, passing each field's default constant as the
        /// fallback, and resets a negative thumbnail index. Called by both LoadFromXml and
        /// SaveToXml.
        /// </summary>
        private void ClampSettings()
        {
            // ClampDouble takes the field by ref and may overwrite it in place; the fourth
            // argument is the field's default.
            Configuration.LayoutSettings.ClampDouble(ref mainSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultMainSplitterPosition);
            Configuration.LayoutSettings.ClampDouble(ref projectGaugeSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultProjectGaugeSplitterPosition);
            Configuration.LayoutSettings.ClampDouble(ref syncSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultSyncSplitterPosition);

            Configuration.LayoutSettings.ClampDouble(ref timeAnalysisHorizontalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultTimeAnalysisHorizontalSplitterPosition);
            Configuration.LayoutSettings.ClampDouble(ref timeAnalysisVerticalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultTimeAnalysisVerticalSplitterPosition);

            Configuration.LayoutSettings.ClampDouble(ref positionAnalysisHorizontalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultPositionAnalysisHorizontalSplitterPosition);
            Configuration.LayoutSettings.ClampDouble(ref positionAnalysisVerticalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, DefaultPositionAnalysisVerticalSplitterPosition);

            // Volume uses the splitter bounds, so it is stored as a 0..1 fraction, like the
            // splitter positions.
            Configuration.LayoutSettings.ClampDouble(ref videoVolume, MinSplitterPosition, MaxSplitterPosition, DefaultVideoVolume);

            // Only the lower bound is checked; there is no upper limit here, so large indexes
            // pass. Example: -1 becomes 2, while 7 is kept.
            if (gaugeThumbSizeIndex < 0)
            {
                gaugeThumbSizeIndex = DefaultGaugeThumbSizeIndex;
            }

        }

        /// <summary>
        /// Tells the quick project creator whether to skip showing itself at startup.
        /// </summary>
        public bool QuickProjectCreatorDontShowAtStartup()
        {
            return dontShowAtStartup;
        }
        public void SetDontShowAtStartup(bool value)
        {
            dontShowAtStartup = value;
        }

        public bool CopyFileToProjectDir()
        {
            return copyFileToProjectDir;
        }
        public void SetCopyFileToProjectDir(bool value)
        {
            copyFileToProjectDir = value;
        }

        public double MainSplitterPosition()
        {
            return mainSplitterPosition;
        }
        /// <summary>
        /// Assigns the new value and then clamps it. Unlike ClampSettings, the fallback passed is
        /// the field's value before the call, not the default constant. The other splitter and
        /// volume setters follow the same pattern.
        /// </summary>
        public void SetMainSplitterPosition(double value)
        {
            // The old value must be captured before the assignment; after it, the field already
            // holds the new value and cannot serve as the fallback.
            double previous = mainSplitterPosition;
            mainSplitterPosition = value;
            // For example, with a current value of 0.4, calling SetMainSplitterPosition(1.5)
            // passes 0.4 as the fallback and bounds of 0 and 1.
            Configuration.LayoutSettings.ClampDouble(ref mainSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double ProjectGaugeSplitterPosition()
        {
            return projectGaugeSplitterPosition;
        }
        public void SetProjectGaugeSplitterPosition(double value)
        {
            double previous = projectGaugeSplitterPosition;
            projectGaugeSplitterPosition = value;
            Configuration.LayoutSettings.ClampDouble(ref projectGaugeSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double SyncSplitterPosition()
        {
            return syncSplitterPosition;
        }
        public void SetSyncSplitterPosition(double value)
        {
            double previous = syncSplitterPosition;
            syncSplitterPosition = value;
            Configuration.LayoutSettings.ClampDouble(ref syncSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double TimeAnalysisHorizontalSplitterPosition()
        {
            return timeAnalysisHorizontalSplitterPosition;
        }
        public void SetTimeAnalysisHorizontalSplitterPosition(double value)
        {
            double previous = timeAnalysisHorizontalSplitterPosition;
            timeAnalysisHorizontalSplitterPosition = value;
            Configuration.LayoutSettings.ClampDouble(ref timeAnalysisHorizontalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double TimeAnalysisVerticalSplitterPosition()
        {
            return timeAnalysisVerticalSplitterPosition;
        }
        public void SetTimeAnalysisVerticalSplitterPosition(double value)
        {
            double previous = timeAnalysisVerticalSplitterPosition;
            timeAnalysisVerticalSplitterPosition = value;
            Configuration.LayoutSettings.ClampDouble(ref timeAnalysisVerticalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double PositionAnalysisHorizontalSplitterPosition()
        {
            return positionAnalysisHorizontalSplitterPosition;
        }
        public void SetPositionAnalysisHorizontalSplitterPosition(double value)
        {
            double previous = positionAnalysisHorizontalSplitterPosition;
            positionAnalysisHorizontalSplitterPosition = value;
            Configuration.LayoutSettings.ClampDouble(ref positionAnalysisHorizontalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double PositionAnalysisVerticalSplitterPosition()
        {
            return positionAnalysisVerticalSplitterPosition;
        }
        public void SetPositionAnalysisVerticalSplitterPosition(double value)
        {
            double previous = positionAnalysisVerticalSplitterPosition;
            positionAnalysisVerticalSplitterPosition = value;
            Configuration.LayoutSettings.ClampDouble(ref positionAnalysisVerticalSplitterPosition, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public double VideoVolume()
        {
            return videoVolume;
        }
        /// <summary>
        /// Volume is checked against the same 0..1 bounds as the splitters, with the previous
        /// volume as the fallback.
        /// </summary>
        public void SetVideoVolume(double value)
        {
            double previous = videoVolume;
            videoVolume = value;
            Configuration.LayoutSettings.ClampDouble(ref videoVolume, MinSplitterPosition, MaxSplitterPosition, previous);
        }

        public bool CenterSyncMapOnPosition()
        {
            return trackPosition;
        }
        public void SetCenterSyncMapOnPosition(bool value)
        {
            trackPosition = value;
        }

        public bool TrackPosition()
        {
            return centerSyncMapOnPosition;
        }
        public void SetTrackPosition(bool value)
        {
            centerSyncMapOnPosition = value;
        }

        public int GaugeThumbSizeIndex()
        {
            return gaugeThumbSizeIndex;
        }
        /// <summary>
        /// Negative values are ignored, so the previous index is kept: SetGaugeThumbSizeIndex(-1)
        /// changes nothing, while 5 is stored. This matches the lower-bound-only check in
        /// ClampSettings.
        /// </summary>
        public void SetGaugeThumbSizeIndex(int value)
        {
            if (value >= 0)
            {
                gaugeThumbSizeIndex = value;
            }
        }
    }
}
