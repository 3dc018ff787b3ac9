// Stand-in for the program's hidden string table. It decodes nothing: every id answers the placeholder
// "S" + id, which is a valid file, XML and XPath name.
namespace StringTable
{
	public static class StringTable
	{
		public static string Get(int id)
		{
			return "S" + id;
		}

		public static string GetString(int id)
		{
			return Get(id);
		}

		public static string vk34uiSlK(int id)
		{
			return Get(id);
		}
	}
}
