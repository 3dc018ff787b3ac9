using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Dialog to prompt the user for Data Column Mappings of a DataProfile
    /// </summary>
    public partial class DataColumnMappingDialog : Window
    {
        private bool loaded = false;
        private bool cancelled = true;
        private DataProfile dataProfile;
        private List<string> inputDataColumns = new List<string>();
        private DataProfile.ColumnMapping oldColumnMapping;
        private DataProfile.ColumnMapping newColumnMapping;

        /// <summary>
        /// Create a new DataColumnMappingDialog
        /// </summary>
        /// <param name="profile">The DataProfile owning the DataColumn(s)</param>
        public DataColumnMappingDialog(DataProfile profile)
            : this(profile, null)
        {
        }

        /// <summary>
        /// Create a new DataColumnMappingDialog
        /// </summary>
        /// <param name="profile">The DataProfile owning the DataColumn(s)</param>
        /// <param name="oldColumnMapping">The DataProfile.ColumnMapping</param>
        public DataColumnMappingDialog(DataProfile profile, DataProfile.ColumnMapping oldColumnMapping)
        {
            InitializeComponent();

            this.dataProfile = profile;
            this.oldColumnMapping = oldColumnMapping;

            if (this.oldColumnMapping != null)
            {
                this.okButton.Content = "Update";
            }

            // The trailing columns of DataColumns are taken to be the lap-related calculated
            // columns, one per name in LAP_RELATED_CALCULATED_DATA_TYPE_NAMES, so they are dropped
            // from the input list. For example, 12 columns with 3 such names offer the first 9. If
            // the count is at most the number of names, the list stays empty.
            int size = profile.DataColumns.Count - DataProfileManager.LAP_RELATED_CALCULATED_DATA_TYPE_NAMES.Length;

            for (int i = 0; i < size; i++)
            {
                DataProfile.DataColumn column = profile.DataColumns[i];

                this.inputDataColumns.Add(column.Name);
            }

            // Bindings for all three combo boxes resolve against this window, so the data context
            // has to be set before any selection is made. dataCategoriesSelectionChanged also
            // ignores changes made while it is still null.
            this.DataContext = this;

            // The sort path is given as DataProfileManager.CATEGORY and applies to the
            // KeyValuePair items of the categories dictionary. Index 0 is then the first item in
            // sorted order, not the first dictionary entry.
            this.dataCategoriesComboBox.Items.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(DataProfileManager.CATEGORY,
                    System.ComponentModel.ListSortDirection.Ascending));

            this.dataTypesComboBox.Items.SortDescriptions.Add(
                new System.ComponentModel.SortDescription(DataProfileManager.NAME,
                    System.ComponentModel.ListSortDirection.Ascending));

            this.inputDataColumnComboBox.Focus();
        }

        /// <summary>
        /// Overriden to update the state of the window components
        /// </summary>
        /// <param name="e">not used</param>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Activation happens every time the window regains focus. The flag makes registration
            // and the restoring of the old mapping run only once, so later activations do not
            // overwrite the user's edits.
            if (!this.loaded)
            {
                Configuration.LayoutSettings.Instance().DataColumnMappingLayout().ApplyToWindow(this);

                if (this.oldColumnMapping != null)
                {
                    // Items has to be iterated here rather than the dictionary itself, so that a
                    // match is the exact object the combo box holds.
                    foreach (KeyValuePair<string, DataProfileManager.DataCategory> kvp in this.dataCategoriesComboBox.Items)
                    {
                        if (kvp.Key.Equals(this.oldColumnMapping.DataType.Category))
                        {
                            // Setting the category raises dataCategoriesSelectionChanged, which
                            // rebinds dataTypesComboBox. Its Items therefore hold the types of
                            // this category before the inner loop runs.
                            this.dataCategoriesComboBox.SelectedItem = kvp;
                            foreach (DataProfileManager.DataType dataType in this.dataTypesComboBox.Items)
                            {
                                if (dataType.Name.Equals(this.oldColumnMapping.DataType.Name))
                                {
                                    this.dataTypesComboBox.SelectedItem = dataType;
                                    break;
                                }
                            }
                            break;
                        }
                    }

                    // This is the matcher text the user typed, not necessarily an existing column
                    // name, because matching may be by contained text.
                    this.inputDataColumnComboBox.Text = this.oldColumnMapping.InputColumnMatcher.MatchString;
                    this.containsRadioButton.IsChecked = (this.oldColumnMapping.InputColumnMatcher.Mode == DataProfile.StringMatcher.MatchMode.Contains);
                    // IsChecked is a bool?, and negating it keeps it non-null here because it was
                    // just set from a bool.
                    this.matchesRadioButton.IsChecked = !this.containsRadioButton.IsChecked;
                    this.ignoreCaseCheckBox.IsChecked = this.oldColumnMapping.InputColumnMatcher.IgnoreCase;
                }

                // This also covers an old mapping whose category is no longer in the mappable set:
                // the first sorted category is selected instead. With no categories at all, the
                // index stays -1.
                if (this.dataCategoriesComboBox.SelectedIndex == -1)
                {
                    this.dataCategoriesComboBox.SelectedIndex = 0;
                }

                this.loaded = true;
            }
        }

        /// <summary>
        /// Cleans up on closing
        /// </summary>
        /// <param name="e">unused</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // Every close path, OK and Cancel, passes through here, so the registration made in
            // OnActivated is always removed.
            Configuration.LayoutSettings.Instance().DataColumnMappingLayout().CaptureFromWindow(this);
        }

        /// <summary>
        /// To change the items of the data types combo box
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">event args handled</param>
        private void dataCategoriesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;

            if (this.DataContext == null)
            {
                return;
            }

            // An empty selection is replaced with the first category. The resulting nested
            // SelectionChanged does the rebinding, so this call returns early.
            if (this.dataCategoriesComboBox.SelectedIndex == -1)
            {
                this.dataCategoriesComboBox.SelectedIndex = 0;
                return;
            }

            // The data context is nulled and then reset so the DataTypes binding is evaluated
            // again. The data context is the same object both times, so assigning it once would
            // not refresh the list.
            this.dataTypesComboBox.DataContext = null;
            this.dataTypesComboBox.DataContext = this;

            if (this.dataTypesComboBox.Items.Count > 0)
            {
                this.dataTypesComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loaded the data types combo box so select index 0 if there are items in
        /// the combo's list.
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void dataTypesComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            // This runs when there was no category change to select a type, for example when the
            // first category was already selected before the combo box loaded. An existing
            // selection is kept.
            if (this.dataTypesComboBox.Items.Count > 0 &&
                this.dataTypesComboBox.SelectedIndex < 0)
            {
                this.dataTypesComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Save the user's selections and close this dialog
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">event args handle</param>
        private void okButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // Trim guards against whitespace-only input. The Text of an editable combo box is
            // used, so free text is accepted, not only listed columns.
            if (string.IsNullOrEmpty(this.inputDataColumnComboBox.Text.Trim()) ||
                this.dataCategoriesComboBox.SelectedIndex < 0 ||
                this.dataTypesComboBox.SelectedIndex < 0)
            {
                MessageBox.Show("Select an input data column, data category, and data type.");
                return;
            }

            DataProfileManager.DataType dataType =
                (DataProfileManager.DataType)this.dataTypesComboBox.SelectedItem;

            // A new DataType is built rather than reusing the selected one, so the mapping does
            // not share the manager's instance.
            this.newColumnMapping = new DataProfile.ColumnMapping(
                new DataProfile.StringMatcher(this.matchesRadioButton.IsChecked.GetValueOrDefault() ? DataProfile.StringMatcher.MatchMode.Matches : DataProfile.StringMatcher.MatchMode.Contains,
                    this.ignoreCaseCheckBox.IsChecked.GetValueOrDefault(), this.inputDataColumnComboBox.Text),
                new DataProfileManager.DataType(dataType.Category, dataType.Name, dataType.IsReadOnly));

            // Cancelled starts as true, and closing by any other path leaves it true.
            // NewColumnMapping is set only on this path.
            this.cancelled = false;

            this.Close();
        }

        /// <summary>
        /// Cancel and just close this window
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">event args handled</param>
        private void cancelButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            this.Close();
        }

        /// <summary>
        /// Whether the user changes were cancelled or not
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return this.cancelled;
            }
        }

        /// <summary>
        /// The new column mapping generated on an okButtonClicked event. Only
        /// valid when Cancelled is false.
        /// </summary>
        public DataProfile.ColumnMapping NewColumnMapping
        {
            get
            {
                return this.newColumnMapping;
            }
        }

        /// <summary>
        /// The input data columns for this dialog's data profile collection
        /// </summary>
        public IList<string> InputDataColumns
        {
            get
            {
                return this.inputDataColumns;
            }
        }

        /// <summary>
        /// All the data type categories available for mapping
        /// </summary>
        public IDictionary<string, DataProfileManager.DataCategory> DataTypeCategories
        {
            get
            {
                return DataProfileManager.Singleton.MappableDataTypes;
            }
        }

        /// <summary>
        /// The subset of data types for the current category selected by the ucser
        /// </summary>
        public IList<DataProfileManager.DataType> DataTypes
        {
            get
            {
                if (this.dataCategoriesComboBox.SelectedIndex < 0)
                {
                    // A null result gives dataTypesComboBox an empty item list until a category is
                    // selected.
                    return null;
                }

                return ((KeyValuePair<string, DataProfileManager.DataCategory>)this.dataCategoriesComboBox.SelectedItem).Value.DataTypes;
            }
        }
    }
}
