/*
 * Lets the user edit every data profile the manager holds, working on copies so that nothing
 * reaches the manager until OK. The constructor copies each profile and remembers the name it had.
 * The edit handlers change the selected copy and add it to the changed set. Refresh rebinds the
 * lists after a change. Deleting a profile records its saved name. OK checks that the names are
 * non-empty and distinct, removes deleted and renamed files from the user profile folder, saves
 * each changed copy there and has the manager enumerate the profiles again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using UltraGauge.Property;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Edits the library's data profiles: name, delimiter, the lines that identify a file, the
    /// column mappings and the calculated columns. Works on copies; OK saves the changed profiles
    /// to the user's profile folder.
    /// </summary>
    public partial class DataProfileDialog : Window
    {
        /// <summary>
        /// The working copies, in the manager's order at load, with new copies appended at the end.
        /// </summary>
        private ObservableCollection<DataProfile> profiles = new ObservableCollection<DataProfile>();
        /// <summary>
        /// Keyed by reference on the copies made at load, each mapped to the name of the profile it
        /// came from. Profiles created with New have no entry, so OK deletes no file for them.
        /// </summary>
        private Dictionary<DataProfile, string> savedNames = new Dictionary<DataProfile, string>();
        /// <summary>
        /// Profiles that OK writes. Deleting a profile takes it out of this set, so it is not
        /// saved.
        /// </summary>
        private HashSet<DataProfile> changed = new HashSet<DataProfile>();
        /// <summary>
        /// Saved names of loaded profiles that were deleted. OK deletes these files before it saves
        /// anything.
        /// </summary>
        private List<string> deletedNames = new List<string>();
        /// <summary>
        /// When null, ProfileWithColumns hands out the selected copy as it is.
        /// </summary>
        private string dataFilePath;

        /// <param name="selectedProfile">The profile to show first (null: the first one).</param>
        /// <param name="dataFilePath">A data file whose columns the mapping dialog offers (may be null).</param>
        public DataProfileDialog(DataProfile selectedProfile, string dataFilePath)
        {
            InitializeComponent();
            Configuration.LayoutSettings.Instance().DataProfileNameLayout().ApplyToWindow(this);
            this.dataFilePath = dataFilePath;
            foreach (DataProfile profile in DataProfileManager.Singleton.Profiles)
            {
                // The dialog edits this copy rather than the manager's profile, so closing without
                // OK leaves the manager's profiles unchanged.
                DataProfile copy = new DataProfile(profile);
                savedNames.Add(copy, profile.Name);
                profiles.Add(copy);
            }
            profilesListBox.ItemsSource = profiles;
            calculatorTypesComboBox.ItemsSource = DataProfileManager.Singleton.Calculators;
            // The copies line up index for index with the manager's list, so the manager's index
            // selects the matching copy. A lookup the list does not contain gives -1, which
            // Math.Max turns into the first profile.
            profilesListBox.SelectedIndex = selectedProfile == null ? 0 : Math.Max(0, DataProfileManager.Singleton.Profiles.IndexOf(
                DataProfileManager.Singleton.GetProfile(selectedProfile.Name)));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Records the window layout, which the constructor applies the next time the dialog
            // opens.
            Configuration.LayoutSettings.Instance().DataProfileNameLayout().CaptureFromWindow(this);
        }

        private DataProfile Selected
        {
            get { return (DataProfile)profilesListBox.SelectedItem; }
        }

        private void Refresh()
        {
            DataProfile profile = Selected;
            // With no selection the editing controls are disabled and still show the previous
            // profile's values.
            profileGrid.IsEnabled = profile != null;
            if (profile == null)
                return;
            nameTextBox.Text = profile.Name;
            delimiterTextBox.Text = profile.Delimiter.ToString();
            // These are plain lists that raise no change events. Assigning the same list again
            // would not make the list box re-read it, so ItemsSource is cleared first.
            lineMatchersListBox.ItemsSource = null;
            lineMatchersListBox.ItemsSource = profile.LineMatchers;
            columnMappingsListBox.ItemsSource = null;
            columnMappingsListBox.ItemsSource = profile.ColumnMappings;
            calculatorsListBox.ItemsSource = null;
            calculatorsListBox.ItemsSource = profile.Calculators;
            // The property editors belong to a calculator selection that the rebinding drops, so
            // they are removed too.
            calculatorPropertiesPanel.Children.Clear();
        }

        /// <summary>
        /// The selected profile with the data file opened (for its columns), or the profile itself.
        /// </summary>
        private DataProfile ProfileWithColumns()
        {
            if (dataFilePath == null)
                return Selected;
            // The file is opened on a copy, so the selected profile's rows and columns stay as
            // they are. On failure the error is dropped and the selected profile is used without
            // the file's columns.
            DataProfile profile = new DataProfile(Selected);
            string error = profile.OpenDataFile(dataFilePath);
            return error == null ? profile : Selected;
        }

        private void Profiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Refresh();
        }

        private void NewProfile_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null)
                return;
            DataProfile profile = new DataProfile(Selected);
            // Copying the same profile twice gives two equal names, and OK refuses to save until
            // one of them is renamed.
            profile.Name = "Copy of " + profile.Name;
            profiles.Add(profile);
            // Marked changed but absent from savedNames, so OK writes it as a new file.
            changed.Add(profile);
            profilesListBox.SelectedItem = profile;
        }

        private void DeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            DataProfile profile = Selected;
            if (profile == null)
                return;
            string savedName;
            // Only profiles loaded at the start have a file to delete. For a profile renamed
            // before deletion, this is still the name it was loaded with.
            if (savedNames.TryGetValue(profile, out savedName))
                deletedNames.Add(savedName);
            // Without this, a deleted profile that had been edited would still be saved on OK.
            changed.Remove(profile);
            profiles.Remove(profile);
            profilesListBox.SelectedIndex = 0;
        }

        private void Name_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs on leaving the box, so typing alone changes nothing. An empty or duplicate name
            // is accepted here and refused on OK.
            if (Selected == null || nameTextBox.Text == Selected.Name)
                return;
            Selected.Name = nameTextBox.Text;
            changed.Add(Selected);
            // The list shows each profile through ToString, which returns its name, and setting
            // Name raises no change event, so the list must redraw.
            profilesListBox.Items.Refresh();
        }

        private void Delimiter_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only a single character counts. Any other text is ignored and the profile keeps its
            // delimiter.
            if (Selected == null || delimiterTextBox.Text.Length != 1 || delimiterTextBox.Text[0] == Selected.Delimiter)
                return;
            Selected.Delimiter = delimiterTextBox.Text[0];
            changed.Add(Selected);
        }

        private void AddLineMatcher_Click(object sender, RoutedEventArgs e)
        {
            FileLineMatcherDialog dialog = new FileLineMatcherDialog("");
            dialog.Owner = this;
            dialog.ShowDialog();
            if (dialog.Cancelled)
                return;
            // Whole-string matching compares the trimmed line with the text; otherwise the text
            // may appear anywhere in the line.
            Selected.LineMatchers.Add(new DataProfile.StringMatcher(
                dialog.MatchWholeString ? DataProfile.StringMatcher.MatchMode.Matches : DataProfile.StringMatcher.MatchMode.Contains,
                dialog.IgnoreCase, dialog.MatchText));
            changed.Add(Selected);
            Refresh();
        }

        private void RemoveLineMatcher_Click(object sender, RoutedEventArgs e)
        {
            if (lineMatchersListBox.SelectedItem == null)
                return;
            Selected.LineMatchers.Remove((DataProfile.StringMatcher)lineMatchersListBox.SelectedItem);
            changed.Add(Selected);
            Refresh();
        }

        private void AddColumnMapping_Click(object sender, RoutedEventArgs e)
        {
            // ProfileWithColumns lets the mapping dialog work with the data file's header names
            // when the file can be read.
            DataColumnMappingDialog dialog = new DataColumnMappingDialog(ProfileWithColumns());
            dialog.Owner = this;
            dialog.ShowDialog();
            if (dialog.Cancelled)
                return;
            // Appended last. GetColumnMapping takes the first mapping whose matcher fits a header,
            // so an earlier mapping matching the same header wins.
            Selected.ColumnMappings.Add(dialog.NewColumnMapping);
            changed.Add(Selected);
            Refresh();
        }

        private void EditColumnMapping_Click(object sender, RoutedEventArgs e)
        {
            DataProfile.ColumnMapping oldMapping = (DataProfile.ColumnMapping)columnMappingsListBox.SelectedItem;
            if (oldMapping == null)
                return;
            DataColumnMappingDialog dialog = new DataColumnMappingDialog(ProfileWithColumns(), oldMapping);
            dialog.Owner = this;
            dialog.ShowDialog();
            if (dialog.Cancelled)
                return;
            // Replaced at the same index, which keeps the mapping's place in that first-match
            // order.
            Selected.ColumnMappings[Selected.ColumnMappings.IndexOf(oldMapping)] = dialog.NewColumnMapping;
            changed.Add(Selected);
            Refresh();
        }

        private void RemoveColumnMapping_Click(object sender, RoutedEventArgs e)
        {
            if (columnMappingsListBox.SelectedItem == null)
                return;
            Selected.ColumnMappings.Remove((DataProfile.ColumnMapping)columnMappingsListBox.SelectedItem);
            changed.Add(Selected);
            Refresh();
        }

        private void AddCalculator_Click(object sender, RoutedEventArgs e)
        {
            Calculator prototype = (Calculator)calculatorTypesComboBox.SelectedItem;
            if (prototype == null)
                return;
            Calculator calculator = prototype.CreateInstance();
            // Calculators that need settings ask for them before they are added.
            if (calculator.ShouldPromptForInfo)
                calculator.PromptForInfo(this);
            Selected.Calculators.Add(calculator);
            changed.Add(Selected);
            Refresh();
            // Refresh has just rebound the list, so selecting now raises
            // Calculators_SelectionChanged, which shows the new calculator's property editors.
            calculatorsListBox.SelectedItem = calculator;
        }

        private void RemoveCalculator_Click(object sender, RoutedEventArgs e)
        {
            if (calculatorsListBox.SelectedItem == null)
                return;
            Selected.Calculators.Remove((Calculator)calculatorsListBox.SelectedItem);
            changed.Add(Selected);
            Refresh();
        }

        /// <summary>
        /// Shows the selected calculator's property editors; each edit is applied to it at once.
        /// </summary>
        private void Calculators_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            calculatorPropertiesPanel.Children.Clear();
            Calculator calculator = (Calculator)calculatorsListBox.SelectedItem;
            if (calculator == null)
                return;
            // Captured now, so each editor's delegate marks the profile that owns this calculator
            // even if the selection later moves.
            DataProfile profile = Selected;
            // Initialized against the profile carrying the data file's columns when the file can
            // be read.
            calculator.Initialize(ProfileWithColumns());
            foreach (PropertyGroup group in calculator.GetPropertyGroups())
            {
                foreach (Property.Property property in group.Properties)
                {
                    // A separate variable per iteration, so each delegate applies its own
                    // property.
                    Property.Property editor = property;
                    editor.InitializeFrom(calculator);
                    editor.AddUIControls(calculatorPropertiesPanel, delegate
                    {
                        // Every control change is written into the calculator at once, and the
                        // list redraws the calculator entries.
                        editor.ApplyTo(calculator);
                        changed.Add(profile);
                        calculatorsListBox.Items.Refresh();
                    });
                }
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (DataProfile profile in profiles)
            {
                // Names are compared exactly, including case. The first empty or repeated name
                // stops the save and keeps the dialog open.
                if (string.IsNullOrEmpty(profile.Name) || !names.Add(profile.Name))
                {
                    MessageBox.Show("Every data profile needs a name of its own: '" + profile.Name + "'.", "Data Profiles");
                    return;
                }
            }

            string dir = DataProfileManager.Singleton.UserProfilesDirectory;
            // Deletions run before the saves. A changed profile that takes a deleted profile's
            // name is therefore written after that file is removed, so it is not removed after
            // being written.
            foreach (string name in deletedNames)
                DataProfileManager.Singleton.DeleteProfile(dir, name);
            foreach (DataProfile profile in changed)
            {
                string savedName;
                // Without this, a renamed loaded profile would leave its old file behind. A
                // profile renamed and then renamed back to its saved name is simply overwritten.
                if (savedNames.TryGetValue(profile, out savedName) && savedName != profile.Name)
                    DataProfileManager.Singleton.DeleteProfile(dir, savedName);
                profile.Save(dir);
            }
            // Runs only after all files are deleted and written.
            DataProfileManager.Singleton.EnumerateProfiles();
            Close();
        }
    }
}
