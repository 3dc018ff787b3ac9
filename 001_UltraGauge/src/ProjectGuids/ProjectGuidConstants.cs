/*
 * Holds one project GUID string constant for use within the assembly.
 */
namespace ProjectGuids
{
    internal class ProjectGuidConstants
    {
        public const string ProjectGuid = "4CA841F6-9677-4d23-B0BC-D033BB96D8A4";
    }
}
