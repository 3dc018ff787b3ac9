using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using System.Xml.XPath;

namespace UltraGauge
{
    /// <summary>
    /// One data-logger file read through a profile. The profile (XML) says which lines identify the
    /// file (line matchers), which delimiter splits it, which header columns map to which data types
    /// (column mappings) and which derived columns it computes (calculators). The file is text: a
    /// preamble, one header line, then numeric rows; the header is the line before the first line
    /// whose first cell is a number.
    /// DataColumns are the raw file columns (in file order), then the calculator outputs, then the
    /// LAP_RELATED_CALCULATED_DATA_TYPE_NAMES columns.
    /// </summary>
    public class DataProfile : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>Lines at the top of a file that line matchers and the embedded-data keys look at.</summary>
        public const int MATCH_LINE_COUNT = 20;
        /// <summary>Preamble keys of a data file extracted from a video (first cell, value in the second).</summary>
        public const string UNIQUE_ID_KEY = "UniqueID";
        public const string START_TIME_KEY = "StartTime";

        private const double METERS_PER_DEGREE = 111320.0;

        private const string XN_PROFILE = "DataProfile";
        private const string XN_LINE_MATCHERS = "LineMatchers";
        private const string XN_LINE_MATCHER = "LineMatcher";
        private const string XN_COLUMN_MAPPINGS = "ColumnMappings";
        private const string XN_COLUMN_MAPPING = "ColumnMapping";
        private const string XN_CALCULATORS = "Calculators";
        private const string XA_NAME = "name";
        private const string XA_DELIMITER = "delimiter";
        private const string XA_MODE = "mode";
        private const string XA_IGNORE_CASE = "ignoreCase";
        private const string XA_CATEGORY = "category";
        private const string XA_TYPE = "type";

        private const string XA_FILE = "file";
        private const string XA_CURRENT_TIME = "currentTime";
        private const string XA_SYNC_OFFSET = "syncOffset";
        private const string XA_DATA_SYNC_TIME = FileVersions.Names.PROJ_USER_DATA_TRIGGER_TIME;
        private const string XA_MEDIA_SYNC_TIME = FileVersions.Names.PROJ_USER_MEDIA_TRIGGER_TIME;
        private const string XA_CLOSED_COURSE = "closedCourse";
        private const string XA_LAP_START_X = "lapStartX";
        private const string XA_LAP_START_Y = "lapStartY";
        private const string XA_LAP_END_X = "lapEndX";
        private const string XA_LAP_END_Y = "lapEndY";
        private const string XA_LAP_TO_DRAW = "lapToDraw";
        private const string XA_THRESHOLD = "startFinishDistanceThreshold";
        private const string XA_SHOW_THRESHOLD = "showDistanceThreshold";
        private const string XA_IGNORE_FIRST_LAP = "ignoreFirstLap";
        private const string XA_IGNORE_LAST_LAP = "ignoreLastLap";
        private const string XA_LAP_TIME_HOLD = "lapTimeHoldSecs";
        private const string XN_LAP_SPLITS = "LapSplits";
        private const string XN_LAP_SPLIT = "LapSplit";
        private const string XA_NUMBER = "number";
        private const string XA_X = "x";
        private const string XA_Y = "y";

        #endregion

        #region Nested types

        public class DataColumn
        {
            private string name;
            internal DataProfileManager.DataType DataType;
            internal int RawIndex = -1;
            internal Calculator Calculator;
            internal int OutputIndex = -1;
            internal int LapIndex = -1;

            internal DataColumn(string name)
            {
                this.name = name;
            }

            public string Name { get { return name; } }

            public override string ToString()
            {
                return name;
            }
        }

