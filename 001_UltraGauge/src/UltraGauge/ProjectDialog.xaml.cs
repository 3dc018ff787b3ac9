/*
 * Provides one WPF dialog that serves four jobs: creating, opening or saving a project under a new
 * name, and saving a project as a template. The constructor picks a title, the visible groups and
 * a starting name for the mode. In the modes that produce a name, a " (n)" suffix is added until
 * ProjectManager reports the name unique. On first activation the dialog restores its placement,
 * column widths, sort column, sort direction and last template from LayoutSettings, and it writes
 * them back on closing. OK and double-click check the selection or name, ask before replacing a
 * duplicate, clear mCancelled and close. The caller then reads Cancelled, ProjectName,
 * ChosenProject and ChosenTemplate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using UltraGauge.Help;
using Configuration;
using ProjectWindow;

namespace UltraGauge
{
    public partial class ProjectDialog : Window
    {
        /// <summary>
        /// The mode decides the title, which groups show, whether names are checked against
        /// projects or templates, and which cache is refreshed and which directory is opened.
        /// </summary>
        public enum DialogMode
        {
            NewProject = 0, OpenProject = 1, SaveAsProject = 2, SaveProjectAsTemplate = 3
        }
        
        /// <summary>
        /// Fixed in the constructor; nearly every handler branches on it.
        /// </summary>
        private DialogMode mDialogMode;
        /// <summary>
        /// Activated fires each time the window regains focus, so this flag limits the restore work
        /// to the first activation.
        /// </summary>
        private bool mShown = false;
        private string mInitProjectName;
        private string mProjectName;
        /// <summary>
        /// Set only in OpenProject mode, by okButton_Click or a double-click; otherwise it stays
        /// null.
        /// </summary>
        private string mChosenProject;
        /// <summary>
        /// The current sort column. FormatHeader compares against it to decide whether to toggle,
        /// and OnClosing saves its index.
        /// </summary>
        private GridViewColumn mLastHeaderClicked;
        private ListSortDirection mLastDirection;
        /// <summary>
        /// Starts true, so any close that does not pass through the success paths of okButton_Click
        /// or OnDoubleClickOnItem reports a cancel.
        /// </summary>
        private bool mCancelled = true;

        public ProjectDialog(DialogMode dialogMode, string projectName)
        {
            try
            {
                InitializeComponent();

                mDialogMode = dialogMode;
                mInitProjectName = projectName;
                mProjectName = projectName;

                // For NewProject the name passed in is ignored and "Untitled" is used: if
                // "Untitled" and "Untitled (1)" exist, the result is "Untitled (2)".
                switch (mDialogMode)
                {
                    case DialogMode.NewProject:
                        this.Title = "Create a new project";
                        mProjectName = "Untitled";
                        UniquifyProjectName();
                        okButton.IsEnabled = true;
                        UltraGaugeHelpProvider.SetHelpKeyword(this, "Ultragauge_Designer/Project/UGDPRJCreateProject.htm");
                        break;
                    case DialogMode.OpenProject:
                        // Hides the name and template groups and zeroes their two grid rows, so
                        // the list fills the dialog. OK is then driven by
                        // projectListBox_SelectionChanged.
                        nameGroupBox.Visibility = Visibility.Collapsed;
                        templateGroupBox.Visibility = Visibility.Collapsed;
                        mainGrid.RowDefinitions[0].Height = new GridLength(0);
                        mainGrid.RowDefinitions[1].Height = new GridLength(0);
                        break;
                    case DialogMode.SaveAsProject:
                        this.Title = "Save As Project";
                        // For example "Gauge" becomes "Gauge - Copy", or "Gauge - Copy (1)" if
                        // that name is already taken by a project.
                        mProjectName = projectName + " - Copy";
                        UniquifyProjectName();
                        okButton.IsEnabled = true;
                        templateGroupBox.Visibility = Visibility.Collapsed;
                        mainGrid.RowDefinitions[1].Height = new GridLength(0);
                        UltraGaugeHelpProvider.SetHelpKeyword(this, "Ultragauge_Designer/Project/UGDPRJSaveProjectAs.htm");
                        break;
                    case DialogMode.SaveProjectAsTemplate:
                        this.Title = "Save As Template";
                        mProjectName = projectName + " - Copy";
                        // Uniqueness here is checked against templates, not projects, because the
                        // result is saved as a template.
                        UniquifyTemplateName();
                        okButton.IsEnabled = true;
                        templateGroupBox.Visibility = Visibility.Collapsed;
                        mainGrid.RowDefinitions[1].Height = new GridLength(0);
                        nameGroupBox.Header = "Template Name";
                        listGroupBox.Header = "Template List";
                        enterNamePromptLabel.Text = "Please enter a name for this template:";
                        openProjectDirectoryButton.Content = "Open Template Directory";
                        UltraGaugeHelpProvider.SetHelpKeyword(this, "Ultragauge_Designer/Project/UGDPRJSaveAsTemplate.htm");
                        break;
                }

                // Sorts the template combo by its Name property, separately from the list view's
                // header-driven sort.
                templateComboBox.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

                // Lets bindings resolve ProjectList, TemplateList and ProjectName against the
                // dialog itself.
                this.DataContext = this;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser constructor: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        /// <summary>
        /// Name of selected project.
        /// </summary>
        public string ProjectName
        {
            get { return mProjectName; }

            set 
            { 
                // The name is stored untrimmed and trimmed only in okButton_Click. A value of "  "
                // disables OK because its trimmed length is 0.
                mProjectName = value;
                okButton.IsEnabled = value.Trim().Length > 0; 
            }
        }

        /// <summary>
        /// Whether the user cancelled this dialog.
        /// </summary>
        public bool Cancelled
        {
            get { return mCancelled; }
        }

        public ObservableCollection<ProjectManager.ProjectInfo> ProjectList
        {
            // Returns the manager's project cache directly, so the list shows whatever that
            // collection holds.
            get { return ProjectManager.Singleton.ProjectCache; }
        }

        public ObservableCollection<ProjectManager.ProjectInfo> TemplateList
        {
            get { return ProjectManager.Singleton.TemplateCache; }
        }

        /// <summary>
        /// The name of the selected project, if in "Open Project" mode.
        /// </summary>
        public string ChosenProject
        {
            get { return mChosenProject; }
        }

        /// <summary>
        /// The name of the template chosen, if in "New Project" mode ("None" or null for none).
        /// </summary>
        public string ChosenTemplate
        {
            get
            {
                // Computed from the combo's current selection each time it is read rather than
                // stored; it is null when nothing is selected.
                ProjectManager.ProjectInfo templateInfo = templateComboBox.SelectedItem as ProjectManager.ProjectInfo;
                return templateInfo == null ? null : templateInfo.Name;
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            try
            {
                // Only run one time, when form is first activated.
                if (!mShown)
                {
                    mShown = true;

                    // Restore the window's size and position from last time.
                    ProjectWindowState state = LayoutSettings.Instance().NameSettings();
                    // GetSortColumn is used as an index into gridView.Columns; an out-of-range
                    // saved index throws and lands in the catch below.
                    state.ShowWindow(this);
                    nameColumn.Width = state.GetNameColumnWidth();
                    createdColumn.Width = state.GetCreatedColumnWidth();
                    modifiedColumn.Width = state.GetModifiedColumnWidth();
                    mLastHeaderClicked = gridView.Columns[state.GetSortColumn()];
                    // FormatHeader toggles the direction, so start from the opposite one.
                    mLastDirection = state.GetSortDirection() != (int)ListSortDirection.Ascending ?
                        ListSortDirection.Ascending : ListSortDirection.Descending;
                    // mLastHeaderClicked already equals this column, so FormatHeader takes its
                    // toggle branch. A saved Ascending becomes Descending above, then Ascending
                    // again here, restoring both the sort and the arrow.
                    FormatHeader(mLastHeaderClicked);

                    if (mDialogMode == DialogMode.OpenProject)
                    {
                        // Preselects the first row in the current sort order so OK is usable at
                        // once; the count check skips this when there are no projects.
                        if (projectListBox.Items.Count > 0)
                        {
                            projectListBox.SelectedIndex = 0;
                        }
                        projectListBox.Focus();
                    }
                    else if (mDialogMode == DialogMode.NewProject)
                    {
                        foreach (ProjectManager.ProjectInfo info in templateComboBox.Items)
                        {
                            // The last template is matched case-insensitively. Setting
                            // SelectedItem raises templateComboBox_SelectionChanged, which writes
                            // the same name back to the settings.
                            if (info.Name.Equals(state.GetLastTemplate(),
                                StringComparison.CurrentCultureIgnoreCase))
                            {
                                templateComboBox.SelectedItem = info;
                                break;
                            }
                        }

                        // Falls back to the first template when the saved one no longer exists or
                        // none was saved.
                        if (templateComboBox.SelectedItem == null)
                        {
                            templateComboBox.SelectedIndex = 0;
                        }
                        projectNameTextBox.Focus();
                    }
                    else
                    {
                        projectNameTextBox.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.OnActivated: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            try
            {
                // Preserve the dialog's size and position for last time.
                ProjectWindowState state = LayoutSettings.Instance().NameSettings();
                // Widths are cast to int, truncating fractions (120.7 becomes 120). These values
                // and the sort settings are what OnActivated reads back next time.
                state.HideWindow(this);
                state.SetNameColumnWidth((int)nameColumn.ActualWidth);
                state.SetCreatedColumnWidth((int)createdColumn.ActualWidth);
                state.SetModifiedColumnWidth((int)modifiedColumn.ActualWidth);
                state.SetSortColumn(gridView.Columns.IndexOf(mLastHeaderClicked));
                // Stores the direction that is actually applied; OnActivated inverts it before
                // calling FormatHeader so that the toggle lands back on it.
                state.SetSortDirection((int)mLastDirection);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.OnClosing: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        private void templateComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Only NewProject shows the template combo, so only that mode records a choice.
            if (mDialogMode == DialogMode.NewProject)
            {
                ProjectManager.ProjectInfo projectInfo = (ProjectManager.ProjectInfo)templateComboBox.SelectedItem;
                if (projectInfo != null)
                {
                    // Save the default project template name.
                    LayoutSettings.Instance().NameSettings().SetLastTemplate(projectInfo.Name);
                }
            }
        }

        private void SortProjects(string sortBy, ListSortDirection direction)
        {
            // Works on the default collection view of the list's source. Clearing first leaves
            // exactly one sort key; sortBy must name a property of ProjectInfo.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(projectListBox.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void FormatHeader(GridViewColumn header)
        {
            ListSortDirection newDirection;
            // Clicking the same column flips the direction, and clicking a new column always
            // starts Ascending.
            if (header == mLastHeaderClicked)
            {
                newDirection = mLastDirection == ListSortDirection.Ascending ?
                    ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                newDirection = ListSortDirection.Ascending;
            }

            // The header text doubles as the sort property path, so each column's header string
            // must match a ProjectInfo property name.
            string header_text = header.Header as string;
            SortProjects(header_text, newDirection);

            // Shows the arrow on the sorted column; the block below removes it from the previously
            // sorted column so only one arrow shows.
            header.HeaderTemplate = newDirection == ListSortDirection.Ascending ?
                Resources["HeaderTemplateArrowUp"] as DataTemplate
                : Resources["HeaderTemplateArrowDown"] as DataTemplate;

            if (mLastHeaderClicked != null && mLastHeaderClicked != header)
            {
                mLastHeaderClicked.HeaderTemplate = null;
            }
            mLastHeaderClicked = header;
            mLastDirection = newDirection;
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only respond to header clicks.
                GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
                if (headerClicked == null)
                {
                    return;
                }

                // Ignore right padding in the header.
                if (headerClicked.Role == GridViewColumnHeaderRole.Padding)
                {
                    return;
                }

                // The header's Column is what FormatHeader compares with mLastHeaderClicked and
                // decorates.
                FormatHeader(headerClicked.Column);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.GridViewColumnHeader_Click: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        private void refreshButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Re-enumerates the templates in template mode and the projects in every other
                // mode.
                if (mDialogMode == DialogMode.SaveProjectAsTemplate)
                {
                    ProjectManager.Singleton.EnumerateTemplates();
                }
                else
                {
                    ProjectManager.Singleton.EnumerateProjects();
                }

                this.DataContext = this;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.refreshButton_Click: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        private void openDir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens Explorer on the templates root in template mode, otherwise on the projects
                // root. A failure is reported to the user and its stack is traced.
                if (mDialogMode == DialogMode.SaveProjectAsTemplate)
                {
                    Process.Start("explorer.exe", ProjectManager.Singleton.TemplatesRootDir);
                }
                else
                {
                    Process.Start("explorer.exe", ProjectManager.Singleton.ProjectsRootDir);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open explorer:\n" + ex.Message, "Open Directory");
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        private void projectListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mDialogMode == DialogMode.OpenProject)
                {
                    // In OpenProject, OK is enabled exactly while a row is selected (SelectedIndex
                    // -1 means none).
                    okButton.IsEnabled = projectListBox.SelectedIndex != -1;
                }
                else
                {
                    // In naming modes, clicking an existing item copies its name into the text
                    // box, making it the target that okButton_Click will offer to replace.
                    if (projectListBox.SelectedIndex >= 0)
                    {
                        ProjectManager.ProjectInfo projectInfo = (ProjectManager.ProjectInfo)projectListBox.SelectedItem;
                        projectNameTextBox.Text = projectInfo.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.projectListBox_SelectionChanged: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mDialogMode == DialogMode.OpenProject)
                {
                    if (projectListBox.SelectedItem == null)
                    {
                        MessageBox.Show("Please select a project to open.",
                            "No Project Selected");
                        return;
                    }

                    // Items are cast to ProjectInfo, and only the name is handed back to the
                    // caller.
                    mChosenProject = ((ProjectManager.ProjectInfo)projectListBox.SelectedItem).Name;
                }
                else
                {
                    // The trimmed name is stored back, so ProjectName returns it trimmed after OK.
                    mProjectName = mProjectName.Trim();

                    if (mDialogMode == DialogMode.SaveProjectAsTemplate)
                    {
                        // A name that already exists is not run through IsTemplateNameValid;
                        // answering Yes accepts it as the one to replace, and anything else keeps
                        // the dialog open.
                        if (!ProjectManager.Singleton.IsTemplateNameUnique(mProjectName))
                        {
                            MessageBoxResult YesNo = MessageBox.Show("A template with the name \"" +
                                mProjectName + "\" already exists.\n\nDo you want to replace the existing template?",
                                "Duplicate Template Name", MessageBoxButton.YesNo);
                            if (YesNo != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        else
                        {
                            string error;
                            // A new template name must pass the manager's validity check, whose
                            // error text is shown as-is.
                            if (!ProjectManager.Singleton.IsTemplateNameValid(mProjectName, out error))
                            {
                                MessageBox.Show(error, "Invalid Template Name");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Same rules as the template branch, checked against projects: a duplicate
                        // asks for confirmation, and a new name must pass IsProjectNameValid.
                        if (!ProjectManager.Singleton.IsProjectNameUnique(mProjectName))
                        {
                            MessageBoxResult YesNo = MessageBox.Show("A project with the name \"" +
                                mProjectName + "\" already exists.\n\nDo you want to replace the existing project?",
                                "Duplicate Project Name", MessageBoxButton.YesNo);
                            if (YesNo != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        else
                        {
                            string error;
                            if (!ProjectManager.Singleton.IsProjectNameValid(mProjectName, out error))
                            {
                                MessageBox.Show(error, "Invalid Project Name");
                                return;
                            }
                        }
                    }
                }

                // This is reached only after every check passes. The flag is cleared before Close
                // so that the caller sees success.
                mCancelled = false;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.okButton_Click: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaves mCancelled true, so the caller treats the dialog as cancelled.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception in ProjectChooser.cancelButton_Click: " +
                    ex.Message + "\n\nSee trace window for details." + ex.StackTrace);
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the enclosing ListViewItem, so
        /// double-clicks on headers or empty space do nothing.
        /// </summary>
        protected void OnDoubleClickOnItem(object sender, RoutedEventArgs e)
        {
            DependencyObject src = e.OriginalSource as DependencyObject;
            if (src != null)
            {
                for (DependencyObject p = src; p != null; p = VisualTreeHelper.GetParent(p))
                {
                    ListViewItem item = p as ListViewItem;
                    if (item != null)
                    {
                        ProjectManager.ProjectInfo projectInfo = item.Content as ProjectManager.ProjectInfo;
                        if (projectInfo != null)
                        {
                            // OpenProject opens the clicked item immediately, taking the same
                            // success path as OK.
                            if (mDialogMode == DialogMode.OpenProject)
                            {
                                mChosenProject = projectInfo.Name;
                                mCancelled = false;
                                this.Close();
                            }
                            else
                            {
                                ProjectManager.ProjectInfo pInfo = (ProjectManager.ProjectInfo)projectListBox.SelectedItem;
                                projectNameTextBox.Text = pInfo.Name;
                                // Runs the full OK logic, including the duplicate prompt.
                                // okButton_Click does not read its sender or event arguments, so
                                // null is passed for both.
                                okButton_Click(null, null);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each suffix is built from the original base, so names go "X (1)", "X (2)" rather than "X
        /// (1) (2)". The loop ends when the manager first reports the name unique.
        /// </summary>
        private void UniquifyProjectName()
        {
            string old_name = mProjectName;
            int i = 1;
            while (!ProjectManager.Singleton.IsProjectNameUnique(mProjectName))
            {
                mProjectName = old_name + " (" + i + ")";
                i++;
            }
        }

        /// <summary>
        /// Same suffixing as UniquifyProjectName, checked against existing template names.
        /// </summary>
        private void UniquifyTemplateName()
        {
            string old_name = mProjectName;
            int i = 1;
            while (!ProjectManager.Singleton.IsTemplateNameUnique(mProjectName))
            {
                mProjectName = old_name + " (" + i + ")";
                i++;
            }
        }
    }
}
