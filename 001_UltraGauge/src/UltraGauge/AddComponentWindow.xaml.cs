using System.ComponentModel;
using System.Windows;
using Configuration;

namespace UltraGauge
{
    /// <summary>
    /// Lists the registered component types; OK hands back the chosen type's prototype, from which
    /// the designer makes the new component.
    /// </summary>
    public partial class AddComponentWindow : Window
    {
        public AddComponentWindow()
        {
            InitializeComponent();
            LayoutSettings.Instance().AddComponentLayout().ApplyToWindow(this);

            componentListBox.ItemsSource = GaugeManager.Singleton.Components;
            componentListBox.SelectedIndex = 0;
        }

        public Component SelectedComponent
        {
            get { return (Component)componentListBox.SelectedItem; }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            LayoutSettings.Instance().AddComponentLayout().CaptureFromWindow(this);
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (componentListBox.SelectedItem != null)
            {
                DialogResult = true;
            }
        }
    }
}
