/*
 * Keeps the program's settings in one shared object, which the static constructor creates and
 * Instance() returns. The constructor fills every field with built-in defaults. Callers then set
 * the root and projects directories. LoadSettings reads an XML settings file under the projects
 * root, and falls back to LoadDefaults when that file is absent or any step of reading it fails.
 * Both routes end in LoadFilterSettings, which keeps the root node of a second XML file whose name
 * includes the version string; the three filter-node methods query that node. SaveSettings writes
 * the same fields and nested objects back as a new XML document, so the load and save code must
 * stay in step.
 */
using GaugeLayoutSettings;

using AlmeVo;

using ComponentModels;

using FontModels;

using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Xml.XPath;

using WindowLayoutModels;

using UltraGauge;

using ProjectWindow;

namespace Configuration
{
    /// <summary>
    /// Settings store with a private constructor, so the static field below holds the only
    /// instance. The nested settings objects and window layouts are created once in the constructor
    /// and never reassigned. LoadFromXml, Reset and SaveToXml therefore always act on the same
    /// objects for the life of the process.
    /// </summary>
    internal class LayoutSettings
    {
        private const string XDataExePath = "xdata\\xdata.exe";
        private const string FfmpegExePath = "FFmpeg\\ffmpeg.exe";
        private const string WebsiteUrl = "http://www.product.example";
        private const string PartnerWebsiteUrl = "http://www.partner.example/product";
        private const string ProjectsFolderName = "LanvaVan Projects";
        public const string TemplatesFolderName = "Templates";
        public const string SettingsFilePath = "Settings\\Settings.xml";
        private const string FilterSettingsFilePrefix = "Settings\\FilterSettings";
        private const string DataTypesFilePath = "Settings\\DataTypes.xml";
        public const string CustomDataTypesFilePath = "Settings\\CustomDataTypes.xml";
        private const string TempFolderName = "LanvaVanTemp";
        /// <summary>
        /// Start value for settingsVersion. LoadSettings also passes it as the fallback argument
        /// when it reads the version attribute.
        /// </summary>
        private const int SettingsVersion = 1;
        /// <summary>
        /// Start value for filterSettingsVersion. LoadFilterSettings also passes it as the fallback
        /// argument when it reads the filter file's version.
        /// </summary>
        private const int FilterSettingsVersion = 1;
        private const string SettingsNodeName = "Settings";
        private const string VersionAttributeName = "version";
        private const string ProjectsDirNodeName = "ProjectsDir";
        private const string DebugSettingsNodeName = "DebugSettings";
        private const string DataLoggerSettingsNodeName = "DataLoggerSettings";
        private const string DebugWriteGraphFilesAttributeName = "DebugWriteGraphFiles";
        private const string DalteNoGpsDataOffsetAttributeName = "dalteNoGPSDataOffset";
        private const string VideoProfileVersionAttributeName = "VideoProfileVersion";
        /// <summary>
        /// Used in three places: the constructor, as the fallback argument when LoadSettings reads
        /// the offset, and LoadDefaults. All three therefore start from -0.4.
        /// </summary>
        private const double DefaultGpsDataOffset = -0.4;
        private const string DefaultVideoProfileVersion = "8.6";
        private const string PromptSettingsNodeName = "PromptSettings";
        private const string ToldUserHowToReEnablePromptsAttributeName = "toldUserHowToReEnablePrompts";
        private const string DisablePromptAttributeName = "disablePrompt";
        private const string PromptAnswerAttributeName = "promptAnswer";
        private const string CopyVideoFilesPromptNodeName = "CopyVideoFilesToProjectPrompt";
        private const string CopyDataFilesPromptNodeName = "CopyDataFilesToProjectPrompt";
        private const string ExtractDalteNoDataPromptNodeName = "ExtractDalteNoDataPrompt";
        private const string ExtractContourGpsDataPromptNodeName = "ExtractContourGPSDataPrompt";
        private const string PropertyWindowName = "PropertyWindow";
        /// <summary>
        /// Default placement for the property window. The constructor passes these five values, in
        /// this order, to its LayoutState. Windows that have only a left and top constant get the
        /// two-argument LayoutState instead.
        /// </summary>
        private const double PropertyWindowLeft = 500d;
        private const double PropertyWindowTop = 0d;
        private const double PropertyWindowWidth = 300d;
        private const double PropertyWindowHeight = 600d;
        private const bool PropertyWindowMaximized = false;
        private const string ColorChooserWindowName = "ColorChooserWindow";
        private const double ColorChooserWindowLeft = 225d;
        private const double ColorChooserWindowTop = 0d;
        private const string FontChooserWindowName = "FontChooserWindow";
        private const double FontChooserWindowLeft = 400d;
        private const double FontChooserWindowTop = 0d;
        private const double FontChooserWindowWidth = 500d;
        private const double FontChooserWindowHeight = 400d;
        private const bool FontChooserWindowMaximized = false;
        private const string AddComponentWindowName = "AddComponentWindow";
        private const double AddComponentWindowLeft = 150d;
        private const double AddComponentWindowTop = 100d;
        private const double AddComponentWindowWidth = 500d;
        private const double AddComponentWindowHeight = 450d;
        private const bool AddComponentWindowMaximized = false;
        private const string GaugeNameWindowName = "GaugeNameWindow";
        private const double GaugeNameWindowLeft = 250d;
        private const double GaugeNameWindowTop = 0d;
        private const double GaugeNameWindowWidth = 300d;
        private const double GaugeNameWindowHeight = 400d;
        private const bool GaugeNameWindowMaximized = false;
        private const string InputNameWindowName = "InputNameWindow";
        private const double InputNameWindowLeft = 250d;
        private const double InputNameWindowTop = 100d;
        private const string ProgressWindowName = "ProgressWindow";
        private const double ProgressWindowLeft = 250d;
        private const double ProgressWindowTop = 200d;
        private const double ProgressWindowWidth = 300d;
        private const double ProgressWindowHeight = 125d;
        private const bool ProgressWindowMaximized = false;
        private const string GaugeInputWindowName = "GaugeInputWindow";
        private const double GaugeInputWindowLeft = 100d;
        private const double GaugeInputWindowTop = 0d;
        private const double GaugeInputWindowWidth = 400d;
        private const double GaugeInputWindowHeight = 400d;
        private const bool GaugeInputWindowMaximized = false;
        private const string TitleWindowName = "TitleWindow";
        private const double TitleWindowLeft = 300d;
        private const double TitleWindowTop = 0d;
        private const double TitleWindowWidth = 500d;
        private const double TitleWindowHeight = 350d;
        private const bool TitleWindowMaximized = false;
        private const string DataLoggerWindowName = "DataLoggerWindow";
        private const double DataLoggerWindowLeft = 200d;
        private const double DataLoggerWindowTop = 100d;
        private const string VideoProfileWindowName = "VideoProfileWindow";
        private const double VideoProfileWindowLeft = 100d;
        private const double VideoProfileWindowTop = 100d;
        private const string SplitWindowName = "SplitWindow";
        private const double SplitWindowLeft = 200d;
        private const double SplitWindowTop = 100d;
        private const string CreateVideoWindowName = "CreateVideoWindow";
        private const double CreateVideoWindowLeft = 200d;
        private const double CreateVideoWindowTop = 100d;
        private const string AnalogStepWindowName = "AnalogStepSettingsWindow";
        private const double AnalogStepWindowLeft = 250d;
        private const double AnalogStepWindowTop = 100d;
        private const string CalculatorChooserWindowName = "CalculatorChooserWindow";
        private const double CalculatorChooserWindowLeft = 150d;
        private const double CalculatorChooserWindowTop = 100d;
        private const double CalculatorChooserWindowWidth = 500d;
        private const double CalculatorChooserWindowHeight = 450d;
        private const bool CalculatorChooserWindowMaximized = false;
        private const string DataCategoryWindowName = "DataCategoryOrTypeNameWindow";
        private const double DataCategoryWindowLeft = 150d;
        private const double DataCategoryWindowTop = 100d;
        private const string DataColumnMappingWindowName = "DataColumnMappingWindow";
        private const double DataColumnMappingWindowLeft = 150d;
        private const double DataColumnMappingWindowTop = 100d;
        private const string DataProfileNameWindowName = "DataProfileNameWindow";
        private const double DataProfileNameWindowLeft = 250d;
        private const double DataProfileNameWindowTop = 0d;
        private const double DataProfileNameWindowWidth = 300d;
        private const double DataProfileNameWindowHeight = 400d;
        private const bool DataProfileNameWindowMaximized = false;
        private const string DataTypesWindowName = "DataTypesWindow";
        private const double DataTypesWindowLeft = 150d;
        private const double DataTypesWindowTop = 0d;
        private const double DataTypesWindowWidth = 500d;
        private const double DataTypesWindowHeight = 400d;
        private const bool DataTypesWindowMaximized = false;
        private const string DataViewerWindowName = "DataViewerWindow";
        private const double DataViewerWindowLeft = 0d;
        private const double DataViewerWindowTop = 0d;
        private const double DataViewerWindowWidth = 800d;
        private const double DataViewerWindowHeight = 600d;
        /// <summary>
        /// The only five-argument layout that starts maximized; every other one passes false.
        /// </summary>
        private const bool DataViewerWindowMaximized = true;
        private const string FileLineMatcherWindowName = "FileLineMatcherWindow";
        private const double FileLineMatcherWindowLeft = 100d;
        private const double FileLineMatcherWindowTop = 100d;
        private const string DataSettingsWindowName = "DataSettingsWindow";
        private const double DataSettingsWindowLeft = 100d;
        private const double DataSettingsWindowTop = 100d;
        private const string FiltersNodeName = "Filters";
        private const string DeMuxerFiltersNodeName = "DeMuxerFilters";
        private const string VideoDecoderFiltersNodeName = "VideoDecoderFilters";
        private const string AudioDecoderFiltersNodeName = "AudioDecoderFilters";
        private const string DeMuxerFilterNodeName = "DeMuxerFilter";
        private const string VideoDecoderFilterNodeName = "VideoDecoderFilter";
        private const string AudioDecoderFilterNodeName = "AudioDecoderFilter";
        public const double GraphMinimum = -1000d;
        public const double GraphMaximum = 5000d;
        public const double DefaultZoom = 1d;
        public const double ZoomMaximum = 5000d;
        public const double ZoomMinimum = 0d;
        public const double DefaultOpacity = 1d;
        /// <summary>
        /// Assigned once by the static constructor. The runtime runs that constructor before any
        /// static member is first used, so Instance() does not return an unassigned field.
        /// </summary>
        private static readonly LayoutSettings instance;
        /// <summary>
        /// Starts at SettingsVersion and is replaced by the attribute LoadSettings reads.
        /// SaveSettings writes this field back, so a loaded file keeps its own number. LoadDefaults
        /// does not touch it.
        /// </summary>
        private int settingsVersion;
        /// <summary>
        /// Replaced by the version attribute that LoadFilterSettings reads from the filter file.
        /// </summary>
        private int filterSettingsVersion;
        /// <summary>
        /// Null until SetRootDirectory runs. settingsDirectory and ffMpegPath are derived from it
        /// only in that setter.
        /// </summary>
        private string rootDirectory;
        private string settingsDirectory;
        private string ffMpegPath;
        /// <summary>
        /// Null until SetProjectsRootDirectory runs. LoadSettings, SaveSettings, LoadFilterSettings
        /// and the path methods all combine it with a file name, and Path.Combine throws
        /// ArgumentNullException on a null part. It must therefore be set before any of them is
        /// called.
        /// </summary>
        private string projectsRootDirectory;
        /// <summary>
        /// Fixed at construction; no setter changes it.
        /// </summary>
        private string tempDirectory;
        /// <summary>
        /// Null until LoadSettings, LoadDefaults or SetDocumentsFolder assigns it.
        /// </summary>
        private string documentsFolder;
        /// <summary>
        /// Derived from the projects root in SetProjectsRootDirectory, but can be overridden
        /// through SetProjectSettingsPath.
        /// </summary>
        private string projectSettingsPath;
        private bool dalteNoDataEnabled;
        private double gpsDataOffset;
        /// <summary>
        /// Never read from a file. The constructor, LoadSettings and LoadDefaults each assign it
        /// from StringTable, and LoadFilterSettings builds it into the filter file name.
        /// </summary>
        private string versionString;
        /// <summary>
        /// The debug, data logger and prompt flags are read only when the settings file has a debug
        /// section; otherwise they keep their current values. SaveSettings writes all of them on
        /// every save.
        /// </summary>
        private bool debugSettingsEnabled;
        private bool dataLoggerEnabled;
        private bool dataLoggerWriteGraphFiles;
        private bool promptCopyVideoFiles;
        private bool promptCopyDataFiles;
        private bool promptExtractDalteNoData;
        private bool promptExtractContourGpsData;
        private bool promptDisabled;
        private bool promptAnswer;
        /// <summary>
        /// Nested settings objects. Each one reads its own data from the settings node on load and
        /// appends its own elements to the settings element on save.
        /// </summary>
        private WindowLayoutSettings mainWindowSettings;
        private ComponentModel2 componentSettings;
        private ProjectWindowState projectWindowState;
        private FontModel fontSettings;
        /// <summary>
        /// One LayoutState per window, seeded in the constructor from the constants above. Each is
        /// loaded, saved and reset under its own name string.
        /// </summary>
        private LayoutState propertyWindowLayout;
        private LayoutState colorChooserLayout;
        private LayoutState fontChooserLayout;
        private LayoutState addComponentLayout;
        private LayoutState gaugeNameLayout;
        private LayoutState inputNameLayout;
        private LayoutState progressLayout;
        private LayoutState gaugeInputLayout;
        private LayoutState titleLayout;
        private LayoutState dataLoggerLayout;
        private LayoutState videoProfileLayout;
        private LayoutState splitLayout;
        private LayoutState createVideoLayout;
        private LayoutState analogStepLayout;
        private LayoutState calculatorChooserLayout;
        private LayoutState dataCategoryLayout;
        private LayoutState dataColumnMappingLayout;
        private LayoutState dataProfileNameLayout;
        private LayoutState dataTypesLayout;
        private LayoutState dataViewerLayout;
        private LayoutState fileLineMatcherLayout;
        private LayoutState dataSettingsLayout;
        /// <summary>
        /// Root node of the filter file, kept after the file has been read. XPathDocument holds the
        /// whole file in memory, so the node stays usable after the reader is disposed. It is null
        /// until LoadFilterSettings succeeds.
        /// </summary>
        private XPathNavigator filterSettingsNode;
        /// <summary>
        /// Returns the shared object. No lazy creation or locking is needed here, because the
        /// static constructor has already built the instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public static LayoutSettings Instance()
        {
            return instance;
        }

