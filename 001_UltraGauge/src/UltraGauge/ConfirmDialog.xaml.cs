/*
 * A dialog for choosing a data profile category, a data type within it and an input name for a
 * gauge. The first constructor starts a new input; the second edits an existing one. On first
 * activation the dialog either restores the combo boxes to the edited type or fills the name from
 * the default type. After that, changing the type renames the input only while the name is still
 * the automatic one. OK validates the name and copies the chosen type; any other way of closing
 * leaves Cancelled true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using UltraGauge.Help;
using Configuration;

namespace UltraGauge {
    public partial class InputNameDialog : Window {
        /// <summary>
        /// Guards the one-time setup in OnActivated. It also makes the type selection handler
        /// ignore changes made before that setup ends.
        /// </summary>
        private bool loaded;
        private Gauge gauge;
        private String prevName;
        private DataProfileManager.DataType inputType;
        /// <summary>
        /// The type selected before the current one, used to tell whether the name is still the one
        /// filled in automatically.
        /// </summary>
        private DataProfileManager.DataType prevType;
        private bool fromFastestLapSamePos;
        private String inputName = "";
        private bool cancelled = true;

        public InputNameDialog(Gauge gauge) {
            InitializeComponent();

            this.gauge = gauge;

            this.DataContext = this;

            dataCategoriesComboBox.SelectedIndex = 0;
            dataTypesComboBox.SelectedIndex = 0;

            dataCategoriesComboBox.Focus();

            dataCategoriesComboBox.Items.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
            dataTypesComboBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        public InputNameDialog(Gauge gauge, String inputName, DataProfileManager.DataType inputType, bool fromFastestLapSamePos) {
            InitializeComponent();

            this.gauge = gauge;

            // The original name lets OK skip validation when the name is unchanged.
            this.prevName = inputName;
            this.inputName = inputName;

            this.inputType = inputType;

            this.fastestLapSamePosCheckBox.IsChecked = fromFastestLapSamePos;

            this.DataContext = this;

            // The underscore makes V the access key of the button.
            okButton.Content = "Sa_ve";

            UltraGaugeHelpProvider.SetHelpKeyword(this, "Input_Name_and_Type");

            inputNameTextBox.Focus();

            dataCategoriesComboBox.Items.SortDescriptions.Add(new SortDescription("Key", ListSortDirection.Ascending));
            dataTypesComboBox.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);

            if (!loaded) {
                LayoutSettings.Instance().InputNameLayout().ApplyToWindow(this);

                // Edit mode: find the category whose Key equals the type's Category, then the type
                // with the same Name. Selecting the category fires its handler, which rebinds the
                // type list before the inner loop searches it. The type handler returns early here
                // because loaded is still false, so the edited name is kept.
                if (prevType == null && inputType != null) {
                    prevType = inputType;
                    foreach (KeyValuePair<String, DataProfileManager.DataCategory> item in dataCategoriesComboBox.Items) {
                        if (item.Key.Equals(inputType.Category)) {
                            dataCategoriesComboBox.SelectedItem = item;
                            foreach (DataProfileManager.DataType dataType in dataTypesComboBox.Items) {
                                if (dataType.Name.Equals(inputType.Name)) {
                                    dataTypesComboBox.SelectedItem = dataType;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                } else {
                    // New input: the name defaults to the selected type's name. Setting
                    // DataContext to null and then back to this forces the text box to read
                    // InputName again, because no change notification is raised.
                    DataProfileManager.DataType dataType = (DataProfileManager.DataType)dataTypesComboBox.SelectedItem;
                    inputName = dataType.Name;
                    inputNameTextBox.DataContext = null;
                    inputNameTextBox.DataContext = this;
                }

                loaded = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);

            // Runs on every close, including cancel, so the window layout is always saved.
            LayoutSettings.Instance().InputNameLayout().CaptureFromWindow(this);
        }

        private void dataCategoriesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // DataContext is still null while InitializeComponent runs, so selections made then
            // are ignored.
            if (this.DataContext == null) return;

            if (dataCategoriesComboBox.SelectedIndex != -1) {
                // Rebinding makes the combo read TypeNames again, which depends on the selected
                // category, and then selects the first type.
                dataTypesComboBox.DataContext = null;
                dataTypesComboBox.DataContext = this;
                dataTypesComboBox.SelectedIndex = 0;
            } else {
                // A cleared selection is forced back to the first category.
                dataCategoriesComboBox.SelectedIndex = 0;
            }
        }

        private void dataTypesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (this.DataContext == null || !loaded) return;
            if (dataTypesComboBox.SelectedIndex == -1) return;
            inputType = (DataProfileManager.DataType)dataTypesComboBox.SelectedItem;
            // The name follows the type when there is no previous type, when the name is blank, or
            // when it still equals the previous type's name. Example: with type "Speed" and name
            // "Speed", choosing "RPM" renames it to "RPM". A typed name such as "Front speed" is
            // kept.
            if (prevType == null || String.IsNullOrEmpty(inputName.Trim()) || inputName.Equals(prevType.Name)) {
                inputName = inputType.Name;
                inputNameTextBox.DataContext = null;
                inputNameTextBox.DataContext = this;
            }
            prevType = inputType;
        }

        private void okButton_Click(object sender, RoutedEventArgs e) {
            inputName = inputName.Trim();
            if (dataTypesComboBox.SelectedIndex < 0) {
                MessageBox.Show("You must select a data profile type in the \"Select a data profile type:\" list.", "No Data Profile Type Selected");
                return;
            }
            // Validation is skipped only in edit mode when the trimmed name matches the original,
            // ignoring case. Renaming "speed" to "Speed" therefore passes without a check.
            if (prevName == null || !prevName.Equals(inputName, StringComparison.CurrentCultureIgnoreCase)) {
                String errMessage = null;
                if (!gauge.IsInputNameValid(inputName, out errMessage)) {
                    MessageBox.Show(errMessage, "Data Profile Name Error");
                    return;
                }
            }
            DataProfileManager.DataType tmpCloneDataType = (DataProfileManager.DataType)dataTypesComboBox.SelectedItem;
            // A new DataType is built from the selected one's fields, so the caller gets an object
            // separate from the list item.
            inputType = new DataProfileManager.DataType(tmpCloneDataType.Category, tmpCloneDataType.Name, tmpCloneDataType.IsReadOnly);
            // An indeterminate (null) check box counts as false.
            fromFastestLapSamePos = fastestLapSamePosCheckBox.IsChecked != null ? (bool)fastestLapSamePosCheckBox.IsChecked : false;
            cancelled = false;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        public IDictionary<String, DataProfileManager.DataCategory> Categories {
            get { return DataProfileManager.Singleton.DataTypes; }
        }

        public IList<DataProfileManager.DataType> TypeNames {
            get {
                // With no category selected there is no type list to show.
                if (dataCategoriesComboBox.SelectedIndex == -1) return null;
                return ((KeyValuePair<String, DataProfileManager.DataCategory>)dataCategoriesComboBox.SelectedItem).Value.DataTypes;
            }
        }

        public DataProfileManager.DataType InputType {
            set { this.inputType = value; }
            get { return inputType; }
        }

        public String InputName {
            set { this.inputName = value; }
            get { return inputName; }
        }

        public bool FromFastestLapSamePos {
            get { return fromFastestLapSamePos; }
        }

        public bool Cancelled {
            get { return this.cancelled; }
        }
    }
}
