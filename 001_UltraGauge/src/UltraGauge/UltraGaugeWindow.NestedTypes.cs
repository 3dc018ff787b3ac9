/*
 * Defines helper types nested in the gauge window: a column-and-lap index pair, a progress
 * callback delegate that takes a position, a holder for one analysis tab's controls, and a wrapper
 * that matches a column mapping to a data type. A separate partial error dialog window only loads
 * its markup.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace UltraGauge
{
    public partial class UltraGaugeWindow : System.Windows.Window, Actions.MainWindowActions.IActionHandler, INotifyPropertyChanged, Hosting.IGaugeResizeHandler
    {
        public class ComboBoxState
        {
            /// <summary>
            /// Stores both indices as given, with no range checks.
            /// </summary>
            public ComboBoxState(int columnIndex, int lapIndex)
            {
                ColumnIndex = columnIndex;
                LapIndex = lapIndex;
            }
            public int ColumnIndex { get; set; }
            public int LapIndex { get; set; }
        }
        public delegate void UpdateProgressBarDelegate(double curPos);

        /// <summary>
        /// Every control reference starts null and the flag starts false, so the window must fill
        /// them in before use.
        /// </summary>
        public class AnalysisTabInfo
        {
            public Grid MainGrid { get; set; } = null;
            public const string PLOT_GRAPH_NAME = "G-Plot";
            public const string MAP_GRAPH_NAME = "Map";

            public Dictionary<string, List<CheckBox>> InputsLapMap { get; set; } = null;
            public GroupBox ChartGroupBox = null;
            public GroupBox MapGroupBox { get; set; } = null;
            public GroupBox PlotGroupBox { get; set; } = null;
            public ComboBox inputComboBox;
            public ComboBox columnComboBox;
            public ComboBox lapComboBox;
            public Slider slider;
            public bool analysisInitialized = false;
        }

        private sealed class ColumnMappingItem
        {
            public DataProfile.ColumnMapping mapping;

            /// <summary>
            /// The comparison runs through the argument's IsEqual, not through reference equality.
            /// </summary>
            public bool MatchesDataType(DataProfileManager.DataType dt)
            {
                return dt.IsEqual(mapping.DataType);
            }
        }
    }

    public partial class ErrorDialog : System.Windows.Window
    {
        public ErrorDialog()
        {
            // Loads the dialog's XAML-defined content, as WPF partial windows need.
            this.InitializeComponent();
        }
    }
}
