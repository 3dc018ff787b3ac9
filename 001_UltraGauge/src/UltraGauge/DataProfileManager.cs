using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using Configuration;

namespace UltraGauge
{
    /// <summary>
    /// The program's library of data profiles, the data-type catalogue they map columns to, and the
    /// calculators a profile can add. Shipped profiles sit in &lt;root&gt;\DataProfiles, the user's in
    /// &lt;projects root&gt;\DataProfiles (a user profile replaces a shipped one of the same name); a
    /// project keeps its own copies in &lt;project&gt;\DataFiles.
    /// </summary>
    public class DataProfileManager
    {
        /// <summary>Sort paths of the KeyValuePair category items and of the DataType items.</summary>
        public const string CATEGORY = "Key";
        public const string NAME = "Name";

        public const string G2X3Hz = "G2X 3Hz";
        public const string Traqmate = "Traqmate";
        public const string DL1 = "DL1";
        public const string AiMBlueTooth = "AiM BlueTooth";
        public const string GENERIC = "Generic CSV";

        /// <summary>Folder of a project (and of its sandbox) that holds the project's profiles.</summary>
        public const string TrackLayoutsDirName = "DataFiles";
        public const string ProfilesDirName = "DataProfiles";
        public const string ProfileFileExtension = ".xml";
        private const string DataTypesFileName = "DataTypes.xml";

        /// <summary>The columns every profile computes from its laps, last in DataColumns.</summary>
        public static readonly string[] LAP_RELATED_CALCULATED_DATA_TYPE_NAMES = { "Lap Number", "Lap Time", "Distance From Start" };

        private const string XN_DATA_TYPES = "DataTypes";
        private const string XN_CATEGORY = "Category";
        private const string XN_DATA_TYPE = "DataType";
        private const string XA_NAME = "name";

        private static readonly DataProfileManager singleton = new DataProfileManager();

        private IDictionary<string, DataCategory> dataTypes = new Dictionary<string, DataCategory>();
        private List<Calculator> calculators = new List<Calculator>();
        private List<DataProfile> profiles = new List<DataProfile>();

        private DataProfileManager()
        {
        }

        public static DataProfileManager Singleton
        {
            get { return singleton; }
        }

        #region Data types

        public string RequiredCategoryName { get { return "Required"; } }
        public string LapTimingInputsCategoryName { get { return "Lap Timing"; } }
        public string TimeDataTypeName { get { return "Time"; } }

        public DataType TimeDataType { get { return GetDataType(RequiredCategoryName, TimeDataTypeName); } }
        public DataType GpsXDataType { get { return GetDataType("GPS", "Longitude"); } }
        public DataType GpsYDataType { get { return GetDataType("GPS", "Latitude"); } }
        public DataType LatGDataType { get { return GetDataType("Acceleration", "Lateral G"); } }
        public DataType AccelGDataType { get { return GetDataType("Acceleration", "Acceleration G"); } }

        /// <summary>
        /// Every category by name; all of them can be mapped to file columns.
        /// </summary>
        public IDictionary<string, DataCategory> MappableDataTypes
        {
            get { return dataTypes; }
            set { dataTypes = value; }
        }

        public IDictionary<string, DataCategory> DataTypes
        {
            get { return dataTypes; }
        }

        /// <summary>
        /// Loads the shipped catalogue (read-only) and then the user's custom types.
        /// </summary>
        public void EnumerateDataTypes()
        {
            dataTypes = new Dictionary<string, DataCategory>();
            LoadDataTypes(Path.Combine(LayoutSettings.Instance().RootDirectory(), DataTypesFileName), true);
            if (File.Exists(LayoutSettings.Instance().CustomDataTypesPath()))
                LoadDataTypes(LayoutSettings.Instance().CustomDataTypesPath(), false);
        }

        private void LoadDataTypes(string path, bool isReadOnly)
        {
            XPathNavigator root = XMLTools.GetRequiredSingleNode(new XPathDocument(path).CreateNavigator(), XN_DATA_TYPES);
            XPathNodeIterator categories = root.Select(XN_CATEGORY);
            while (categories.MoveNext())
            {
                string categoryName = XMLTools.GetRequiredStringAttribute(categories.Current, XA_NAME);
                DataCategory category;
                if (!dataTypes.TryGetValue(categoryName, out category))
                {
                    category = new DataCategory(categoryName, isReadOnly);
                    dataTypes.Add(categoryName, category);
                }
                XPathNodeIterator types = categories.Current.Select(XN_DATA_TYPE);
                while (types.MoveNext())
                {
                    category.DataTypes.Add(new DataType(categoryName, XMLTools.GetRequiredStringAttribute(types.Current, XA_NAME), isReadOnly));
                }
            }
        }

