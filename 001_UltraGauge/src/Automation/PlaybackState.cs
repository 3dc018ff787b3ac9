using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using System.Xml.XPath;
using UltraGauge;

namespace Automation;

/// <summary>
/// Runs the script file named on the command line. The file is XML: under its root element,
/// one element per step, named by the step's XmlNodeName, with the step's parameters as
/// attributes, e.g. &lt;setinputfile file="..." profile="..."/&gt;. The steps run in order; each
/// one starts when the one before reports itself complete (opening a project completes only
/// when its video is loaded, so the steps are polled from the window's dispatcher).
/// </summary>
internal class PlaybackState
{
	/// <summary>
	/// How often a running step is asked whether it is complete.
	/// </summary>
	private const int PollIntervalMilliseconds = 100;

	private List<IGaugeCommand> m_steps;
	private int m_currentStep;
	private bool m_currentStepStarted;
	private UltraGaugeWindow m_window;
	private DispatcherTimer m_timer;

	public PlaybackState(string scriptFile)
	{
		Dictionary<string, IGaugeCommand> knownSteps = new Dictionary<string, IGaugeCommand>();
		foreach (IGaugeCommand step in new IGaugeCommand[] {
			new DataInputActions.AddDataInputFileCommand(),
			new TestVideoProfileActions.TestVideoProfileCommand(),
			new ProjectActions2.OpenProjectStep(),
			new GaugeActions.SetTrimStep() })
		{
			knownSteps.Add(step.XmlNodeName, step);
		}

		m_steps = new List<IGaugeCommand>();
		XPathNavigator root = new XPathDocument(scriptFile).CreateNavigator();
		foreach (XPathNavigator node in root.Select("/*/*"))
		{
			IGaugeCommand prototype;
			if (!knownSteps.TryGetValue(node.LocalName, out prototype))
			{
				Trace.WriteLine("PlaybackState: skipping unknown step " + node.LocalName + " in " + scriptFile);
				continue;
			}
			IGaugeCommand step = (IGaugeCommand)prototype.Clone();
			XPathNavigator attribute = node.Clone();
			if (attribute.MoveToFirstAttribute())
			{
				do
				{
					step.AddParameter(attribute.LocalName, attribute.Value);
				}
				while (attribute.MoveToNextAttribute());
			}
			m_steps.Add(step);
		}
	}

	/// <summary>
	/// Starts running the steps on the window.
	/// </summary>
	public void Apply(UltraGaugeWindow window)
	{
		m_window = window;
		m_currentStep = 0;
		m_currentStepStarted = false;
		m_timer = new DispatcherTimer();
		m_timer.Interval = TimeSpan.FromMilliseconds(PollIntervalMilliseconds);
		m_timer.Tick += OnTick;
		m_timer.Start();
	}

	private void OnTick(object sender, EventArgs e)
	{
		while (m_currentStep < m_steps.Count)
		{
			IGaugeCommand step = m_steps[m_currentStep];
			if (!m_currentStepStarted)
			{
				Trace.WriteLine("PlaybackState: running " + step.XmlNodeName);
				m_currentStepStarted = true;
				step.Execute(m_window);
			}
			if (!step.IsComplete(m_window))
			{
				return;
			}
			m_currentStep++;
			m_currentStepStarted = false;
		}
		m_timer.Stop();
	}
}
