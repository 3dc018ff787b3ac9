/*
 * Automation step contract: gather keyed parameters, run on the window, poll for completion,
 * clone.
 */
using System;
using UltraGauge;

namespace Automation;

internal interface IGaugeCommand : ICloneable
{
	string XmlNodeName { get; }

	void Execute(UltraGaugeWindow window);

	void AddParameter(string key, object value);

	bool IsComplete(UltraGaugeWindow window);
}