        /// <summary>
        /// Writes the editable categories and types to the custom data-types file.
        /// </summary>
        public void SaveCustomDataTypes()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = XMLTools.AddSubNode(doc, doc, XN_DATA_TYPES);
            foreach (DataCategory category in dataTypes.Values)
            {
                XmlElement categoryNode = null;
                foreach (DataType type in category.DataTypes)
                {
                    if (type.IsReadOnly)
                        continue;
                    if (categoryNode == null)
                    {
                        categoryNode = XMLTools.AddSubNode(doc, root, XN_CATEGORY);
                        XMLTools.AddAttribute(doc, categoryNode, XA_NAME, category.Name);
                    }
                    XMLTools.AddAttribute(doc, XMLTools.AddSubNode(doc, categoryNode, XN_DATA_TYPE), XA_NAME, type.Name);
                }
                if (categoryNode == null && !category.IsReadOnly)
                {
                    categoryNode = XMLTools.AddSubNode(doc, root, XN_CATEGORY);
                    XMLTools.AddAttribute(doc, categoryNode, XA_NAME, category.Name);
                }
            }
            doc.Save(LayoutSettings.Instance().CustomDataTypesPath());
        }

        /// <summary>
        /// Drops from the library profiles the column mappings whose data type left the catalogue,
        /// and saves the profiles that changed.
        /// </summary>
        public void MapableDataTypesChanged()
        {
            foreach (DataProfile profile in profiles)
            {
                if (profile.RemoveMappingsNotIn(dataTypes))
                    profile.Save(UserProfilesDirectory);
            }
        }

        /// <summary>
        /// The catalogue's type of that category and name; a type the catalogue lacks (a gauge made
        /// with a since-removed type) comes back as a new type of those names.
        /// </summary>
        public DataType GetDataType(string category, string name)
        {
            return FindDataType(category, name) ?? new DataType(category, name, false);
        }

        /// <summary>
        /// The catalogue's type of that category and name, or null.
        /// </summary>
        private DataType FindDataType(string category, string name)
        {
            DataCategory dataCategory;
            if (dataTypes.TryGetValue(category, out dataCategory))
            {
                foreach (DataType type in dataCategory.DataTypes)
                {
                    if (type.Name == name)
                        return type;
                }
            }
            return null;
        }

