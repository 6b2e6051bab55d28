using Dranetia.Phoenix.PluginHostInterfaces;
using System.Collections.Generic;

namespace Dranetia.AccessControlVxPlugin.Managers
{
    /// <summary>
    /// Extends the host interface with token, base URI and plugin access for the plugin's managers.
    /// </summary>
    public interface IPluginHostManager : IHost
    {
        string GetAuthToken();

        string GetBaseURI();

        Plugin EVPlugin { get; set; }

        /// <summary>
        /// Callers must handle null; the implementation shown returns null.
        /// </summary>
        List<SystemInfo> GetConnectedSystems();

    }
}
