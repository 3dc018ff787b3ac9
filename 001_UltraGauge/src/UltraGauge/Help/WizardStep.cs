using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace UltraGauge.Help
{
    /// <summary>
    /// A WizardStep class is the "quantum" of information to be displayed in the help system.
    /// Each wizard step includes instructions, and pointers to controls that will be
    /// highlighted in the control panel.
    /// </summary>
    public class WizardStep {

        private string m_instructions;
        private IList<FrameworkElement> m_relatedControls;

        public WizardStep(string instructions) {

            // The list starts empty and is exposed mutable, so callers add highlighted controls
            // after construction.
            m_relatedControls = new List<FrameworkElement>();

            m_instructions = instructions;
        }

        public string Instructions
        {
            get { return this.m_instructions; }
        }

        public IList<FrameworkElement> RelatedControls
        {
            get { return this.m_relatedControls; }
        }
    }
}
