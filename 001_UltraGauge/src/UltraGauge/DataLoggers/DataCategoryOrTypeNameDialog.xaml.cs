/*
 * A dialog for adding or renaming either a data category or a data type within a category. The
 * constructor picks the title and prefilled text from which old names were passed in. OK trims the
 * entry and, when the name is new or changed, checks it with the profile manager before closing.
 * Callers read Cancelled and Text after the window closes. The window's layout is applied on first
 * activation and saved on every close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Configuration;

namespace UltraGauge.DataLoggers
{
    /// <summary>
    /// Interaction logic for DataCategoryOrTypeNameDialog.xaml
    /// </summary>
    public partial class DataCategoryOrTypeNameDialog : Window
    {
        /// <summary>
        /// Makes sure the saved layout is applied only on the first activation, not each time the
        /// window regains focus.
        /// </summary>
        private bool locHasBeenActivatedBefore;
        private bool isForCategory;
        private string oldCategoryName;
        private string oldDataTypeName;
        private string text = "";
        /// <summary>
        /// Starts true so that any close other than a successful OK, including the close button,
        /// counts as cancelled.
        /// </summary>
        private bool cancelled = true;

        public DataCategoryOrTypeNameDialog(bool isForCategory, string oldCategoryName, string oldDataTypeName)
        {
            InitializeComponent();
            this.isForCategory = isForCategory;
            this.oldCategoryName = oldCategoryName;
            this.oldDataTypeName = oldDataTypeName;

            if (isForCategory)
            {
                // A new category (no old name) keeps the title and text from the markup.
                if (oldCategoryName != null)
                {
                    Title = "Edit Category Name";
                    textBox.Text = oldCategoryName;
                }
            }
            else
            {
                if (oldDataTypeName == null)
                {
                    Title = "Add Data Type Name";
                }
                else
                {
                    Title = "Edit Data Type Name";
                    textBox.Text = oldDataTypeName;
                }

                groupBox.Header = "New Data Type Name";
            }

            // Makes the dialog its own binding source, so bindings resolve against its public
            // properties.
            DataContext = this;

            textBox.Focus();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!locHasBeenActivatedBefore)
            {
                LayoutSettings.Instance().DataCategoryLayout().ApplyToWindow(this);
                locHasBeenActivatedBefore = true;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // Runs on every close, whether it was OK or cancel, so the last size and position are
            // always saved.
            LayoutSettings.Instance().DataCategoryLayout().CaptureFromWindow(this);
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            text = textBox.Text.Trim();

            if (isForCategory)
            {
                // An unchanged name skips validation, so renaming to the same name always
                // succeeds.
                if (oldCategoryName == null || !oldCategoryName.Equals(text))
                {
                    string errMsg;
                    if (!DataProfileManager.Singleton.IsDataCategoryNameValid(text, out errMsg))
                    {
                        MessageBox.Show(errMsg, "Error Adding Category");
                        // Returning leaves the dialog open with cancelled still true, so the user
                        // can correct the name.
                        return;
                    }
                }
            }
            else
            {
                if (oldDataTypeName == null || !oldDataTypeName.Equals(text))
                {
                    string errMsg;
                    // A data type is checked against the category it belongs to, passed in as
                    // oldCategoryName.
                    if (!DataProfileManager.Singleton.IsDataTypeNameValid(oldCategoryName, text, out errMsg))
                    {
                        MessageBox.Show(errMsg, "Error Adding Data Type");
                        return;
                    }
                }
            }

            cancelled = false;
            Close();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Holds the trimmed entry only after a successful OK, and an empty string before that;
        /// setting it does not change the text box.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        public bool Cancelled
        {
            get
            {
                return cancelled;
            }
        }

    }
}
