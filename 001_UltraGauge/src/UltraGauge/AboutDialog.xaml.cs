/*
 * Sets the owner window and fills the name and version text from the executing assembly, after
 * InitializeComponent has created the text blocks.
 */
using System.Reflection;
using System.Windows;

namespace UltraGauge
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            nameTextBlock.Text = assembly.Name;
            versionTextBlock.Text = assembly.Version.ToString();
        }
    }
}
