/*
 * Compile-time constants for the plugin's identifier, display name and version.
 */
namespace CustomSideDeck
{
	public static class MyPluginInfo
	{
		public const string PLUGIN_GUID = "CustomSideDeck";
		public const string PLUGIN_NAME = "CustomSideDeck";
		public const string PLUGIN_VERSION = "2.3.3";
	}
}
