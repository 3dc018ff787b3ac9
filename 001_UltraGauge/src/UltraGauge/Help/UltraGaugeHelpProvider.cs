using System.Windows;
using System.Windows.Input;

namespace UltraGauge.Help
{
    /// <summary>
    /// Opens the help file at a topic. A window given a keyword opens that topic on F1.
    /// Topics ending in ".htm" are pages of the help file; any other text is an index keyword.
    /// </summary>
    public static class UltraGaugeHelpProvider
    {
        private static readonly DependencyProperty HelpKeywordProperty =
            DependencyProperty.RegisterAttached("HelpKeyword", typeof(string), typeof(UltraGaugeHelpProvider));

        /// <summary>
        /// Path of the help file.
        /// </summary>
        public static string HelpNamespace { get; set; }

        /// <summary>
        /// Help opens only while this is true.
        /// </summary>
        public static bool ShowHelp { get; set; }

        public static void SetHelpKeyword(DependencyObject element, string keyword)
        {
            bool bound = element.GetValue(HelpKeywordProperty) != null;
            element.SetValue(HelpKeywordProperty, keyword);
            UIElement uiElement = element as UIElement;
            if (!bound && uiElement != null)
            {
                // ApplicationCommands.Help is the command F1 raises.
                uiElement.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, OnHelpExecuted));
            }
        }

        public static void ShowTableOfContents()
        {
            if (ShowHelp)
            {
                System.Windows.Forms.Help.ShowHelp(null, HelpNamespace, System.Windows.Forms.HelpNavigator.TableOfContents);
            }
        }

        public static void ShowHelpTopic(string topic)
        {
            if (ShowHelp)
            {
                System.Windows.Forms.HelpNavigator navigator = topic.EndsWith(".htm")
                    ? System.Windows.Forms.HelpNavigator.Topic
                    : System.Windows.Forms.HelpNavigator.KeywordIndex;
                System.Windows.Forms.Help.ShowHelp(null, HelpNamespace, navigator, topic);
            }
        }

        private static void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowHelpTopic((string)((DependencyObject)sender).GetValue(HelpKeywordProperty));
            e.Handled = true;
        }
    }
}