        public bool IsDataCategoryNameValid(string name, out string error)
        {
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                error = "The category name cannot be empty.";
                return false;
            }
            if (dataTypes.ContainsKey(name))
            {
                error = "A category named '" + name + "' already exists.";
                return false;
            }
            error = null;
            return true;
        }

        public bool IsDataTypeNameValid(string category, string name, out string error)
        {
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                error = "The data type name cannot be empty.";
                return false;
            }
            if (FindDataType(category, name) != null)
            {
                error = "The category '" + category + "' already has a data type named '" + name + "'.";
                return false;
            }
            error = null;
            return true;
        }

        #endregion

        #region Calculators

        /// <summary>
        /// One prototype of every concrete calculator in this assembly.
        /// </summary>
        public void EnumerateCalculators()
        {
            calculators = new List<Calculator>();
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsSubclassOf(typeof(Calculator)) && !type.IsAbstract)
                    calculators.Add((Calculator)Activator.CreateInstance(type, true));
            }
        }

        public IList<Calculator> Calculators
        {
            get { return calculators; }
        }

        /// <summary>
        /// A new calculator of the kind saved under that element name, or null.
        /// </summary>
        public Calculator CreateCalculator(string xmlNodeName)
        {
            foreach (Calculator calculator in calculators)
            {
                if (calculator.XmlNodeName == xmlNodeName)
                    return calculator.CreateInstance();
            }
            return null;
        }

        #endregion

        #region Profiles

        public string ShippedProfilesDirectory
        {
            get { return Path.Combine(LayoutSettings.Instance().RootDirectory(), ProfilesDirName); }
        }

        public string UserProfilesDirectory
        {
            get { return Path.Combine(LayoutSettings.Instance().ProjectsRootDirectory(), ProfilesDirName); }
        }

        public IList<DataProfile> Profiles
        {
            get { return profiles; }
        }

        public void EnumerateProfiles()
        {
            profiles = new List<DataProfile>();
            LoadProfiles(ShippedProfilesDirectory);
            LoadProfiles(UserProfilesDirectory);
        }

        private void LoadProfiles(string dir)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (string file in Directory.GetFiles(dir, "*" + ProfileFileExtension))
            {
                try
                {
                    DataProfile profile = new DataProfile(file);
                    profiles.RemoveAll(p => p.Name == profile.Name);
                    profiles.Add(profile);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Could not load data profile " + file + ": " + e.Message);
                }
            }
        }

        /// <summary>
        /// The library profile of that name, or null.
        /// </summary>
        public DataProfile GetProfile(string name)
        {
            return profiles.Find(p => p.Name == name);
        }

        /// <summary>
        /// A copy of the library profile that fits the file best: all its line matchers match lines
        /// at the top of the file, and it has the most of them. Null when none fits.
        /// </summary>
        public DataProfile FindBestProfile(string dataFilePath)
        {
            List<string> lines = DataProfile.ReadFirstLines(dataFilePath, DataProfile.MATCH_LINE_COUNT);
            DataProfile best = null;
            foreach (DataProfile profile in profiles)
            {
                if (profile.MatchesLines(lines) && (best == null || profile.LineMatchers.Count > best.LineMatchers.Count))
                    best = profile;
            }
            return best == null ? null : new DataProfile(best);
        }

        /// <summary>
        /// The project's copy of the profile, or a copy of the library profile when the project has
        /// none.
        /// </summary>
        public DataProfile LoadProjectDataProfile(string projectDir, string profileName)
        {
            string path = Path.Combine(Path.Combine(projectDir, TrackLayoutsDirName), profileName + ProfileFileExtension);
            if (File.Exists(path))
                return new DataProfile(path);
            DataProfile profile = GetProfile(profileName);
            if (profile == null)
                throw new Exception("Data profile '" + profileName + "' cannot be found.");
            return new DataProfile(profile);
        }

        public void DeleteProfile(string dir, string name)
        {
            string path = Path.Combine(dir, name + ProfileFileExtension);
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Deletes the sandbox copy of the profile unless another data file of the project still reads
        /// through it.
        /// </summary>
        public void DeleteUnusedSandboxDataProfile(Project project, string name)
        {
            foreach (DataProfile dataProfile in project.DataLoggerList)
            {
                if (dataProfile.Name == name)
                    return;
            }
            DeleteProfile(Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, TrackLayoutsDirName), name);
        }

        /// <summary>
        /// Copies the profiles of the sandbox into the project folder.
        /// </summary>
        public void CopySandboxDataProfilesToProject(Project project)
        {
            string sandboxDir = Path.Combine(ProjectManager.Singleton.ProjectSandboxDir, TrackLayoutsDirName);
            if (!Directory.Exists(sandboxDir))
                return;
            string projectDir = Path.Combine(project.DirName, TrackLayoutsDirName);
            Directory.CreateDirectory(projectDir);
            foreach (string file in Directory.GetFiles(sandboxDir, "*" + ProfileFileExtension))
            {
                File.Copy(file, Path.Combine(projectDir, Path.GetFileName(file)), true);
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// A kind of value (e.g. GPS / Latitude) that file columns map to and gauge inputs ask for.
        /// </summary>
        public class DataType
        {
            private string category;
            private string name;
            private bool isReadOnly;

            public DataType(string category, string name, bool isReadOnly)
            {
                this.category = category;
                this.name = name;
                this.isReadOnly = isReadOnly;
            }

            public string Category { get { return category; } set { category = value; } }
            public string Name { get { return name; } set { name = value; } }
            public bool IsReadOnly { get { return isReadOnly; } }

            public bool IsEqual(DataType other)
            {
                return other != null && other.category == category && other.name == name;
            }

            public override string ToString()
            {
                return name;
            }
        }

        public class DataCategory
        {
            private string name;
            private bool isReadOnly;
            private List<DataType> dataTypes = new List<DataType>();

            public DataCategory(string name, bool isReadOnly)
            {
                this.name = name;
                this.isReadOnly = isReadOnly;
            }

            public string Name { get { return name; } set { name = value; } }
            public bool IsReadOnly { get { return isReadOnly; } }
            public IList<DataType> DataTypes { get { return dataTypes; } }

            public override string ToString()
            {
                return name;
            }
        }

        #endregion
    }
}
