/*
 * Lets gauge designer actions read the project and edited gauge, find components by tree index
 * path, and report changes back.
 */
using System.Collections.Generic;

namespace UltraGauge.Actions.GaugeDesignerActions;

public interface IActionHandler
{
	Project GetProject();

	int GetProjectGaugeIndex();

	Component GetComponent(IList<int> treeIndex);

	void OnComponentsChanged(IList<Component> components);

	void OnComponentTreeChanged(IList<Component> componentsToSelect);

	void OnGaugeInputsChanged();

	void OnGaugeThumbnailBackgroundColorChanged();

	void OnGaugeChanged();
}
