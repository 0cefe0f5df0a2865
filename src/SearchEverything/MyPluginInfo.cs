/*
 * Constant identifier, display name and version strings for the plugin.
 */
namespace SearchEverything;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "ralletro.SearchEverything";
    public const string PLUGIN_NAME = "SearchEverything";
    public const string PLUGIN_VERSION = "1.0.1";
}
