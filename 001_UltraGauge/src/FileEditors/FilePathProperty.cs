/*
 * Keeps a file-name setting as a bare name in fileName. InitializeFrom reads it from the
 * component, the browse and clear buttons change it through Value, and ApplyTo writes it back.
 * AddUIControls must run before Value is set, because it stores the change callback that every set
 * of Value calls and creates the text box that shows the name. Browsing resolves the picked file
 * against the base directory and copies it there when the two full paths differ, so a name set by
 * browsing refers to a file in that folder.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using UltraGauge.Property;

#endregion

namespace FileEditors
{
    /// <summary>
    /// Edits a file name setting of a component: the file is picked with an open-file dialog,
    /// copied into the base directory (the gauge folder) when it lies elsewhere, and stored by its
    /// bare name. A clear button empties the setting.
    /// </summary>
    public class FilePathProperty : Property
    {
        /// <summary>
        /// Dialog, error and button texts are passed in by the caller and used as given.
        /// </summary>
        private string baseDirectory;
        private string filter;
        private string dialogTitle;
        private string errorCaption;
        private string errorText;
        private string noFileText;
        private string clearText;

        private string fileName;
        private TextBox fileNameTextBox;

        public FilePathProperty(string propertyName, string friendlyName, string baseDirectory,
            object enableDisableObject, string enableDisablePropertyName,
            string filter, string dialogTitle, string errorCaption, string errorText, string noFileText, string clearText)
            : base(propertyName, friendlyName, enableDisableObject, enableDisablePropertyName)
        {
            this.baseDirectory = baseDirectory;
            this.filter = filter;
            this.dialogTitle = dialogTitle;
            this.errorCaption = errorCaption;
            this.errorText = errorText;
            this.noFileText = noFileText;
            this.clearText = clearText;
        }

        public override void InitializeFrom(object component)
        {
            // The value is read along the nested property path and cast to string, so the property
            // must hold a string or null.
            fileName = (string)GetNestedPropertyValue(component, PropertyName);
        }

        public override void ApplyTo(object component)
        {
            SetNestedPropertyValue(component, PropertyName, fileName);
        }

        public override void AddUIControls(StackPanel stackPanel, PropertyChangedDelegate propertyChangedDelegate)
        {
            // Kept so that the Value setter can report each change, whether it comes from browsing
            // or clearing.
            this.propertyChangedDelegate = propertyChangedDelegate;

            Grid grid = AddLabelledGrid(stackPanel);
            ColumnDefinition column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(column);
            column = new ColumnDefinition();
            column.Width = GridLength.Auto;
            grid.ColumnDefinitions.Add(column);

            fileNameTextBox = new TextBox();
            grid.Children.Add(fileNameTextBox);
            // The text box goes in column 1 and the browse and clear buttons in columns 2 and 3.
            Grid.SetColumn(fileNameTextBox, 1);
            // Read-only, so the name changes only through the buttons and a typed path can never
            // bypass the copy into the base directory.
            fileNameTextBox.IsReadOnly = true;
            fileNameTextBox.VerticalAlignment = VerticalAlignment.Center;
            BindEnabledDisabled(fileNameTextBox);
            ShowFileName();

            Button browseButton = new Button();
            grid.Children.Add(browseButton);
            Grid.SetColumn(browseButton, 2);
            browseButton.Content = "...";
            browseButton.VerticalAlignment = VerticalAlignment.Center;
            browseButton.Click += OnClickBrowse;
            BindEnabledDisabled(browseButton);

            Button clearButton = new Button();
            grid.Children.Add(clearButton);
            Grid.SetColumn(clearButton, 3);
            clearButton.Content = clearText;
            clearButton.VerticalAlignment = VerticalAlignment.Center;
            clearButton.Click += OnClickClear;
            BindEnabledDisabled(clearButton);
        }

        private void ShowFileName()
        {
            // A null or empty name shows noFileText in place of a blank box.
            fileNameTextBox.Text = string.IsNullOrEmpty(fileName) ? noFileText : fileName;
        }

        private void OnClickBrowse(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = dialogTitle;
            ofd.Filter = filter;
            // A cancelled dialog leaves the setting and the text box unchanged.
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            try
            {
                // For example, picking dial.png in another folder gives baseDirectory\dial.png as
                // the destination, and "dial.png" is what gets stored.
                string destination = Path.Combine(baseDirectory, Path.GetFileName(ofd.FileName));
                // A file already in the base directory is used in place.
                if (!string.Equals(Path.GetFullPath(ofd.FileName), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
                {
                    // Overwrite is on, so a same-named file already in the base directory is
                    // replaced by the picked one.
                    File.Copy(ofd.FileName, destination, true);
                }
                // The change is applied to the component, which loads the file from its folder.
                Value = Path.GetFileName(destination);
            }
            catch (Exception ex)
            {
                // A failure in the path checks or the copy lands here before Value is set, so the
                // old name stays.
                MessageBox.Show(errorText + " " + ofd.FileName + ": " + ex.Message, errorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnClickClear(object sender, RoutedEventArgs e)
        {
            // The stored null then shows as noFileText.
            Value = null;
        }

        public string Value
        {
            get { return fileName; }
            set
            {
                fileName = value;
                // The text box exists only after AddUIControls, so a set before then updates only
                // the field.
                if (fileNameTextBox != null)
                {
                    ShowFileName();
                }
                // Called on every set, even when the new name equals the old one.
                propertyChangedDelegate();
            }
        }
    }
}
