/*
 * Holds one template GUID string constant for use within the assembly.
 */
namespace TemplateGuids
{
    internal class TemplateGuidConstants
    {
        public const string TemplateGuid = "7FEED62E-7300-4c84-8BC2-D342EC15ACB0";
    }
}