        /// <summary>
        /// Sets defaults only and touches no settings files. Apart from the temp folder, every
        /// directory stays null until its setter is called, so the object is usable for paths only
        /// after SetRootDirectory and SetProjectsRootDirectory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private LayoutSettings()
        {
            settingsVersion = SettingsVersion;
            filterSettingsVersion = FilterSettingsVersion;
            gpsDataOffset = DefaultGpsDataOffset;
            // LoadSettings and LoadDefaults assign this field again before they locate the filter
            // file.
            versionString = StringTable.StringTable.Get(149162);
            // These four flags start true. The other bool fields keep the language default of
            // false until a load sets them.
            dataLoggerWriteGraphFiles = true;
            promptCopyDataFiles = true;
            promptExtractContourGpsData = true;
            promptAnswer = true;
            mainWindowSettings = new WindowLayoutSettings();
            componentSettings = new ComponentModel2();
            projectWindowState = new ProjectWindowState();
            fontSettings = new FontModel();
            // Built once from the user's temp path. The folder itself is not created here.
            tempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), StringTable.StringTable.Get(149172));
            // Windows with size data get left, top, width, height and a maximized flag. The
            // two-argument layouts below get only a position.
            propertyWindowLayout = new LayoutState(PropertyWindowLeft, PropertyWindowTop, PropertyWindowWidth, PropertyWindowHeight, PropertyWindowMaximized);
            colorChooserLayout = new LayoutState(ColorChooserWindowLeft, ColorChooserWindowTop);
            fontChooserLayout = new LayoutState(FontChooserWindowLeft, FontChooserWindowTop, FontChooserWindowWidth, FontChooserWindowHeight, FontChooserWindowMaximized);
            addComponentLayout = new LayoutState(AddComponentWindowLeft, AddComponentWindowTop, AddComponentWindowWidth, AddComponentWindowHeight, AddComponentWindowMaximized);
            gaugeNameLayout = new LayoutState(GaugeNameWindowLeft, GaugeNameWindowTop, GaugeNameWindowWidth, GaugeNameWindowHeight, GaugeNameWindowMaximized);
            inputNameLayout = new LayoutState(InputNameWindowLeft, InputNameWindowTop);
            progressLayout = new LayoutState(ProgressWindowLeft, ProgressWindowTop, ProgressWindowWidth, ProgressWindowHeight, ProgressWindowMaximized);
            gaugeInputLayout = new LayoutState(GaugeInputWindowLeft, GaugeInputWindowTop, GaugeInputWindowWidth, GaugeInputWindowHeight, GaugeInputWindowMaximized);
            titleLayout = new LayoutState(TitleWindowLeft, TitleWindowTop, TitleWindowWidth, TitleWindowHeight, TitleWindowMaximized);
            dataLoggerLayout = new LayoutState(DataLoggerWindowLeft, DataLoggerWindowTop);
            videoProfileLayout = new LayoutState(VideoProfileWindowLeft, VideoProfileWindowTop);
            splitLayout = new LayoutState(SplitWindowLeft, SplitWindowTop);
            createVideoLayout = new LayoutState(CreateVideoWindowLeft, CreateVideoWindowTop);
            analogStepLayout = new LayoutState(AnalogStepWindowLeft, AnalogStepWindowTop);
            calculatorChooserLayout = new LayoutState(CalculatorChooserWindowLeft, CalculatorChooserWindowTop, CalculatorChooserWindowWidth, CalculatorChooserWindowHeight, CalculatorChooserWindowMaximized);
            dataCategoryLayout = new LayoutState(DataCategoryWindowLeft, DataCategoryWindowTop);
            dataColumnMappingLayout = new LayoutState(DataColumnMappingWindowLeft, DataColumnMappingWindowTop);
            dataProfileNameLayout = new LayoutState(DataProfileNameWindowLeft, DataProfileNameWindowTop, DataProfileNameWindowWidth, DataProfileNameWindowHeight, DataProfileNameWindowMaximized);
            dataTypesLayout = new LayoutState(DataTypesWindowLeft, DataTypesWindowTop, DataTypesWindowWidth, DataTypesWindowHeight, DataTypesWindowMaximized);
            dataViewerLayout = new LayoutState(DataViewerWindowLeft, DataViewerWindowTop, DataViewerWindowWidth, DataViewerWindowHeight, DataViewerWindowMaximized);
            fileLineMatcherLayout = new LayoutState(FileLineMatcherWindowLeft, FileLineMatcherWindowTop);
            dataSettingsLayout = new LayoutState(DataSettingsWindowLeft, DataSettingsWindowTop);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadSettings()
        {
            // All reading happens inside one try block. Any exception from file access, XML
            // parsing or a nested LoadFromXml call lands in the catch, which reports it and
            // switches to defaults.
            try
            {
                // The path is rooted at ProjectsRootDirectory, so SetProjectsRootDirectory must be
                // called before this method.
                System.IO.FileInfo settingsFile = new System.IO.FileInfo(System.IO.Path.Combine(ProjectsRootDirectory(), StringTable.StringTable.Get(149200)));
                // A missing file is treated as a first run. Defaults, including the filter file,
                // are loaded and no message is shown.
                if (!settingsFile.Exists)
                {
                    LoadDefaults();
                    return;
                }
                System.Xml.XPath.XPathDocument document;
                // DTD processing is set to Ignore and no resolver is supplied, so the reader skips
                // any DOCTYPE and does not fetch external resources the file names.
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(settingsFile.FullName, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null }))
                {
                    // The document is built completely inside the using block. Only the in-memory
                    // copy is used after the reader closes.
                    document = new System.Xml.XPath.XPathDocument(reader);
                }
                System.Xml.XPath.XPathNavigator navigator = document.CreateNavigator();
                // Every later lookup is relative to this node, and the nested objects receive it
                // as well.
                System.Xml.XPath.XPathNavigator settingsNode = XMLTools.GetRequiredSingleNode(navigator, StringTable.StringTable.Get(149246));
                // SettingsVersion is the fallback argument here; whatever comes back replaces the
                // field.
                settingsVersion = XMLTools.GetInt32Attribute(settingsNode, StringTable.StringTable.Get(149266), SettingsVersion).Value;
                // The documents folder is optional in the file.
                System.Xml.XPath.XPathNavigator documentsFolderNode = settingsNode.SelectSingleNode(StringTable.StringTable.Get(149284));
                if (documentsFolderNode == null)
                {
                    // With no stored value, the path is built the same way LoadDefaults builds it:
                    // a named subfolder under the user's Personal (Documents) folder.
                    documentsFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringTable.StringTable.Get(149310));
                }
                else
                {
                    // The node's text is used as it is. An empty element gives an empty string,
                    // not the default folder.
                    documentsFolder = documentsFolderNode.Value;
                }
                // An absent element turns the feature off. When the element is present, its
                // attribute is read with false as the fallback argument.
                System.Xml.XPath.XPathNavigator dalteNoNode = settingsNode.SelectSingleNode(StringTable.StringTable.Get(149348));
                if (dalteNoNode == null)
                {
                    dalteNoDataEnabled = false;
                }
                else
                {
                    dalteNoDataEnabled = XMLTools.GetBoolAttribute(dalteNoNode, StringTable.StringTable.Get(149378), false).Value;
                }
                // The offset is an attribute of the settings element itself, not a child node, and
                // DefaultGpsDataOffset is the fallback argument.
                gpsDataOffset = XMLTools.GetDoubleAttribute(settingsNode, StringTable.StringTable.Get(149422), DefaultGpsDataOffset).Value;
                // Set from StringTable rather than from the file. The filter file name built later
                // therefore depends on the program, not on what was saved.
                versionString = StringTable.StringTable.Get(149468);
                System.Xml.XPath.XPathNavigator debugNode = settingsNode.SelectSingleNode(StringTable.StringTable.Get(149478));
                // The whole debug section is optional. When it is absent, the debug, logger and
                // prompt flags keep the values they held before this call.
                if (debugNode != null)
                {
                    // Inside the section, the child nodes and their attributes are read with the
                    // required-attribute helper. Any exception it raises goes to the catch below.
                    debugSettingsEnabled = XMLTools.GetRequiredBoolAttribute(debugNode, StringTable.StringTable.Get(149510));
                    System.Xml.XPath.XPathNavigator dataLoggerNode = debugNode.SelectSingleNode(StringTable.StringTable.Get(149570));
                    dataLoggerEnabled = XMLTools.GetRequiredBoolAttribute(dataLoggerNode, StringTable.StringTable.Get(149632));
                    dataLoggerWriteGraphFiles = XMLTools.GetRequiredBoolAttribute(dataLoggerNode, StringTable.StringTable.Get(149662));
                    System.Xml.XPath.XPathNavigator copyPromptsNode = debugNode.SelectSingleNode(StringTable.StringTable.Get(149690));
                    promptCopyVideoFiles = XMLTools.GetRequiredBoolAttribute(copyPromptsNode, StringTable.StringTable.Get(149750));
                    promptCopyDataFiles = XMLTools.GetRequiredBoolAttribute(copyPromptsNode, StringTable.StringTable.Get(149780));
                    System.Xml.XPath.XPathNavigator extractPromptsNode = debugNode.SelectSingleNode(StringTable.StringTable.Get(149808));
                    promptExtractDalteNoData = XMLTools.GetRequiredBoolAttribute(extractPromptsNode, StringTable.StringTable.Get(149862));
                    promptExtractContourGpsData = XMLTools.GetRequiredBoolAttribute(extractPromptsNode, StringTable.StringTable.Get(149892));
                    System.Xml.XPath.XPathNavigator promptNode = debugNode.SelectSingleNode(StringTable.StringTable.Get(149920));
                    // Only the prompt node is optional inside the debug section. Without it,
                    // prompts are enabled and the answer is true, the same as the constructor
                    // defaults.
                    if (promptNode != null)
                    {
                        promptDisabled = XMLTools.GetRequiredBoolAttribute(promptNode, StringTable.StringTable.Get(149978));
                        promptAnswer = XMLTools.GetRequiredBoolAttribute(promptNode, StringTable.StringTable.Get(150008));
                    }
                    else
                    {
                        promptDisabled = false;
                        promptAnswer = true;
                    }
                }
                // Nested objects parse their own parts of the settings node. This order mirrors
                // the order SaveSettings writes them in.
                mainWindowSettings.LoadFromXml(settingsNode);
                componentSettings.LoadFromXml(settingsNode);
                projectWindowState.LoadFromXml(settingsNode);
                fontSettings.LoadFromXml(settingsNode);
                // Each layout is looked up by its own name string. Keep these names in step with
                // the ones SaveSettings passes to SaveToXml, or a layout would be saved under one
                // name and looked up under another.
                propertyWindowLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150036));
                colorChooserLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150068));
                fontChooserLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150108));
                addComponentLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150146));
                gaugeNameLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150186));
                inputNameLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150220));
                progressLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150254));
                gaugeInputLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150286));
                titleLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150322));
                dataLoggerLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150348));
                videoProfileLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150384));
                splitLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150424));
                createVideoLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150450));
                analogStepLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150488));
                calculatorChooserLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150540));
                dataCategoryLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150590));
                dataColumnMappingLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150650));
                dataProfileNameLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150700));
                dataTypesLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150746));
                dataViewerLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150780));
                fileLineMatcherLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150816));
                dataSettingsLayout.LoadFromXml(settingsNode, StringTable.StringTable.Get(150862));
                // Loaded last, after versionString has been set above. An exception here, such as
                // one for a missing filter file, also goes to the catch.
                LoadFilterSettings();
            }
            catch (System.Exception ex)
            {
                // The full exception text, including its stack, goes to the trace listeners; the
                // user sees only a fixed message.
                System.Diagnostics.Trace.WriteLine(StringTable.StringTable.Get(150902) + ex);
                System.Windows.MessageBox.Show(StringTable.StringTable.Get(150982));
                // LoadDefaults resets the paths, the offset, the version string, the nested
                // objects and the layouts. It does not reset settingsVersion, the dalteNo flag or
                // the debug and prompt flags, so any of those read before the failure are kept. It
                // also reloads the filter file, and an exception from that call is not caught
                // here.
                LoadDefaults();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveSettings()
        {
            // Builds a new document from the in-memory state on every call. Nothing from the file
            // on disk survives unless it was loaded into these fields or nested objects first.
            try
            {
                System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                // The settings element is the document root, and every other value is placed under
                // it to match what LoadSettings reads.
                System.Xml.XmlElement settingsElement = XMLTools.AddSubNode(document, document, StringTable.StringTable.Get(151116));
                XMLTools.AddAttribute(document, settingsElement, StringTable.StringTable.Get(151136), settingsVersion);
                System.Xml.XmlElement documentsFolderElement = XMLTools.AddSubNode(document, settingsElement, StringTable.StringTable.Get(151154));
                // The documents folder is written as element text, which is where LoadSettings
                // reads it from.
                XMLTools.AddNodeText(document, documentsFolderElement, documentsFolder);
                System.Xml.XmlElement dalteNoElement = XMLTools.AddSubNode(document, settingsElement, StringTable.StringTable.Get(151180));
                XMLTools.AddAttribute(document, dalteNoElement, StringTable.StringTable.Get(151210), dalteNoDataEnabled);
                // Written on the root element as an attribute, matching the read in LoadSettings.
                XMLTools.AddAttribute(document, settingsElement, StringTable.StringTable.Get(151254), gpsDataOffset);
                // The debug section and its data logger, copy, extract and prompt children are
                // written here together. A later load therefore takes the debug branch and finds
                // the optional prompt node.
                System.Xml.XmlElement debugElement = XMLTools.AddSubNode(document, settingsElement, StringTable.StringTable.Get(151300));
                if (debugElement != null)
                {
                    XMLTools.AddAttribute(document, debugElement, StringTable.StringTable.Get(151332), debugSettingsEnabled);
                    System.Xml.XmlElement dataLoggerElement = XMLTools.AddSubNode(document, debugElement, StringTable.StringTable.Get(151392));
                    XMLTools.AddAttribute(document, dataLoggerElement, StringTable.StringTable.Get(151454), dataLoggerEnabled);
                    XMLTools.AddAttribute(document, dataLoggerElement, StringTable.StringTable.Get(151484), dataLoggerWriteGraphFiles);
                    System.Xml.XmlElement copyPromptsElement = XMLTools.AddSubNode(document, debugElement, StringTable.StringTable.Get(151512));
                    XMLTools.AddAttribute(document, copyPromptsElement, StringTable.StringTable.Get(151572), promptCopyVideoFiles);
                    XMLTools.AddAttribute(document, copyPromptsElement, StringTable.StringTable.Get(151602), promptCopyDataFiles);
                    System.Xml.XmlElement extractPromptsElement = XMLTools.AddSubNode(document, debugElement, StringTable.StringTable.Get(151630));
                    XMLTools.AddAttribute(document, extractPromptsElement, StringTable.StringTable.Get(151684), promptExtractDalteNoData);
                    XMLTools.AddAttribute(document, extractPromptsElement, StringTable.StringTable.Get(151714), promptExtractContourGpsData);
                    System.Xml.XmlElement promptElement = XMLTools.AddSubNode(document, debugElement, StringTable.StringTable.Get(151742));
                    XMLTools.AddAttribute(document, promptElement, StringTable.StringTable.Get(151800), promptDisabled);
                    XMLTools.AddAttribute(document, promptElement, StringTable.StringTable.Get(151830), promptAnswer);
                }
                // Nested objects and layouts append their own elements under the settings element,
                // in the same order LoadSettings reads them.
                mainWindowSettings.SaveToXml(document, settingsElement);
                componentSettings.SaveToXml(document, settingsElement);
                projectWindowState.SaveToXml(document, settingsElement);
                fontSettings.SaveToXml(document, settingsElement);
                // Each layout is written under its own name string, which must match the one
                // LoadSettings uses for the same window.
                propertyWindowLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(151858));
                colorChooserLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(151890));
                fontChooserLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(151930));
                addComponentLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(151968));
                gaugeNameLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152008));
                inputNameLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152042));
                progressLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152076));
                gaugeInputLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152108));
                titleLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152144));
                dataLoggerLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152170));
                videoProfileLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152206));
                splitLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152246));
                createVideoLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152272));
                analogStepLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152310));
                calculatorChooserLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152362));
                dataCategoryLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152412));
                dataColumnMappingLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152472));
                dataProfileNameLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152522));
                dataTypesLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152568));
                dataViewerLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152602));
                fileLineMatcherLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152638));
                dataSettingsLayout.SaveToXml(document, settingsElement, StringTable.StringTable.Get(152684));
                // Save writes the whole document in one call, after every part has been built. An
                // exception while the document is being built leaves the existing file as it was.
                document.Save(System.IO.Path.Combine(ProjectsRootDirectory(), StringTable.StringTable.Get(152724)));
            }
            catch (System.Exception ex)
            {
                // Failures are reported and logged but not rethrown, so callers get no signal that
                // the save did not happen.
                System.Windows.MessageBox.Show(StringTable.StringTable.Get(152770));
                // The target path is rebuilt for the log message. This line records only the
                // exception message; the stack trace is written on the next line.
                System.Diagnostics.Trace.WriteLine(StringTable.StringTable.Get(152842) + System.IO.Path.Combine(ProjectsRootDirectory(), StringTable.StringTable.Get(152886)) + StringTable.StringTable.Get(152932) + ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces an out-of-range value with the default rather than moving it to the nearest
        /// bound. For example, with min -1000, max 5000 and default 1, a value of 6000 becomes 1,
        /// not 5000. NaN and both infinities are also replaced, and values equal to a bound are
        /// kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClampDouble(ref double value, double min, double max, double defaultValue)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value < min || value > max)
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Applies the same rule to integers, without NaN checks because an int cannot hold NaN.
        /// For example, with min 0, max 10 and default 5, -3 becomes 5 and 10 stays 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClampInt(ref int value, int min, int max, int defaultValue)
        {
            if (value < min || value > max)
            {
                value = defaultValue;
            }
        }

        /// <summary>
        /// Returns value0's share of value0 + value1. It falls back to currentValue when either
        /// input is NaN or infinite, or when both are zero. For example, value0 3 and value1 1 give
        /// 3 / 4 = 0.75.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeFraction(double currentValue, double value0, double value1)
        {
            if (double.IsNaN(value0) || double.IsInfinity(value0) || double.IsNaN(value1) || double.IsInfinity(value1) || (value0 == 0d && value1 == 0d))
            {
                return currentValue;
            }
            // A zero value0 with a nonzero value1 skips the division and returns 0. For example,
            // value0 0 and value1 4 give 0.
            if (value0 != 0d)
            {
                return value0 / (value0 + value1);
            }
            return 0d;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadFilterSettings()
        {
            // The file name is a prefix, then the version string, then a suffix, so it changes
            // whenever versionString does. Both callers set versionString before calling here.
            // Instance() is this same object, because only one instance is ever created.
            string fileName = StringTable.StringTable.Get(152938) + Instance().versionString + StringTable.StringTable.Get(152990);
            System.IO.FileInfo filterFile = new System.IO.FileInfo(System.IO.Path.Combine(ProjectsRootDirectory(), fileName));
            // Unlike the main settings file, a missing filter file has no default. The method
            // throws an exception naming the file, and the caller must handle it.
            if (!filterFile.Exists)
            {
                throw new System.Exception(StringTable.StringTable.Get(153002) + fileName);
            }
            System.Xml.XPath.XPathDocument document;
            // Uses the same reader settings as LoadSettings: DTDs are ignored and no resolver is
            // set.
            using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filterFile.FullName, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null }))
            {
                document = new System.Xml.XPath.XPathDocument(reader);
            }
            System.Xml.XPath.XPathNavigator navigator = document.CreateNavigator();
            // The node is kept in a field, so the filter queries below use this document until the
            // next load replaces it.
            filterSettingsNode = XMLTools.GetRequiredSingleNode(navigator, StringTable.StringTable.Get(153078));
            // FilterSettingsVersion is the fallback argument for the version read from the filter
            // root.
            filterSettingsVersion = XMLTools.GetInt32Attribute(filterSettingsNode, StringTable.StringTable.Get(153096), FilterSettingsVersion).Value;
        }

        /// <summary>
        /// Restores the default documents folder, offset and version string, resets every nested
        /// object and window layout, then loads the filter file. settingsVersion, the dalteNo flag
        /// and the debug and prompt flags are left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadDefaults()
        {
            // Built the same way LoadSettings builds the folder when the file has no stored value.
            documentsFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringTable.StringTable.Get(153114));
            gpsDataOffset = DefaultGpsDataOffset;
            versionString = StringTable.StringTable.Get(153152);
            mainWindowSettings.ResetToDefaults();
            componentSettings.Reset();
            projectWindowState.Reset();
            fontSettings.Reset();
            propertyWindowLayout.Reset();
            colorChooserLayout.Reset();
            fontChooserLayout.Reset();
            addComponentLayout.Reset();
            gaugeNameLayout.Reset();
            inputNameLayout.Reset();
            progressLayout.Reset();
            gaugeInputLayout.Reset();
            titleLayout.Reset();
            dataLoggerLayout.Reset();
            videoProfileLayout.Reset();
            splitLayout.Reset();
            createVideoLayout.Reset();
            analogStepLayout.Reset();
            calculatorChooserLayout.Reset();
            dataCategoryLayout.Reset();
            dataColumnMappingLayout.Reset();
            dataProfileNameLayout.Reset();
            dataTypesLayout.Reset();
            dataViewerLayout.Reset();
            fileLineMatcherLayout.Reset();
            dataSettingsLayout.Reset();
            // Called last because the filter file name depends on versionString, which is set
            // above. A missing filter file makes this method throw to its caller.
            LoadFilterSettings();
        }

        /// <summary>
        /// Looked up from StringTable on every call rather than stored in a field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string Caption()
        {
            return StringTable.StringTable.Get(153162);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string RootDirectory()
        {
            return rootDirectory;
        }

        /// <summary>
        /// The only place the settings directory and FFmpeg path are computed, so both follow a new
        /// root at once. A null value is first stored in rootDirectory; Path.Combine then throws,
        /// leaving the two derived paths at their previous values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetRootDirectory(string value)
        {
            rootDirectory = value;
            settingsDirectory = System.IO.Path.Combine(rootDirectory, StringTable.StringTable.Get(153212));
            ffMpegPath = System.IO.Path.Combine(rootDirectory, StringTable.StringTable.Get(153246));
        }

        /// <summary>
        /// Null until SetRootDirectory has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string SettingsDirectory()
        {
            return settingsDirectory;
        }

        /// <summary>
        /// Null until SetRootDirectory has run; it is rebuilt each time the root changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string FFMpegPath()
        {
            return ffMpegPath;
        }

        /// <summary>
        /// Read by LoadSettings, SaveSettings and LoadFilterSettings to locate their files.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string ProjectsRootDirectory()
        {
            return projectsRootDirectory;
        }

        /// <summary>
        /// Also recomputes projectSettingsPath from the new root, which discards any value set
        /// earlier through SetProjectSettingsPath.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetProjectsRootDirectory(string value)
        {
            projectsRootDirectory = value;
            projectSettingsPath = System.IO.Path.Combine(projectsRootDirectory, StringTable.StringTable.Get(153284));
        }

        /// <summary>
        /// Computed on each call, so it follows later changes to the projects root. It throws while
        /// the root is still null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string ProjectFilePath()
        {
            return System.IO.Path.Combine(projectsRootDirectory, StringTable.StringTable.Get(153306));
        }

        /// <summary>
        /// Like ProjectFilePath, it is rebuilt on every call from the current projects root.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string CustomDataTypesPath()
        {
            return System.IO.Path.Combine(projectsRootDirectory, StringTable.StringTable.Get(153354));
        }

        /// <summary>
        /// Set once in the constructor from the user's temp path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string TempDirectory()
        {
            return tempDirectory;
        }

        /// <summary>
        /// Null until LoadSettings, LoadDefaults or SetDocumentsFolder has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string DocumentsFolder()
        {
            return documentsFolder;
        }

        /// <summary>
        /// Stored as given, with no checks. The next SaveSettings writes it to the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDocumentsFolder(string value)
        {
            documentsFolder = value;
        }

        /// <summary>
        /// Loaded as false when the settings file lacks the dalteNo element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool DalteNoDataEnabled()
        {
            return dalteNoDataEnabled;
        }

        /// <summary>
        /// Kept in memory only until the next SaveSettings writes it out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDalteNoDataEnabled(bool value)
        {
            dalteNoDataEnabled = value;
        }

        /// <summary>
        /// There is no setter. The value changes only through LoadSettings and LoadDefaults, and
        /// defaults to -0.4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public double GpsDataOffset()
        {
            return gpsDataOffset;
        }

        /// <summary>
        /// Has no setter; the constructor, LoadSettings and LoadDefaults assign it, and it forms
        /// part of the filter file name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string VersionString()
        {
            return versionString;
        }

        /// <summary>
        /// Derived from the projects root unless overridden.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string ProjectSettingsPath()
        {
            return projectSettingsPath;
        }

        /// <summary>
        /// Overrides the derived path until the next SetProjectsRootDirectory call recomputes it.
        /// SaveSettings does not write this value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetProjectSettingsPath(string value)
        {
            projectSettingsPath = value;
        }

        /// <summary>
        /// The debug, data logger and prompt accessors below read and write plain fields. A change
        /// reaches disk only at the next SaveSettings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool DebugSettingsEnabled()
        {
            return debugSettingsEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDebugSettingsEnabled(bool value)
        {
            debugSettingsEnabled = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool DataLoggerEnabled()
        {
            return dataLoggerEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDataLoggerEnabled(bool value)
        {
            dataLoggerEnabled = value;
        }

        /// <summary>
        /// Starts true in the constructor; without a debug section in the file it stays at whatever
        /// value it already held.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool DataLoggerWriteGraphFiles()
        {
            return dataLoggerWriteGraphFiles;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetDataLoggerWriteGraphFiles(bool value)
        {
            dataLoggerWriteGraphFiles = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool PromptCopyVideoFiles()
        {
            return promptCopyVideoFiles;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPromptCopyVideoFiles(bool value)
        {
            promptCopyVideoFiles = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool PromptCopyDataFiles()
        {
            return promptCopyDataFiles;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPromptCopyDataFiles(bool value)
        {
            promptCopyDataFiles = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool PromptExtractDalteNoData()
        {
            return promptExtractDalteNoData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPromptExtractDalteNoData(bool value)
        {
            promptExtractDalteNoData = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool PromptExtractContourGpsData()
        {
            return promptExtractContourGpsData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPromptExtractContourGpsData(bool value)
        {
            promptExtractContourGpsData = value;
        }

        /// <summary>
        /// Stored in the optional prompt node; a file with a debug section but no prompt node loads
        /// it as false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool PromptDisabled()
        {
            return promptDisabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPromptDisabled(bool value)
        {
            promptDisabled = value;
        }

        /// <summary>
        /// Loaded as true when the prompt node is absent, and starts true in the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public bool PromptAnswer()
        {
            return promptAnswer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetPromptAnswer(bool value)
        {
            promptAnswer = value;
        }

        /// <summary>
        /// Returns the WindowLayoutSettings object that LoadSettings fills with LoadFromXml,
        /// SaveSettings writes with SaveToXml and LoadDefaults resets with ResetToDefaults.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public WindowLayoutSettings ColorChooserSettings()
        {
            return mainWindowSettings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ComponentModel2 ComponentSettings()
        {
            return componentSettings;
        }

        /// <summary>
        /// Returns the ProjectWindowState held by this object, the same one that load, save and
        /// LoadDefaults act on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public ProjectWindowState NameSettings()
        {
            return projectWindowState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public FontModel FontSettings()
        {
            return fontSettings;
        }

        /// <summary>
        /// Each layout accessor returns the LayoutState field the constructor created. Load, save
        /// and reset act on that same field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState PropertyWindowLayout()
        {
            return propertyWindowLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState ColorChooserLayout()
        {
            return colorChooserLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState FontChooserLayout()
        {
            return fontChooserLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState AddComponentLayout()
        {
            return addComponentLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState GaugeNameLayout()
        {
            return gaugeNameLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState InputNameLayout()
        {
            return inputNameLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState ProgressLayout()
        {
            return progressLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState GaugeInputLayout()
        {
            return gaugeInputLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState TitleLayout()
        {
            return titleLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataLoggerLayout()
        {
            return dataLoggerLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState VideoProfileLayout()
        {
            return videoProfileLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState SplitLayout()
        {
            return splitLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState CreateVideoLayout()
        {
            return createVideoLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState AnalogStepLayout()
        {
            return analogStepLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState CalculatorChooserLayout()
        {
            return calculatorChooserLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataCategoryLayout()
        {
            return dataCategoryLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataColumnMappingLayout()
        {
            return dataColumnMappingLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataProfileNameLayout()
        {
            return dataProfileNameLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataTypesLayout()
        {
            return dataTypesLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataViewerLayout()
        {
            return dataViewerLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState FileLineMatcherLayout()
        {
            return fileLineMatcherLayout;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public LayoutState DataSettingsLayout()
        {
            return dataSettingsLayout;
        }

        /// <summary>
        /// Each call runs a new XPath query against the stored filter root and returns an iterator
        /// positioned before the first match. filterSettingsNode is null until a filter file has
        /// been read, so calling this earlier throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public XPathNodeIterator DeMuxerFilterNodes()
        {
            return filterSettingsNode.Select(StringTable.StringTable.Get(153414));
        }

        /// <summary>
        /// Queries the same stored filter root as DeMuxerFilterNodes, with its own path string, and
        /// has the same null precondition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public XPathNodeIterator VideoDecoderFilterNodes()
        {
            return filterSettingsNode.Select(StringTable.StringTable.Get(153474));
        }

        /// <summary>
        /// Queries the same stored filter root with its own path string, so it also needs a
        /// successful LoadFilterSettings first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public XPathNodeIterator AudioDecoderFilterNodes()
        {
            return filterSettingsNode.Select(StringTable.StringTable.Get(153554));
        }

        /// <summary>
        /// Runs once before the class is first used. It only builds the defaults, so reading from
        /// disk waits for an explicit LoadSettings call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LayoutSettings()
        {
            instance = new LayoutSettings();
        }
    }
}
