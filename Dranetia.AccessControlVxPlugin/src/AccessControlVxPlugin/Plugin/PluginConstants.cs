/*
 * Holds the plug-in's fixed identity strings: id, name, key, description and version. Because they
 * are const, each value is compiled into every assembly that reads it.
 */
namespace Dranetia.AccessControlVxPlugin.Plugin
{
    public class PluginConstants
    {
        public const string PluginId = "0";

        public const string PluginName = "Access Control System Viewer";

        public const string PluginKey = "YOUR_PLUGIN_KEY";

        public const string PluginDescription = "VideoXpert Access Control System Viewer Plug-in.";

        public const string PluginVersion = "3.8.1.0";
    }
}
