/*
 * Exposes the selected components and receives resize notifications. The completion call carries
 * nested property group lists from before and after resizing.
 */
using System.Collections.Generic;
using UltraGauge;
using UltraGauge.Property;

namespace UltraGauge.Hosting;

internal interface IGaugeResizeHandler
{
	IList<Component> SelectedComponents { get; }

	void ConfigureSelectedGauges();

	void OnGaugeComponentsResized(IList<Component> resizedComponents);

	void OnGaugeComponentsResizingComplete(IList<Component> resizedComponents, IList<IList<PropertyGroup>> preResizeProps, IList<IList<PropertyGroup>> postResizeProps);
}
