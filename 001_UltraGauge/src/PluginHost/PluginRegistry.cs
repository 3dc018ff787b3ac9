/*
 * One shared registry, created eagerly in a static field, whose versions list holds the core and
 * tools plugins.
 */
using ZedGraph;

using FileVersioning;

namespace PluginHost
{
	class PluginRegistry : VersionedFileSet
	{
		private static readonly PluginRegistry instance = new PluginRegistry();
		public static PluginRegistry Instance()
		{
			return instance;
		}

		private PluginRegistry()
		{
			versions.Add(new CorePlugin());
			versions.Add(new ToolsPlugin());
		}
	}
}
