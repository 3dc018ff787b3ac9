using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace UltraGauge.Help
{
    /// <summary>
    /// A how-to shown in the main window's wizard panel: a title and a list of steps, walked one
    /// at a time. The controls each step relates to blink while the step is shown. The panel binds
    /// to Title, Instructions and StepPosition.
    /// </summary>
    public abstract class HowToWizard : INotifyPropertyChanged
    {
        /// <summary>
        /// Height of the wizard panel when fully open.
        /// </summary>
        public const double WizardHeight = 120.0;

        /// <summary>
        /// Opacity of a related control in the dim half of its blink.
        /// </summary>
        private const double DimmedOpacity = 0.3;

        protected string title;
        protected IList<WizardStep> steps;

        private int m_currentStep;
        private bool m_dimmed;
        private Dictionary<FrameworkElement, double> m_originalOpacities;

        public event PropertyChangedEventHandler PropertyChanged;

        protected HowToWizard(UltraGaugeWindow window)
        {
            steps = new List<WizardStep>();
            m_originalOpacities = new Dictionary<FrameworkElement, double>();
        }

        public string Title
        {
            get { return title; }
        }

        public string Instructions
        {
            get { return steps.Count == 0 ? string.Empty : steps[m_currentStep].Instructions; }
        }

        /// <summary>
        /// "n / count", counting from 1.
        /// </summary>
        public string StepPosition
        {
            get { return (m_currentStep + 1) + " / " + steps.Count; }
        }

        public void GoToStart()
        {
            GoToStep(0);
        }

        public void GoToPreviousStep()
        {
            if (m_currentStep > 0)
            {
                GoToStep(m_currentStep - 1);
            }
        }

        public void GoToNextStep()
        {
            if (m_currentStep < steps.Count - 1)
            {
                GoToStep(m_currentStep + 1);
            }
        }

        public void GoToEnd()
        {
            GoToStep(steps.Count - 1);
        }

        /// <summary>
        /// Called every 500 ms while the panel is open: the current step's controls switch between
        /// dimmed and their own opacity.
        /// </summary>
        public void AnimateRelatedControls()
        {
            if (steps.Count == 0)
            {
                return;
            }
            m_dimmed = !m_dimmed;
            foreach (FrameworkElement control in steps[m_currentStep].RelatedControls)
            {
                if (!m_originalOpacities.ContainsKey(control))
                {
                    m_originalOpacities.Add(control, control.Opacity);
                }
                control.Opacity = m_dimmed ? DimmedOpacity : m_originalOpacities[control];
            }
        }

        /// <summary>
        /// Gives every control that blinked its own opacity back.
        /// </summary>
        public void ResetRelatedControls()
        {
            foreach (KeyValuePair<FrameworkElement, double> entry in m_originalOpacities)
            {
                entry.Key.Opacity = entry.Value;
            }
            m_originalOpacities.Clear();
            m_dimmed = false;
        }

        private void GoToStep(int step)
        {
            if (step < 0 || step == m_currentStep)
            {
                return;
            }
            ResetRelatedControls();
            m_currentStep = step;
            OnPropertyChanged("Instructions");
            OnPropertyChanged("StepPosition");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
