/*
 * Edits a split's name through data binding. OK pushes the typed name to the bound source and
 * clears Cancelled. The window layout is applied on opening and recorded on closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace UltraGauge
{
    /// <summary>
    /// Names a split; its DataContext is the DataProfile.SplitElement, which changes only on OK.
    /// </summary>
    public partial class SplitDialog : Window
    {
        private bool cancelled = true;

        public SplitDialog()
        {
            InitializeComponent();
            Configuration.LayoutSettings.Instance().SplitLayout().ApplyToWindow(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            Configuration.LayoutSettings.Instance().SplitLayout().CaptureFromWindow(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Writes the text box's value into its binding source before closing.
            nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            cancelled = false;
            Close();
        }

        public bool Cancelled { get { return cancelled; } }
    }
}
