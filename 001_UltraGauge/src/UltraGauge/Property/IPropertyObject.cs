/*
 * Objects showing grouped properties, plus a help topic and friendly name.
 */
using System.Collections.Generic;

namespace UltraGauge.Property;

public interface IPropertyObject
{
	string PropertiesHelpTopic { get; }

	string FriendlyName { get; }

	IList<PropertyGroup> GetPropertyGroups();
}
