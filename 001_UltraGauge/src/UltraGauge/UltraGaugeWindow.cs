/*
 * Holds the state of a WPF window. It declares editing and layout limits as constants, routed
 * commands, and per-window fields for a project, an undo stack, timers, drag and selection flags,
 * drawing resources and video rendering. The class is a Window that also implements an
 * action-handler interface, INotifyPropertyChanged and a gauge-resize handler interface. Only the
 * static fields are shared across every instance of the window: the commands, Palette and
 * inActionStack. Every other field belongs to one window and starts at its type's default until
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace UltraGauge
{
    /// <summary>
    /// Interaction logic for UltraGaugeWindow
    /// </summary>    
    public partial class UltraGaugeWindow : Window, UltraGauge.Actions.MainWindowActions.IActionHandler, INotifyPropertyChanged, UltraGauge.Hosting.IGaugeResizeHandler
    {
        /// <summary>
        /// Canvas bounds in pixels. With 16-pixel cells, 1024 divides evenly into 64 cells per
        /// axis, which is 4096 cells over the full canvas.
        /// </summary>
        private const int maxCanvasWidth = 1024;
        private const int maxCanvasHeight = 1024;
        private const int gridCellWidth = 16;
        private const int gridCellHeight = 16;
        /// <summary>
        /// Zoom limits as whole percents. The lower limit is exactly half the upper, so content at
        /// the minimum is drawn at half the size it has at the maximum.
        /// </summary>
        private const int zoomMaxPercent = 100;
        private const int zoomMinPercent = 50;
        /// <summary>
        /// A small pixel step. Five steps cover 15 pixels, just under one 16-pixel grid cell.
        /// </summary>
        private const int nudgeStepPixels = 3;

        /// <summary>
        /// The name of the column constructed from the map columns.
        /// </summary>
        public const string MAP_COLUMN_NAME = "<Map>";

        /// <summary>
        /// The name of the column constructed from the G-Force columns.
        /// </summary>
        public const string GPLOT_COLUMN_NAME = "<G-Force Plot>";

        private const int defaultGaugeSize = 100;
        private const int defaultGaugeOpacity = 100;
        private const int defaultFontSize = 100;
        private const int maxUndoSteps = 500;
        /// <summary>
        /// At 20 pixels this tolerance is wider than one 16-pixel grid cell.
        /// </summary>
        private const int snapToleranceDistance = 20;
        private const int defaultVideoScalePercent = 100;
        private const int defaultTimelinePercent = 100;

        /// <summary>
        /// These commands are public and static, so every window of this type shares one instance
        /// of each. Like any unassigned reference field, each holds null until set.
        /// </summary>
        public static RoutedUICommand CloseProjectCommand;
        public static RoutedUICommand CreateVideoCommand;
        public static RoutedUICommand DeselectAllCommand;
        public static RoutedUICommand AlignHorizontalLeftCommand;
        public static RoutedUICommand AlignHorizontalCenterCommand;
        public static RoutedUICommand AlignHorizontalRightCommand;
        public static RoutedUICommand AlignVerticalTopCommand;
        public static RoutedUICommand AlignVerticalCenterCommand;
        public static RoutedUICommand AlignVerticalBottomCommand;
        public static RoutedUICommand EditDataProfilesCommand;
        public static RoutedUICommand EditDataTypesCommand;
        public static RoutedUICommand SaveAsTemplateCommand;
        public static RoutedUICommand QuickProjectCreatorCommand;
        public static RoutedUICommand EditStartTitleCommand;
        public static RoutedUICommand EditEndCreditsCommand;
        public static RoutedUICommand AddVideoCommand;
        public static RoutedUICommand RemoveVideoCommand;
        public static RoutedUICommand AddDataLoggerCommand;
        public static RoutedUICommand RemoveDataLoggerCommand;
        public static RoutedUICommand EditGaugeInputsCommand;
        public static RoutedUICommand CloneProjectGaugeCommand;
        public static RoutedUICommand EditProjectGaugeCommand;
        public static RoutedUICommand MoveGaugeBackwardCommand;
        public static RoutedUICommand MoveGaugeToBackCommand;
        public static RoutedUICommand MoveGaugeForwardCommand;
        public static RoutedUICommand MoveGaugeToFrontCommand;
        public static RoutedUICommand RemoveProjectGaugeCommand;
        public static RoutedUICommand CopyProjectGaugeToToolboxCommand;
        public static RoutedUICommand SetStartCommand;
        public static RoutedUICommand SetFinishCommand;
        public static RoutedUICommand AddSplitCommand;
        public static RoutedUICommand RemoveSplitCommand;
        public static RoutedUICommand CopyGaugeToProjectCommand;
        public static RoutedUICommand CreateNewGaugeCommand;
        public static RoutedUICommand CloneGaugeCommand;
        public static RoutedUICommand EditGaugeCommand;
        public static RoutedUICommand RenameGaugeCommand;
        public static RoutedUICommand DeleteGaugeCommand;
        public static RoutedUICommand RefreshGaugeToolboxCommand;

        private bool isDragging;

        private bool wasTitleTime;

        /// <summary>
        /// Static, so one palette array is shared by all windows. Brush resolves to
        /// System.Windows.Media.Brush because System.Drawing is not imported.
        /// </summary>
        private static Brush[] Palette;

        private bool isLoadingLoggerUi;

        private PropertyChangedEventHandler propertyChangedHandler;

        private bool hasActivated;

        private bool isInitialized;

        private bool isSafeToClose;

        private bool isDraggingTimeSlider;

        private Automation.PlaybackState playbackState;

        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher thread that owns the timer, so tick
        /// handlers can touch window elements directly. The same holds for sliderSyncTimer,
        /// previewTimer and animationTimer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer frameTimer;

        private System.Windows.Threading.DispatcherTimer sliderSyncTimer;

        private System.Windows.Threading.DispatcherTimer previewTimer;

        /// <summary>
        /// A video rendering engine if one is currently going.
        /// </summary>
        private RenderVideo renderVideo;

        /// <summary>
        /// Contains the current project.
        /// </summary>
        private Project project;

        /// <summary>
        /// A special window for the render video to appear on (if a video is to be rendered).
        /// </summary>
        private ProgressDialog progressDialog;

        /// <summary>
        /// These are GDI+ objects from System.Drawing, separate from the WPF brushes. Bitmap and
        /// Pen both implement IDisposable, so whoever replaces one should dispose the old instance.
        /// </summary>
        private System.Drawing.Bitmap overlayBitmap;

        private MapImage mapImage;

        private System.Drawing.Pen gridPen;

        private System.Drawing.Pen secondaryPen;

        private AdornerLayer adornerLayer;

        /// <summary>
        /// The adorner for the video setup slider.
        /// </summary>
        public SliderRangeAdorner videoSliderAdorner;

        private bool isMediaPaused;

        /// <summary>
        /// ObservableCollection raises CollectionChanged on each add or remove, so controls bound
        /// to it update without a manual refresh.
        /// </summary>
        private ObservableCollection<string> lapItems;

        /// <summary>
        /// Point resolves to System.Windows.Point, which has double coordinates. The array beside
        /// it is null until allocated.
        /// </summary>
        private Point dragOrigin;

        private Point[] gaugeOriginalPositions;

        private bool isDraggingGauges;

        private bool isRubberBandSelecting;

        private bool isDragStarted;

        /// <summary>
        /// Manages the redos and undos associated with the currently opened project.
        /// </summary>
        private UltraGauge.Actions.ActionStack actionStack;

        /// <summary>
        /// Ellipse comes from System.Windows.Shapes. Both marker arrays stay null until assigned.
        /// </summary>
        private Ellipse[] loggerMarkers;

        private Ellipse[] courseMarkers;
        private double savedVerticalOffset;
        private double savedHorizontalOffset;

        private bool isPaused;

        private bool isToolboxVisible;

        private bool followSelectedMarker;

        private bool isAutoSyncEnabled;

        /// <summary>
        /// Stopwatch measures elapsed time monotonically and is not affected by changes to the
        /// system clock, unlike the DateTime field below.
        /// </summary>
        private System.Diagnostics.Stopwatch animationStopwatch;

        private bool isSnapEnabled;

        private bool drawOverlay;

        private int repeatCount;

        private int repeatStep;

        /// <summary>
        /// Until assigned, this holds DateTime.MinValue. Subtracting it from the current time gives
        /// a span of roughly two thousand years, not zero.
        /// </summary>
        private DateTime lastRepeatAccelerationTime;

        private bool isRefreshingProjectUi;

        private bool isSyncingSlider;

        private UltraGauge.Help.HowToWizard howToWizard;

        private bool isStatusVisible;

        private System.Windows.Threading.DispatcherTimer animationTimer;
        private int selectedAnalysisIndex;
        private bool isAnalysisInitialized;

        private List<UltraGaugeWindow.AnalysisTabInfo> analysisTabs;

        /// <summary>
        /// Whether or not we're adding to the action stack.
        /// </summary>
        public static bool inActionStack;

        private Hosting.ExportSettings exportSettings;

        /// <summary>
        /// BackgroundWorker runs DoWork on a thread-pool thread. When the worker is started from
        /// the UI thread, ProgressChanged and RunWorkerCompleted come back on that thread.
        /// </summary>
        private BackgroundWorker backgroundWorker;

        /// <summary>
        /// Keeps track of whether the project is modified or not.
        /// </summary>
        private bool isModified;
    }
}
