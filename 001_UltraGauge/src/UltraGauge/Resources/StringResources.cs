/*
 * Holds keys, not texts. Each constant's value equals its own name, and
 * ResourceTranslator.Translate looks it up in the program's string resources to get the actual
 * style key, group name, binding path or tip.
 */
namespace UltraGauge.Resources
{
    /// <summary>
    /// Keys of the strings the property editors look up through ResourceTranslator: style and
    /// template keys, shared-size group names, binding paths and tool tips.
    /// </summary>
    public static class StringResources
    {
        /// <summary>
        /// A key with no entry in the resources makes Translate return null, as
        /// ResourceManager.GetString does for a missing name.
        /// </summary>
        public const string STR_LANVAVAN_NAME = "STR_LANVAVAN_NAME";
        public const string STR_STEP_VALUE_COLUMN = "STR_STEP_VALUE_COLUMN";
        public const string STR_PROPERTY_PROPERTY_HOLDER = "STR_PROPERTY_PROPERTY_HOLDER";
        public const string STR_PROPERTY_BUTTON_HOLDER = "STR_PROPERTY_BUTTON_HOLDER";
        public const string STR_PROPERTY_EDIT_IMAGE = "STR_PROPERTY_EDIT_IMAGE";
        public const string STR_PROPERTY_PLUS_IMAGE = "STR_PROPERTY_PLUS_IMAGE";
        public const string STR_PROPERTY_TRASH_IMAGE = "STR_PROPERTY_TRASH_IMAGE";
        public const string STR_PROPERTY_COMBOBOX = "STR_PROPERTY_COMBOBOX";
        public const string STR_PROPERTY_DATATEMPLATE_ANALOG_ITEM = "STR_PROPERTY_DATATEMPLATE_ANALOG_ITEM";
        public const string STR_PROPERTY_PROPERTY_HAS_SELECTION = "STR_PROPERTY_PROPERTY_HAS_SELECTION";
        public const string STR_PROPERTY_PROPERTY_HAS_SINGLE_SELECTION = "STR_PROPERTY_PROPERTY_HAS_SINGLE_SELECTION";
        /// <summary>
        /// Like the others, these keys must match the resource entry names exactly, including case.
        /// </summary>
        public const string STR_TOOLTIP_EDIT_STEP = "STR_TOOLTIP_EDIT_STEP";
        public const string STR_TOOLTIP_ADD_STEP = "STR_TOOLTIP_ADD_STEP";
        public const string STR_TOOLTIP_DELETE_STEP = "STR_TOOLTIP_DELETE_STEP";
    }
}
