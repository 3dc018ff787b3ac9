/*
 * Provides a static sibling-path lookup that, as written, returns null for every input.
 */
using System.IO;
using System.Windows.Forms;

namespace FilePaths
{
    internal class PathResolver
    {
        public static string ResolveSiblingPath(FileInfo file, string fileName)
        {
            return null;
        }
    }
}