        /// <summary>
        /// A named split point on the course, in GPS world units.
        /// </summary>
        public class SplitElement
        {
            public string Name { get; set; }
            public int Number { get; set; }
            public double X { get; set; }
            public double Y { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        public class StringMatcher
        {
            public enum MatchMode { Contains, Matches }

            private MatchMode mode;
            private bool ignoreCase;
            private string matchString;

            public StringMatcher(MatchMode mode, bool ignoreCase, string matchString)
            {
                this.mode = mode;
                this.ignoreCase = ignoreCase;
                this.matchString = matchString;
            }

            public MatchMode Mode { get { return mode; } }
            public bool IgnoreCase { get { return ignoreCase; } }
            public string MatchString { get { return matchString; } }

            /// <summary>
            /// Contains: the text holds the match string; Matches: the trimmed text is the match string.
            /// </summary>
            public bool IsMatch(string text)
            {
                StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                if (mode == MatchMode.Contains)
                    return text.IndexOf(matchString, comparison) >= 0;
                return string.Equals(text.Trim(), matchString, comparison);
            }

            public override string ToString()
            {
                return (mode == MatchMode.Contains ? "contains \"" : "is \"") + matchString + "\"" + (ignoreCase ? " (any case)" : "");
            }
        }

        /// <summary>
        /// Maps the header columns its matcher matches to a data type.
        /// </summary>
        public class ColumnMapping
        {
            private StringMatcher inputColumnMatcher;
            private DataProfileManager.DataType dataType;

            public ColumnMapping(StringMatcher inputColumnMatcher, DataProfileManager.DataType dataType)
            {
                this.inputColumnMatcher = inputColumnMatcher;
                this.dataType = dataType;
            }

            public StringMatcher InputColumnMatcher { get { return inputColumnMatcher; } }
            public DataProfileManager.DataType DataType { get { return dataType; } }

            public override string ToString()
            {
                return inputColumnMatcher + " -> " + dataType.Category + " / " + dataType.Name;
            }
        }

        #endregion

        #region Fields

        // profile definition
        private string name;
        private char delimiter = ',';
        private List<StringMatcher> lineMatchers = new List<StringMatcher>();
        private List<ColumnMapping> columnMappings = new List<ColumnMapping>();
        private List<Calculator> calculators = new List<Calculator>();

        // data file; rows are shared between copies, as they never change after loading
        private string dataFilename;
        private List<string> columnNames = new List<string>();
        private int rawHeaderCount;
        private List<double[]> rows = new List<double[]>();
        private List<DataColumn> dataColumns = new List<DataColumn>();
        private int timeColumnIndex = -1;
        private int gpsXColumnIndex = -1;
        private int gpsYColumnIndex = -1;
        private int latGColumnIndex = -1;
        private int accelGColumnIndex = -1;

        // time and sync
        private double currentTime;
        private bool currentTimeSet;
        private int currentRow;
        private bool synced;
        private double syncOffset;
        private bool autoSync;

        // embedded telemetry
        private string uniqueID;
        private DateTime? dataStartTime;

        // laps and course
        private List<int> lapOffsets = new List<int>();
        private List<bool> timedLaps = new List<bool>();
        private int[] rowLaps = new int[0];
        private double[] distancesFromStart = new double[0];
        private int lapToDraw;
        private Point lapStart;
        private Point lapEnd;
        private bool closedCourse = true;
        private bool startFinishSetInUI;
        private double startFinishDistanceThreshold = 15.0;
        private bool showDistanceThreshold;
        private bool ignoreFirstLap;
        private bool ignoreLastLap;
        private double lapTimeHoldSecs;
        private ObservableCollection<SplitElement> splits = new ObservableCollection<SplitElement>();

        // GPS extent and metres per GPS unit
        private double minGpsX, maxGpsX, minGpsY, maxGpsY;
        private double scalarX = 1.0, scalarY = 1.0;

        /// <summary>A WPF Brush, kept untyped so this class loads without WPF.</summary>
        private object dataFileTagBrush;

        #endregion

        #region Construction and persistence

        /// <summary>
        /// Loads a profile definition.
        /// </summary>
        public DataProfile(string profileFilePath)
        {
            XPathNavigator root = XMLTools.GetRequiredSingleNode(new XPathDocument(profileFilePath).CreateNavigator(), XN_PROFILE);
            name = XMLTools.GetRequiredStringAttribute(root, XA_NAME);
            delimiter = XMLTools.GetStringAttribute(root, XA_DELIMITER, ",")[0];

            XPathNodeIterator iter = root.Select(XN_LINE_MATCHERS + "/" + XN_LINE_MATCHER);
            while (iter.MoveNext())
                lineMatchers.Add(ReadMatcher(iter.Current));

            iter = root.Select(XN_COLUMN_MAPPINGS + "/" + XN_COLUMN_MAPPING);
            while (iter.MoveNext())
            {
                columnMappings.Add(new ColumnMapping(ReadMatcher(iter.Current),
                    DataProfileManager.Singleton.GetDataType(XMLTools.GetRequiredStringAttribute(iter.Current, XA_CATEGORY),
                        XMLTools.GetRequiredStringAttribute(iter.Current, XA_TYPE))));
            }

            iter = root.Select(XN_CALCULATORS + "/*");
            while (iter.MoveNext())
            {
                Calculator calculator = DataProfileManager.Singleton.CreateCalculator(iter.Current.Name);
                if (calculator == null)
                    throw new Exception("Unknown calculator '" + iter.Current.Name + "' in " + profileFilePath);
                calculator.DeSerialize(iter.Current);
                calculators.Add(calculator);
            }
        }

        /// <summary>
        /// A deep copy: definition and project settings are copied; the loaded rows and the laps found
        /// in them are shared (InitializeLapOffsets makes new laps rather than change them).
        /// </summary>
        public DataProfile(DataProfile source)
        {
            name = source.name;
            delimiter = source.delimiter;
            // Matchers never change, so they are shared.
            lineMatchers = new List<StringMatcher>(source.lineMatchers);
            foreach (ColumnMapping mapping in source.columnMappings)
            {
                columnMappings.Add(new ColumnMapping(mapping.InputColumnMatcher,
                    new DataProfileManager.DataType(mapping.DataType.Category, mapping.DataType.Name, mapping.DataType.IsReadOnly)));
            }
            foreach (Calculator calculator in source.calculators)
                calculators.Add((Calculator)calculator.Clone());

            dataFilename = source.dataFilename;
            columnNames = new List<string>(source.columnNames);
            rawHeaderCount = source.rawHeaderCount;
            rows = source.rows;
            lapOffsets = source.lapOffsets;
            timedLaps = source.timedLaps;
            rowLaps = source.rowLaps;
            distancesFromStart = source.distancesFromStart;
            currentTime = source.currentTime;
            currentTimeSet = source.currentTimeSet;
            synced = source.synced;
            syncOffset = source.syncOffset;
            autoSync = source.autoSync;
            uniqueID = source.uniqueID;
            dataStartTime = source.dataStartTime;
            lapToDraw = source.lapToDraw;
            lapStart = source.lapStart;
            lapEnd = source.lapEnd;
            closedCourse = source.closedCourse;
            startFinishSetInUI = source.startFinishSetInUI;
            startFinishDistanceThreshold = source.startFinishDistanceThreshold;
            showDistanceThreshold = source.showDistanceThreshold;
            ignoreFirstLap = source.ignoreFirstLap;
            ignoreLastLap = source.ignoreLastLap;
            lapTimeHoldSecs = source.lapTimeHoldSecs;
            foreach (SplitElement split in source.splits)
                splits.Add(new SplitElement { Name = split.Name, Number = split.Number, X = split.X, Y = split.Y });
            minGpsX = source.minGpsX;
            maxGpsX = source.maxGpsX;
            minGpsY = source.minGpsY;
            maxGpsY = source.maxGpsY;
            scalarX = source.scalarX;
            scalarY = source.scalarY;
            dataFileTagBrush = source.dataFileTagBrush;

            if (dataFilename != null)
            {
                BuildDataColumns();
                InitializeFromLaps();
                CurrentTime = currentTime;
            }
        }

        private static StringMatcher ReadMatcher(XPathNavigator node)
        {
            return new StringMatcher(
                (StringMatcher.MatchMode)Enum.Parse(typeof(StringMatcher.MatchMode), XMLTools.GetStringAttribute(node, XA_MODE, StringMatcher.MatchMode.Contains.ToString())),
                XMLTools.GetBoolAttribute(node, XA_IGNORE_CASE, false).Value, node.Value);
        }

        private static void WriteMatcher(XmlDocument doc, XmlElement node, StringMatcher matcher)
        {
            XMLTools.AddAttribute(doc, node, XA_MODE, matcher.Mode.ToString());
            XMLTools.AddAttribute(doc, node, XA_IGNORE_CASE, matcher.IgnoreCase);
            XMLTools.AddNodeText(doc, node, matcher.MatchString);
        }

        /// <summary>
        /// Writes the profile definition to &lt;dir&gt;\&lt;Name&gt;.xml.
        /// </summary>
        public void Save(string dir)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = XMLTools.AddSubNode(doc, doc, XN_PROFILE);
            XMLTools.AddAttribute(doc, root, XA_NAME, name);
            XMLTools.AddAttribute(doc, root, XA_DELIMITER, delimiter.ToString());

            XmlElement parent = XMLTools.AddSubNode(doc, root, XN_LINE_MATCHERS);
            foreach (StringMatcher matcher in lineMatchers)
                WriteMatcher(doc, XMLTools.AddSubNode(doc, parent, XN_LINE_MATCHER), matcher);

            parent = XMLTools.AddSubNode(doc, root, XN_COLUMN_MAPPINGS);
            foreach (ColumnMapping mapping in columnMappings)
            {
                XmlElement node = XMLTools.AddSubNode(doc, parent, XN_COLUMN_MAPPING);
                XMLTools.AddAttribute(doc, node, XA_CATEGORY, mapping.DataType.Category);
                XMLTools.AddAttribute(doc, node, XA_TYPE, mapping.DataType.Name);
                WriteMatcher(doc, node, mapping.InputColumnMatcher);
            }

            parent = XMLTools.AddSubNode(doc, root, XN_CALCULATORS);
            foreach (Calculator calculator in calculators)
                calculator.Serialize(doc, XMLTools.AddSubNode(doc, parent, calculator.XmlNodeName));

            Directory.CreateDirectory(dir);
            doc.Save(Path.Combine(dir, name + DataProfileManager.ProfileFileExtension));
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public char Delimiter
        {
            get { return delimiter; }
            set { delimiter = value; }
        }

        public IList<StringMatcher> LineMatchers { get { return lineMatchers; } }
        public IList<ColumnMapping> ColumnMappings { get { return columnMappings; } }
        public IList<Calculator> Calculators { get { return calculators; } }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// True when every line matcher matches one of the lines.
        /// </summary>
        public bool MatchesLines(IList<string> lines)
        {
            foreach (StringMatcher matcher in lineMatchers)
            {
                bool found = false;
                foreach (string line in lines)
                {
                    if (matcher.IsMatch(line))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Drops the column mappings whose data type is not in the catalogue; true when any went.
        /// </summary>
        public bool RemoveMappingsNotIn(IDictionary<string, DataProfileManager.DataCategory> dataTypes)
        {
            return columnMappings.RemoveAll(mapping =>
            {
                DataProfileManager.DataCategory category;
                if (!dataTypes.TryGetValue(mapping.DataType.Category, out category))
                    return true;
                foreach (DataProfileManager.DataType type in category.DataTypes)
                {
                    if (type.IsEqual(mapping.DataType))
                        return false;
                }
                return true;
            }) > 0;
        }

        #endregion

        #region Data file

        public static List<string> ReadFirstLines(string path, int maxLines)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(path))
            {
                string line;
                while (lines.Count < maxLines && (line = reader.ReadLine()) != null)
                    lines.Add(line);
            }
            return lines;
        }

        private string[] SplitLine(string line)
        {
            string[] cells = line.Split(delimiter);
            for (int i = 0; i < cells.Length; i++)
                cells[i] = cells[i].Trim().Trim('"').Trim();
            return cells;
        }

        private static double ParseCell(string cell)
        {
            double value;
            if (double.TryParse(cell, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return double.NaN;
        }

        /// <summary>
        /// Reads the data file through this profile and computes the derived columns.
        /// </summary>
        /// <returns>null on success, else the reason the file could not be read</returns>
        public string OpenDataFile(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);

                int firstDataLine = -1;
                for (int i = 1; i < lines.Length; i++)
                {
                    if (!double.IsNaN(ParseCell(SplitLine(lines[i])[0])))
                    {
                        firstDataLine = i;
                        break;
                    }
                }
                if (firstDataLine < 0)
                    return "No header line followed by numeric rows was found in " + path;

                columnNames = new List<string>(SplitLine(lines[firstDataLine - 1]));
                rawHeaderCount = columnNames.Count;
                rows = new List<double[]>();
                for (int i = firstDataLine; i < lines.Length; i++)
                {
                    if (lines[i].Trim().Length == 0)
                        continue;
                    string[] cells = SplitLine(lines[i]);
                    double[] row = new double[rawHeaderCount];
                    for (int c = 0; c < rawHeaderCount; c++)
                        row[c] = c < cells.Length ? ParseCell(cells[c]) : double.NaN;
                    rows.Add(row);
                }

                dataFilename = path;
                GetDalteNoDataInfo(path, MATCH_LINE_COUNT, out uniqueID, out dataStartTime);
                autoSync = IsDalteNoData;
                BuildDataColumns();

                InitializeGPSExtent();
                GetLatitudeLongitudeScalar(out scalarX, out scalarY);
                if (!startFinishSetInUI && HasGpsXYData && RowCount > 0)
                {
                    lapStart = new Point(GetDataValueAtRowIndex(0, gpsXColumnIndex), GetDataValueAtRowIndex(0, gpsYColumnIndex));
                    lapEnd = new Point(GetDataValueAtRowIndex(RowCount - 1, gpsXColumnIndex), GetDataValueAtRowIndex(RowCount - 1, gpsYColumnIndex));
                }
                InitializeLapOffsets();
                CurrentTime = currentTimeSet ? currentTime : StartTime;
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Raw columns with the type their header matches, then the calculator outputs, then the lap
        /// columns; also finds the time, GPS and G columns.
        /// </summary>
        private void BuildDataColumns()
        {
            dataColumns = new List<DataColumn>();
            for (int i = 0; i < rawHeaderCount; i++)
            {
                DataColumn column = new DataColumn(columnNames[i]);
                column.RawIndex = i;
                ColumnMapping mapping = GetColumnMapping(columnNames[i]);
                if (mapping != null)
                    column.DataType = mapping.DataType;
                dataColumns.Add(column);
            }
            foreach (Calculator calculator in calculators)
            {
                for (int i = 0; i < calculator.OutputColumnNames.Count; i++)
                {
                    DataColumn column = new DataColumn(calculator.OutputColumnNames[i]);
                    column.Calculator = calculator;
                    column.OutputIndex = i;
                    dataColumns.Add(column);
                }
            }
            for (int i = 0; i < DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length; i++)
            {
                DataColumn column = new DataColumn(DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES[i]);
                column.LapIndex = i;
                column.DataType = new DataProfileManager.DataType(DataProfileManager.Singleton.LapTimingInputsCategoryName, column.Name, true);
                dataColumns.Add(column);
            }
            columnNames = new List<string>();
            foreach (DataColumn column in dataColumns)
                columnNames.Add(column.Name);

            timeColumnIndex = GetMappedColumnIndex(DataProfileManager.Singleton.TimeDataType);
            if (timeColumnIndex < 0 && rawHeaderCount > 0)
                timeColumnIndex = 0;
            gpsXColumnIndex = GetMappedColumnIndex(DataProfileManager.Singleton.GpsXDataType);
            gpsYColumnIndex = GetMappedColumnIndex(DataProfileManager.Singleton.GpsYDataType);
            latGColumnIndex = GetMappedColumnIndex(DataProfileManager.Singleton.LatGDataType);
            accelGColumnIndex = GetMappedColumnIndex(DataProfileManager.Singleton.AccelGDataType);
        }

        public string DataFilename { get { return dataFilename; } }
        public IList<DataColumn> DataColumns { get { return dataColumns; } }
        /// <summary>The names of DataColumns; the first RawHeaderCount are the file's header.</summary>
        public IList<string> ColumnNames { get { return columnNames; } }
        public int RawHeaderCount { get { return rawHeaderCount; } }
        public int RowCount { get { return rows.Count; } }

        public int TimeColumnIndex { get { return timeColumnIndex; } }
        public int GpsXColumnIndex { get { return gpsXColumnIndex; } }
        public int GpsYColumnIndex { get { return gpsYColumnIndex; } }
        public int LatGColumnIndex { get { return latGColumnIndex; } }
        public int AccelGColumnIndex { get { return accelGColumnIndex; } }
        public bool HasGpsXYData { get { return gpsXColumnIndex >= 0 && gpsYColumnIndex >= 0; } }

        /// <summary>
        /// The column of that name, else the first column mapped to a data type of that name; -1 when none.
        /// </summary>
        public int GetColumnIndex(string columnName)
        {
            for (int i = 0; i < dataColumns.Count; i++)
            {
                if (dataColumns[i].Name == columnName)
                    return i;
            }
            for (int i = 0; i < dataColumns.Count; i++)
            {
                if (dataColumns[i].DataType != null && dataColumns[i].DataType.Name == columnName)
                    return i;
            }
            return -1;
        }

        public int GetMappedColumnIndex(DataProfileManager.DataType dataType)
        {
            for (int i = 0; i < dataColumns.Count; i++)
            {
                if (dataType.IsEqual(dataColumns[i].DataType))
                    return i;
            }
            return -1;
        }

        public ColumnMapping GetColumnMapping(string columnName)
        {
            return columnMappings.Find(mapping => mapping.InputColumnMatcher.IsMatch(columnName));
        }

        public double GetDataValueAtRowIndex(int rowIndex, int columnIndex)
        {
            DataColumn column = dataColumns[columnIndex];
            if (column.RawIndex >= 0)
                return rows[rowIndex][column.RawIndex];
            if (column.Calculator != null)
                return column.Calculator.GetValueAtRowIndex(this, rowIndex, column.OutputIndex);
            switch (column.LapIndex)
            {
                case 0:
                    return rowLaps[rowIndex];
                case 1:
                    return GetLapTimeAtRowIndex(rowIndex);
                default:
                    return distancesFromStart[rowIndex];
            }
        }

        /// <summary>
        /// NaN past the last row.
        /// </summary>
        public double GetRawDataValueAtRowIndex(int rowIndex, int rawColumnIndex)
        {
            if (rowIndex >= rows.Count)
                return double.NaN;
            return rows[rowIndex][rawColumnIndex];
        }

        public double GetCurrentDataValue(int columnIndex)
        {
            if (rows.Count == 0)
                return double.NaN;
            DataColumn column = dataColumns[columnIndex];
            if (column.Calculator != null)
                return column.Calculator.GetCurrentValue(this, column.OutputIndex);
            return GetDataValueAtRowIndex(currentRow, columnIndex);
        }

        private double GetTime(int rowIndex)
        {
            return GetDataValueAtRowIndex(rowIndex, timeColumnIndex);
        }

        #endregion

        #region Time and sync

        public double StartTime { get { return rows.Count > 0 ? GetTime(0) : 0.0; } }
        public double EndTime { get { return rows.Count > 0 ? GetTime(rows.Count - 1) : 0.0; } }

        /// <summary>
        /// Setting it moves CurrentRow to the last row at or before the time and CurrentLap to its lap.
        /// </summary>
        public double CurrentTime
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                currentTimeSet = true;
                currentRow = GetRowIndexFromTime(value);
                OnPropertyChanged("CurrentTime");
            }
        }

        public int CurrentRow { get { return currentRow; } }
        public int CurrentLap { get { return rowLaps.Length > currentRow ? rowLaps[currentRow] : 0; } }

        /// <summary>
        /// The last row whose time is at or before the time (0 before the first row).
        /// </summary>
        public int GetRowIndexFromTime(double time)
        {
            return GetLastRowAtOrBelow(GetTime, 0, rows.Count - 1, time);
        }

        /// <summary>
        /// The last row from first to last whose value is at or below the limit (first when none);
        /// the value must not decrease over those rows.
        /// </summary>
        private static int GetLastRowAtOrBelow(Func<int, double> value, int first, int last, double limit)
        {
            int low = first;
            int high = last;
            int result = first;
            while (low <= high)
            {
                int mid = (low + high) / 2;
                if (value(mid) <= limit)
                {
                    result = mid;
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return result;
        }

        /// <summary>Data time at a video time: the data runs SyncOffset seconds behind the video.</summary>
        public double GetVideoTimeValue(double videoSeconds)
        {
            return videoSeconds - syncOffset;
        }

        public double GetVideoTimeFromData(double dataSeconds)
        {
            return dataSeconds + syncOffset;
        }

        public bool Synced
        {
            get { return synced; }
            set { synced = value; OnPropertyChanged("Synced"); }
        }

        public double SyncOffset { get { return syncOffset; } }

        public void Sync(double offset)
        {
            syncOffset = offset;
            Synced = true;
        }

        /// <summary>
        /// The profile's own sync switch (the window's Synced box), on from the start for data
        /// extracted from a video. Switching it on syncs the data at AutoSyncOffset, off unsyncs it.
        /// </summary>
        public bool AutoSync
        {
            get { return autoSync; }
            set
            {
                autoSync = value;
                if (value)
                    Sync(AutoSyncOffset);
                else
                    Synced = false;
            }
        }

        /// <summary>
        /// Data extracted from a video: the GPS data offset setting. Other data: the offset the
        /// window's time slider gives it while unsynced, the current time meeting the video's start.
        /// </summary>
        public double AutoSyncOffset { get { return IsDalteNoData ? Configuration.LayoutSettings.Instance().GpsDataOffset() : -currentTime; } }

        #endregion

        #region Telemetry embedded in a video

        public bool IsDalteNoData { get { return !string.IsNullOrEmpty(uniqueID); } }
        public string UniqueID { get { return uniqueID; } }
        public DateTime? DataStartTime { get { return dataStartTime; } }

        public static bool UniqueIDsEqual(string id1, string id2)
        {
            return !string.IsNullOrEmpty(id1) && !string.IsNullOrEmpty(id2) &&
                string.Equals(id1.Trim(), id2.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks in the first lines of a file extracted from a video for the UniqueID and StartTime
        /// preamble lines (key in the first cell, value in the second).
        /// </summary>
        public static void GetDalteNoDataInfo(string csvPath, int maxLines, out string uniqueID, out DateTime? start)
        {
            uniqueID = null;
            start = null;
            foreach (string line in ReadFirstLines(csvPath, maxLines))
            {
                string[] cells = line.Split(',');
                if (cells.Length < 2)
                    continue;
                string key = cells[0].Trim().Trim('"');
                string value = cells[1].Trim().Trim('"');
                DateTime time;
                if (key.Equals(UNIQUE_ID_KEY, StringComparison.OrdinalIgnoreCase))
                    uniqueID = value;
                else if (key.Equals(START_TIME_KEY, StringComparison.OrdinalIgnoreCase) &&
                    DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    start = time;
            }
        }

        #endregion

        #region Laps and course

        /// <summary>
        /// Splits the rows into laps where the track passes the start (and, on an open course, the
        /// finish) within StartFinishDistanceThreshold metres, then fills the lap columns and
        /// initializes the calculators. Without GPS the whole file is one lap. On a closed course
        /// every lap is timed; on an open course only the laps from a start to a finish pass.
        /// </summary>
        public void InitializeLapOffsets()
        {
            lapOffsets = new List<int>();
            timedLaps = new List<bool>();
            if (rows.Count > 0)
            {
                lapOffsets.Add(0);
                timedLaps.Add(closedCourse);
            }
            if (HasGpsXYData && rows.Count > 0)
            {
                List<int> starts = FindPasses(lapStart);
                List<int> boundaries = new List<int>(starts);
                if (!closedCourse)
                    boundaries.AddRange(FindPasses(lapEnd));
                boundaries.Sort();
                foreach (int boundary in boundaries)
                {
                    if (boundary > lapOffsets[lapOffsets.Count - 1])
                    {
                        lapOffsets.Add(boundary);
                        timedLaps.Add(closedCourse);
                    }
                    if (!closedCourse)
                        timedLaps[lapOffsets.Count - 1] = starts.Contains(boundary);
                }
                if (!closedCourse)
                    timedLaps[timedLaps.Count - 1] = false;
            }

            rowLaps = new int[rows.Count];
            distancesFromStart = new double[rows.Count];
            for (int lap = 0; lap < lapOffsets.Count; lap++)
            {
                int end = GetLapOffset(lap + 1);
                for (int row = lapOffsets[lap]; row < end; row++)
                {
                    rowLaps[row] = lap;
                    if (row > lapOffsets[lap] && HasGpsXYData)
                        distancesFromStart[row] = distancesFromStart[row - 1] + DistanceBetweenRows(row - 1, row);
                }
            }
            InitializeFromLaps();
        }

        /// <summary>
        /// Keeps the lap to draw among the laps and initializes the calculators (which may read the
        /// lap columns).
        /// </summary>
        private void InitializeFromLaps()
        {
            if (lapToDraw > LapCount)
                lapToDraw = 0;

            foreach (Calculator calculator in calculators)
                calculator.Initialize(this);
        }

        /// <summary>
        /// The rows nearest the point on each pass within the threshold.
        /// </summary>
        private List<int> FindPasses(Point point)
        {
            List<int> passes = new List<int>();
            int nearestRow = -1;
            double nearest = double.MaxValue;
            for (int row = 0; row < rows.Count; row++)
            {
                double distance = DistanceTo(row, point);
                if (distance < startFinishDistanceThreshold)
                {
                    if (distance < nearest)
                    {
                        nearest = distance;
                        nearestRow = row;
                    }
                }
                else if (nearestRow >= 0)
                {
                    passes.Add(nearestRow);
                    nearestRow = -1;
                    nearest = double.MaxValue;
                }
            }
            if (nearestRow >= 0)
                passes.Add(nearestRow);
            return passes;
        }

        private double DistanceTo(int row, Point point)
        {
            double dx = (GetDataValueAtRowIndex(row, gpsXColumnIndex) - point.X) * scalarX;
            double dy = (GetDataValueAtRowIndex(row, gpsYColumnIndex) - point.Y) * scalarY;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private double DistanceBetweenRows(int row1, int row2)
        {
            double distance = DistanceTo(row2, new Point(GetDataValueAtRowIndex(row1, gpsXColumnIndex), GetDataValueAtRowIndex(row1, gpsYColumnIndex)));
            return double.IsNaN(distance) ? 0.0 : distance;
        }

        public int LapCount { get { return lapOffsets.Count; } }

        /// <summary>
        /// The first row of the lap; LapCount gives RowCount, the end of the last lap.
        /// </summary>
        public int GetLapOffset(int lap)
        {
            return lap < lapOffsets.Count ? lapOffsets[lap] : rows.Count;
        }

        public int GetLapRowCount(int lap)
        {
            return GetLapOffset(lap + 1) - GetLapOffset(lap);
        }

        /// <summary>
        /// Seconds from the lap's first row to the next lap's first row (to the last row for the last lap).
        /// </summary>
        public double GetLapTime(int lap)
        {
            int end = Math.Min(GetLapOffset(lap + 1), rows.Count - 1);
            return GetTime(end) - GetTime(GetLapOffset(lap));
        }

        public int GetLapNumberAtRowIndex(int rowIndex)
        {
            return rowLaps[rowIndex];
        }

        /// <summary>
        /// Seconds into the row's lap; for LapTimeHoldSecs after a lap starts it holds the previous
        /// lap's time.
        /// </summary>
        private double GetLapTimeAtRowIndex(int rowIndex)
        {
            int lap = rowLaps[rowIndex];
            double elapsed = GetTime(rowIndex) - GetTime(lapOffsets[lap]);
            if (lap > 0 && elapsed < lapTimeHoldSecs)
                return GetLapTime(lap - 1);
            return elapsed;
        }

        /// <summary>
        /// The shortest timed lap, leaving out the first/last lap when asked; when no such lap is
        /// left, the shortest of all laps; -1 only without rows.
        /// </summary>
        public int FastestLap
        {
            get
            {
                int first = ignoreFirstLap ? 1 : 0;
                int last = ignoreLastLap ? LapCount - 2 : LapCount - 1;
                int fastest = -1;
                for (int lap = first; lap <= last; lap++)
                {
                    if (timedLaps[lap] && (fastest < 0 || GetLapTime(lap) < GetLapTime(fastest)))
                        fastest = lap;
                }
                if (fastest >= 0)
                    return fastest;
                for (int lap = 0; lap < LapCount; lap++)
                {
                    if (fastest < 0 || GetLapTime(lap) < GetLapTime(fastest))
                        fastest = lap;
                }
                return fastest;
            }
        }

        /// <summary>
        /// The row of the fastest lap as far into that lap as the current row is into its own; -1
        /// without a fastest lap. Within a lap the distance from its start does not decrease.
        /// </summary>
        public int GetFastestLapRowAtCurrentPosition()
        {
            int fastest = FastestLap;
            if (fastest < 0 || rows.Count == 0)
                return -1;
            return GetLastRowAtOrBelow(row => distancesFromStart[row], GetLapOffset(fastest), GetLapOffset(fastest + 1) - 1, distancesFromStart[currentRow]);
        }

        /// <summary>
        /// The index in the window's lap list: 0 is "Merged" (all laps), n is the n-th lap, so
        /// LapCount is a valid value.
        /// </summary>
        public int LapToDraw
        {
            get { return lapToDraw; }
            set { lapToDraw = value; OnPropertyChanged("LapToDraw"); }
        }

        /// <summary>Start (closed course: start and finish) point in GPS world units.</summary>
        public Point LapStart
        {
            get { return lapStart; }
            set { lapStart = value; UpdateLaps(); }
        }

        public Point LapEnd
        {
            get { return lapEnd; }
            set { lapEnd = value; UpdateLaps(); }
        }

        public bool ClosedCourse
        {
            get { return closedCourse; }
            set { closedCourse = value; UpdateLaps(); OnPropertyChanged("ClosedCourse"); }
        }

        public void SetClosedCourse(DataProfile source)
        {
            ClosedCourse = source.ClosedCourse;
        }

        public void SetOpenCourseStart()
        {
            SetOpenCourseStart(CurrentPosition);
        }

        public void SetOpenCourseStart(Point start)
        {
            closedCourse = false;
            startFinishSetInUI = true;
            LapStart = start;
        }

        public void SetOpenCourseFinish()
        {
            SetOpenCourseFinish(CurrentPosition);
        }

        public void SetOpenCourseFinish(Point finish)
        {
            closedCourse = false;
            startFinishSetInUI = true;
            LapEnd = finish;
        }

        private Point CurrentPosition
        {
            get { return new Point(GetDataValueAtRowIndex(currentRow, gpsXColumnIndex), GetDataValueAtRowIndex(currentRow, gpsYColumnIndex)); }
        }

        private void UpdateLaps()
        {
            if (rows.Count > 0)
                InitializeLapOffsets();
        }

        /// <summary>True once the start/finish was placed by the user (it is then not defaulted from the track).</summary>
        public bool StartFinishSetInUI
        {
            get { return startFinishSetInUI; }
            set { startFinishSetInUI = value; }
        }

        /// <summary>Metres from the start/finish point within which the track counts as passing it.</summary>
        public double StartFinishDistanceThreshold
        {
            get { return startFinishDistanceThreshold; }
            set { startFinishDistanceThreshold = value; UpdateLaps(); }
        }

        public bool ShowDistanceThreshold
        {
            get { return showDistanceThreshold; }
            set { showDistanceThreshold = value; }
        }

        public bool IgnoreFirstLap
        {
            get { return ignoreFirstLap; }
            set { ignoreFirstLap = value; }
        }

        public bool IgnoreLastLap
        {
            get { return ignoreLastLap; }
            set { ignoreLastLap = value; }
        }

        public double LapTimeHoldSecs
        {
            get { return lapTimeHoldSecs; }
            set { lapTimeHoldSecs = value; }
        }

        public ObservableCollection<SplitElement> Splits { get { return splits; } }

        /// <summary>
        /// True when a split lies within StartFinishDistanceThreshold metres of the given one.
        /// </summary>
        public bool HasASplitAtSamePointAs(SplitElement split)
        {
            foreach (SplitElement existing in splits)
            {
                double dx = (existing.X - split.X) * scalarX;
                double dy = (existing.Y - split.Y) * scalarY;
                if (Math.Sqrt(dx * dx + dy * dy) < startFinishDistanceThreshold)
                    return true;
            }
            return false;
        }

        #endregion

        #region GPS extent

        /// <summary>
        /// Minimum and maximum of the GPS X and Y columns.
        /// </summary>
        public void InitializeGPSExtent()
        {
            minGpsX = minGpsY = double.MaxValue;
            maxGpsX = maxGpsY = double.MinValue;
            if (!HasGpsXYData)
                return;
            for (int row = 0; row < rows.Count; row++)
            {
                double x = GetDataValueAtRowIndex(row, gpsXColumnIndex);
                double y = GetDataValueAtRowIndex(row, gpsYColumnIndex);
                if (double.IsNaN(x) || double.IsNaN(y))
                    continue;
                minGpsX = Math.Min(minGpsX, x);
                maxGpsX = Math.Max(maxGpsX, x);
                minGpsY = Math.Min(minGpsY, y);
                maxGpsY = Math.Max(maxGpsY, y);
            }
        }

        public double MinGpsX { get { return minGpsX; } }
        public double MaxGpsX { get { return maxGpsX; } }
        public double MinGpsY { get { return minGpsY; } }
        public double MaxGpsY { get { return maxGpsY; } }

        /// <summary>
        /// Metres per degree of longitude (at the track's mean latitude) and of latitude.
        /// </summary>
        public void GetLatitudeLongitudeScalar(out double scalarX, out double scalarY)
        {
            scalarY = METERS_PER_DEGREE;
            scalarX = METERS_PER_DEGREE;
            if (HasGpsXYData && maxGpsY >= minGpsY)
                scalarX = METERS_PER_DEGREE * Math.Cos((minGpsY + maxGpsY) / 2.0 * Math.PI / 180.0);
        }

        /// <summary>
        /// Data from the same video series measures with the reference's scalars and takes its
        /// start/finish unless the user placed one here.
        /// </summary>
        public void UseRefDalteNoDataProfileParameters(DataProfile reference, double scalarX, double scalarY)
        {
            this.scalarX = scalarX;
            this.scalarY = scalarY;
            if (!startFinishSetInUI && reference.startFinishSetInUI)
            {
                closedCourse = reference.closedCourse;
                lapStart = reference.lapStart;
                lapEnd = reference.lapEnd;
                startFinishSetInUI = true;
            }
            UpdateLaps();
        }

        #endregion

        #region Project data

        /// <summary>
        /// Writes the project's &lt;DataFile&gt; node for this file.
        /// </summary>
        public void SerializeProjectData(XmlDocument doc, XmlElement node)
        {
            XMLTools.AddAttribute(doc, node, XA_NAME, name);
            XMLTools.AddAttribute(doc, node, XA_FILE, dataFilename);
            XMLTools.AddAttribute(doc, node, XA_CURRENT_TIME, currentTime);
            XMLTools.AddAttribute(doc, node, XA_SYNC_OFFSET, syncOffset);
            if (synced)
            {
                // The sync pair: a data time and the video time it shows at.
                XMLTools.AddAttribute(doc, node, XA_DATA_SYNC_TIME, currentTime);
                XMLTools.AddAttribute(doc, node, XA_MEDIA_SYNC_TIME, GetVideoTimeFromData(currentTime));
            }
            XMLTools.AddAttribute(doc, node, XA_CLOSED_COURSE, closedCourse);
            XMLTools.AddAttribute(doc, node, XA_LAP_START_X, lapStart.X);
            XMLTools.AddAttribute(doc, node, XA_LAP_START_Y, lapStart.Y);
            XMLTools.AddAttribute(doc, node, XA_LAP_END_X, lapEnd.X);
            XMLTools.AddAttribute(doc, node, XA_LAP_END_Y, lapEnd.Y);
            XMLTools.AddAttribute(doc, node, XA_LAP_TO_DRAW, lapToDraw);
            XMLTools.AddAttribute(doc, node, XA_THRESHOLD, startFinishDistanceThreshold);
            XMLTools.AddAttribute(doc, node, XA_SHOW_THRESHOLD, showDistanceThreshold);
            XMLTools.AddAttribute(doc, node, XA_IGNORE_FIRST_LAP, ignoreFirstLap);
            XMLTools.AddAttribute(doc, node, XA_IGNORE_LAST_LAP, ignoreLastLap);
            XMLTools.AddAttribute(doc, node, XA_LAP_TIME_HOLD, lapTimeHoldSecs);
            XmlElement splitsNode = XMLTools.AddSubNode(doc, node, XN_LAP_SPLITS);
            foreach (SplitElement split in splits)
            {
                XmlElement splitNode = XMLTools.AddSubNode(doc, splitsNode, XN_LAP_SPLIT);
                XMLTools.AddAttribute(doc, splitNode, XA_NAME, split.Name ?? "");
                XMLTools.AddAttribute(doc, splitNode, XA_NUMBER, split.Number);
                XMLTools.AddAttribute(doc, splitNode, XA_X, split.X);
                XMLTools.AddAttribute(doc, splitNode, XA_Y, split.Y);
            }
        }

        /// <summary>
        /// Reads the project's settings for this file; runs before OpenDataFile.
        /// </summary>
        public void DeSerializeProjectData(XPathNavigator node)
        {
            double? time = XMLTools.GetDoubleAttribute(node, XA_CURRENT_TIME, null);
            currentTimeSet = time.HasValue;
            currentTime = time.GetValueOrDefault();
            syncOffset = XMLTools.GetDoubleAttribute(node, XA_SYNC_OFFSET, 0.0).Value;
            synced = XMLTools.GetDoubleAttribute(node, XA_DATA_SYNC_TIME, null).HasValue && XMLTools.GetDoubleAttribute(node, XA_MEDIA_SYNC_TIME, null).HasValue;
            closedCourse = XMLTools.GetBoolAttribute(node, XA_CLOSED_COURSE, true).Value;
            double? startX = XMLTools.GetDoubleAttribute(node, XA_LAP_START_X, null);
            startFinishSetInUI = startX.HasValue;
            lapStart = new Point(startX.GetValueOrDefault(), XMLTools.GetDoubleAttribute(node, XA_LAP_START_Y, 0.0).Value);
            lapEnd = new Point(XMLTools.GetDoubleAttribute(node, XA_LAP_END_X, 0.0).Value, XMLTools.GetDoubleAttribute(node, XA_LAP_END_Y, 0.0).Value);
            lapToDraw = XMLTools.GetInt32Attribute(node, XA_LAP_TO_DRAW, 0).Value;
            startFinishDistanceThreshold = XMLTools.GetDoubleAttribute(node, XA_THRESHOLD, startFinishDistanceThreshold).Value;
            showDistanceThreshold = XMLTools.GetBoolAttribute(node, XA_SHOW_THRESHOLD, false).Value;
            ignoreFirstLap = XMLTools.GetBoolAttribute(node, XA_IGNORE_FIRST_LAP, false).Value;
            ignoreLastLap = XMLTools.GetBoolAttribute(node, XA_IGNORE_LAST_LAP, false).Value;
            lapTimeHoldSecs = XMLTools.GetDoubleAttribute(node, XA_LAP_TIME_HOLD, 0.0).Value;

            splits.Clear();
            XPathNodeIterator iter = node.Select(XN_LAP_SPLITS + "/" + XN_LAP_SPLIT);
            while (iter.MoveNext())
            {
                splits.Add(new SplitElement
                {
                    Name = XMLTools.GetStringAttribute(iter.Current, XA_NAME, ""),
                    Number = XMLTools.GetInt32Attribute(iter.Current, XA_NUMBER, splits.Count).Value,
                    X = XMLTools.GetRequiredDoubleAttribute(iter.Current, XA_X),
                    Y = XMLTools.GetRequiredDoubleAttribute(iter.Current, XA_Y)
                });
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// The brush the file's name is drawn with (a System.Windows.Media.Brush).
        /// </summary>
        public object DataFileTagBrush
        {
            get { return dataFileTagBrush; }
            set { dataFileTagBrush = value; OnPropertyChanged("DataFileTagBrush"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
