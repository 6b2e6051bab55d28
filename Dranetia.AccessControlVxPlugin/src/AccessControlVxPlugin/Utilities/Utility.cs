/*
 * Holds a base URI and an auth token in static properties that any code in the process can read or
 * replace.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Timers;
using System.Windows;
using Dranetia.AccessControlVxPlugin.Model;
using Dranetia.AccessControlVxPlugin.PluginAPI;
using PluginLogger;
using System.Net.Http.Formatting;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    #region using
    #endregion

    public static class Utility
    {
        static public string HostBaseUri { get; set; }
        static public string HostAuthToken { get; set; }
    }
}
