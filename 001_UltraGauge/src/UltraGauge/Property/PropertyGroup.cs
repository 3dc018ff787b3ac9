using System.Collections.Generic;

namespace UltraGauge.Property
{
    /// <summary>
    /// A named set of properties shown together in the property panel. A group also serves as a
    /// snapshot of those properties: InitializeFrom reads them from a component and ApplyTo
    /// writes them back (undo and redo of property changes and resizes).
    /// </summary>
    public class PropertyGroup
    {
        public const string MainGroupName = "General";

        private string name;
        private List<Property> properties = new List<Property>();

        public PropertyGroup(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The object's property groups, each holding the object's current values.
        /// </summary>
        public static IList<PropertyGroup> Snapshot(IPropertyObject component)
        {
            IList<PropertyGroup> groups = component.GetPropertyGroups();
            foreach (PropertyGroup group in groups)
            {
                group.InitializeFrom(component);
            }
            return groups;
        }

        public void InitializeFrom(object component)
        {
            foreach (Property property in properties)
            {
                property.InitializeFrom(component);
            }
        }

        public void ApplyTo(object component)
        {
            foreach (Property property in properties)
            {
                property.ApplyTo(component);
            }
        }

        public string Name
        {
            get { return name; }
        }

        public IList<Property> Properties
        {
            get { return properties; }
        }
    }
}
