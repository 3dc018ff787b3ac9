/*
 * Builds one grid row for each passed-in mapping: a label with the gauge input, a combo box of the
 * project's data file names, a combo box of that file's column names, and a checkbox. The three
 * control lists are filled in the same order as oldMappings, so index i in each list belongs to
 * mapping i. okButton_Click relies on that order to build NewMappings. Picking a file refills the
 * row's column box through FillColumns, which finds the logger by the same index used to build the
 * file list. Window layout is applied on construction and captured on closing.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace UltraGauge {
    /// <summary>
    /// Maps each input of a gauge to a data file of the project and a column of that file. One
    /// row per mapping: the input's name, the data file, the column and the fastest-lap flag.
    /// </summary>
    public partial class GaugeInputDialog : Window {
        private Project project;
        private List<InputMapping> oldMappings;
        private List<InputMapping> newMappings;
        private List<ComboBox> fileComboBoxes = new List<ComboBox>();
        private List<ComboBox> columnComboBoxes = new List<ComboBox>();
        private List<CheckBox> fastestLapCheckBoxes = new List<CheckBox>();
        /// <summary>
        /// Starts true so that closing the window any way other than OK reports Cancelled; only
        /// okButton_Click clears it.
        /// </summary>
        private bool cancelled = true;

        public GaugeInputDialog(Project project, Gauge gauge, List<InputMapping> oldMappings) {
            InitializeComponent();
            Configuration.LayoutSettings.Instance().GaugeInputLayout().ApplyToWindow(this);

            this.project = project;
            this.oldMappings = oldMappings;
            Title = "Gauge Inputs - " + gauge.Name;

            List<string> fileNames = new List<string>();
            foreach (DataProfile logger in project.DataLoggerList) {
                fileNames.Add(Path.GetFileName(logger.DataFilename));
            }

            foreach (InputMapping mapping in oldMappings) {
                // The index of the row about to be added, so each mapping gets its own new row.
                int row = mappingsGrid.RowDefinitions.Count;
                mappingsGrid.RowDefinitions.Add(new RowDefinition());

                ComboBox columnComboBox = new ComboBox();
                ComboBox fileComboBox = new ComboBox();
                fileComboBox.ItemsSource = fileNames;
                // The handler is attached before SelectedIndex is set, so setting the index on the
                // next line fills the column list before SelectedItem is assigned. Each handler
                // captures its own row's pair of combo boxes.
                fileComboBox.SelectionChanged += delegate { FillColumns(fileComboBox, columnComboBox); };
                // An index past the end of the file list, for example 3 when the project has two
                // files, becomes -1. That leaves no file selected and an empty column list.
                fileComboBox.SelectedIndex = mapping.DataFileIndex < fileNames.Count ? mapping.DataFileIndex : -1;
                // The column is chosen by value. If it is not among the listed columns, nothing is
                // selected and OK stores a null column.
                columnComboBox.SelectedItem = mapping.DataColumn;

                CheckBox fastestLapCheckBox = new CheckBox();
                fastestLapCheckBox.IsChecked = mapping.FromFastestLapSamePos;
                fastestLapCheckBox.VerticalAlignment = VerticalAlignment.Center;

                AddToGrid(new Label { Content = mapping.GaugeInput }, row, 0);
                AddToGrid(fileComboBox, row, 1);
                AddToGrid(columnComboBox, row, 2);
                AddToGrid(fastestLapCheckBox, row, 3);

                fileComboBoxes.Add(fileComboBox);
                columnComboBoxes.Add(columnComboBox);
                fastestLapCheckBoxes.Add(fastestLapCheckBox);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            base.OnClosing(e);
            Configuration.LayoutSettings.Instance().GaugeInputLayout().CaptureFromWindow(this);
        }

        /// <summary>
        /// The mappings chosen, in the order of the mappings passed in; null until OK.
        /// </summary>
        public List<InputMapping> NewMappings {
            get { return newMappings; }
        }

        public bool Cancelled {
            get { return cancelled; }
        }

        private void AddToGrid(FrameworkElement element, int row, int column) {
            element.Margin = new Thickness(2);
            // The label column takes its natural width, and the control columns are at least 150
            // wide.
            element.MinWidth = column == 0 ? 0 : 150;
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            mappingsGrid.Children.Add(element);
        }

        /// <summary>
        /// Lists the columns of the selected data file.
        /// </summary>
        private void FillColumns(ComboBox fileComboBox, ComboBox columnComboBox) {
            List<string> columnNames = new List<string>();
            // Only the list is changed when no file is selected, so the column box is cleared. The
            // selected index maps straight into DataLoggerList because the file names were listed
            // in that order.
            if (fileComboBox.SelectedIndex >= 0) {
                foreach (DataProfile.DataColumn column in project.DataLoggerList[fileComboBox.SelectedIndex].DataColumns) {
                    columnNames.Add(column.Name);
                }
            }
            columnComboBox.ItemsSource = columnNames;
        }

        private void okButton_Click(object sender, RoutedEventArgs e) {
            newMappings = new List<InputMapping>();
            for (int i = 0; i < oldMappings.Count; i++) {
                // Keeps each mapping's gauge input name. A row with no file gives -1, and a row
                // with no column gives null.
                newMappings.Add(new InputMapping(oldMappings[i].GaugeInput,
                    fileComboBoxes[i].SelectedIndex,
                    (string)columnComboBoxes[i].SelectedItem,
                    fastestLapCheckBoxes[i].IsChecked == true));
            }
            // Set before DialogResult, which closes a window shown with ShowDialog.
            cancelled = false;
            DialogResult = true;
        }
    }
}
