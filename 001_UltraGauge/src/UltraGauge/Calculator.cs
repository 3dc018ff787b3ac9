/*
 * Base for calculators that read named columns of a data profile and produce one or more output
 * columns. A derived constructor fills the description and name-property arrays, then calls
 * InitializeColumnArrays to size the name arrays. Initialize later turns input names into profile
 * column indices and keeps the profile's column names as choices for the editor. Serialize and
 * DeSerialize store the input and output names as ordered child elements. Clone builds a copy
 * through CreateInstance and CloneFrom, so each subclass only adds its own fields in an override
 * of CloneFrom.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Xml.XPath;
using UltraGauge.Property;

namespace UltraGauge
{
    /// <summary>
    /// The base class for application DataCalculators.
    /// </summary>
    public abstract class Calculator : IPropertyObject, ICloneable, 
        System.ComponentModel.INotifyPropertyChanged
    {
        #region PropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is tested for null so that raising the event with no subscribers does
            // nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }            
        }

        #endregion

        private const string XN_INPUT_COLUMNS = "InputColumns";
        private const string XN_INPUT_COLUMN = "InputColumn";

        private const string XN_OUTPUT_COLUMNS = "OutputColumns";
        private const string XN_OUTPUT_COLUMN = "OutputColumn";

        /// <summary>
        /// The description and name-property arrays are parallel, indexed by column, and
        /// GetPropertyGroups reads the two at the same position.
        /// </summary>
        protected string[] inputColumnDescriptions;
        protected string[] inputColumnNameProperties;
        protected string[] inputColumnNames;
        /// <summary>
        /// Filled by Initialize; before that it holds zeros from InitializeColumnArrays.
        /// </summary>
        protected int[] inputColumnIndices;
        protected string[] outputColumnDescriptions;
        protected string[] outputColumnNameProperties;
        protected string[] outputColumnNames;
        /// <summary>
        /// Stays null until Initialize runs, and GetPropertyGroups passes it as the list of
        /// choices.
        /// </summary>
        protected string[] loggerInputColumnNames;        // valid inputColumnNames for the current logger at design time

        public abstract double GetCurrentValue(DataProfile logger, int calculatorColumnIndex);

        public abstract double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex);

        public abstract Calculator CreateInstance();

        /// <summary>
        /// This method returns a new instance of the same type, with all data properties cloned as well.
        /// </summary>
        public object Clone()
        {
            // CreateInstance gives an object of the same concrete type, whose constructor has
            // already sized the column arrays, so CloneFrom can copy into them by index.
            Calculator result;

            result = CreateInstance();
            result.CloneFrom(this);

            return result;
        }

        /// <summary>
        /// Copies element by element up to the source's array lengths, so the target arrays must be
        /// at least that long; a same-type instance meets this.
        /// </summary>
        public virtual void CloneFrom(Calculator orig)
        {
            for (int i = 0; i < orig.inputColumnNames.Length; i++)
                inputColumnNames[i] = orig.inputColumnNames[i];
            for (int i = 0; i < orig.outputColumnNames.Length; i++)
                outputColumnNames[i] = orig.outputColumnNames[i];
        }


        public abstract string XmlNodeName { get; }
        public abstract string Description { get; }

        public virtual string PropertiesHelpTopic
        {
            get
            {
                return Properties.Resources.Calculator_PropertiesHelpTopic;
            }
        }
        public virtual string FriendlyName
        {
            get
            {
                return Properties.Resources.Calculator_FriendlyName;
            }
        }

        public virtual IList<PropertyGroup> GetPropertyGroups()
        {
            List<PropertyGroup> groups = new List<PropertyGroup>();
            // The public overload gathers groups through the protected one, so subclasses that
            // override it only append to the list.
            GetPropertyGroups(groups);
            return groups;
        }

        public virtual void DeSerialize(XPathNavigator calculatorNode)
        {
            XPathNodeIterator iter;
            iter = calculatorNode.Select(XN_INPUT_COLUMNS + '/' + XN_INPUT_COLUMN);
            int i = 0;
            // Names are assigned in document order; extra elements are skipped, and if there are
            // fewer elements the remaining names keep their current values.
            while (iter.MoveNext())
            {
                if (i >= inputColumnNames.Length)
                    break;  // should not happen
                inputColumnNames[i] = iter.Current.Value;
                i++;
            }

            iter = calculatorNode.Select(XN_OUTPUT_COLUMNS + '/' + XN_OUTPUT_COLUMN);
            i = 0;
            while (iter.MoveNext())
            {
                if (i >= outputColumnNames.Length)
                    break;  // should not happen
                outputColumnNames[i] = iter.Current.Value;
                i++;
            }
        }

        public virtual void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
        {
            XmlElement columnNode;
            XmlElement columnsNode = XMLTools.AddSubNode(xmlDoc, calculatorNode, XN_INPUT_COLUMNS);
            // One child element is written per name in array order, which is the order DeSerialize
            // reads them back.
            foreach (string name in inputColumnNames)
            {
                columnNode = XMLTools.AddSubNode(xmlDoc, columnsNode, XN_INPUT_COLUMN);
                XMLTools.AddNodeText(xmlDoc, columnNode, name);
            }
            columnsNode = XMLTools.AddSubNode(xmlDoc, calculatorNode, XN_OUTPUT_COLUMNS);
            foreach (string name in outputColumnNames)
            {
                columnNode = XMLTools.AddSubNode(xmlDoc, columnsNode, XN_OUTPUT_COLUMN);
                XMLTools.AddNodeText(xmlDoc, columnNode, name);
            }
        }

        /// <summary>
        /// Must run against the profile before any value is read, because GetCurrentValue and
        /// GetValueAtRowIndex in subclasses index the profile by inputColumnIndices.
        /// </summary>
        public virtual void Initialize(DataProfile logger)
        {
            // Reallocated rather than reused, so the length always follows the current number of
            // input names.
            inputColumnIndices = new int[inputColumnNames.Length];

            for (int i = 0; i < inputColumnNames.Length; i++)
                inputColumnIndices[i] = logger.GetColumnIndex(inputColumnNames[i]);

            loggerInputColumnNames = new string[logger.DataColumns.Count];

            for (int i = 0; i < logger.DataColumns.Count; i++)
                loggerInputColumnNames[i] = logger.DataColumns[i].Name;
        }

        /// <summary>
        /// Both groups are fed through the same index i, so inputColumnNameProperties and
        /// outputColumnNameProperties need at least as many entries as their description arrays.
        /// </summary>
        protected virtual void GetPropertyGroups(List<PropertyGroup> propertyGroups)
        {
            int i;

            PropertyGroup group = new PropertyGroup("Column Mappings");
            propertyGroups.Add(group);
            i = 0;
            foreach (string description in inputColumnDescriptions)
            {
                // Passes true here and false for the output names, so the input choices are drawn
                // from the profile's columns while the output names are typed in as free text.
                group.Properties.Add(new StringsProperty(inputColumnNameProperties[i++], description, loggerInputColumnNames, true));
            }

            group = new PropertyGroup("Output Column Names");
            propertyGroups.Add(group);
            i = 0;
            foreach (string description in outputColumnDescriptions)
            {
                group.Properties.Add(new StringProperty(outputColumnNameProperties[i++], description, false));
            }
        }

        /// <summary>
        /// Relies on the description arrays already being set; the input name and index arrays get
        /// one slot per input description, and the output names one slot per output description.
        /// </summary>
        protected void InitializeColumnArrays()
        {
            inputColumnNames        = new string[inputColumnDescriptions.Length];
            inputColumnIndices      = new int[inputColumnDescriptions.Length];
            outputColumnNames       = new string[outputColumnDescriptions.Length];
        }

        /// <summary>
        /// This allows a calculator to display a dialog to the user to prompt for some configuration info after
        /// the user has already selected the calculator and clicked "OK".  The calculator can make changes
        /// in this method that will affect whether the calculator dialog is canceled or not.
        /// </summary>
        public virtual void PromptForInfo(Window parentWindow)
        {
        }

        /// <summary>
        /// Builds a label such as Name("A","B" -&gt; "C") from FriendlyName and the column names; a
        /// null name shows as an empty pair of quotes.
        /// </summary>
        public string Tag
        {
            get
            {
                string result = FriendlyName + "(";
                int index = 0;
                foreach (string inputName in inputColumnNames)
                {
                    // The post-increment adds a comma before every name except the first.
                    if (index++ > 0)
                        result += ',';

                    result += '"';
                    if (inputName != null)
                        result += inputName;
                    result += '"';
                }

                result += " -> ";

                index = 0;
                foreach (string outputName in outputColumnNames)
                {
                    if (index++ > 0)
                        result += ',';

                    result += '"';
                    if (outputName != null)
                        result += outputName;
                    result += '"';
                }

                result += ')';

                return result;
            }
        }

        /// <summary>
        /// These return the backing arrays themselves, so writing through an indexer of the
        /// returned list changes the calculator, while Add throws because arrays have a fixed size.
        /// </summary>
        public IList<string> InputColumnDescriptions
        {
            get { return inputColumnDescriptions; }
        }
        public IList<string> InputColumnNames
        {
            get { return inputColumnNames; }
        }
        /// <summary>
        /// Virtual so a subclass can report a different set of required columns than the input
        /// names it maps.
        /// </summary>
        public virtual IList<string> RequiredColumnNames
        {
            get { return inputColumnNames; }
        }

        public IList<string> OutputColumnDescriptions { get { return outputColumnDescriptions; } }
        public IList<string> OutputColumnNames
        {
            get { return outputColumnNames; }
        }

        public virtual bool ShouldPromptForInfo
        {
            get { return false; }
        }
    }
}
