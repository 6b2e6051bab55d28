/*
 * Defines the contract through which the plugin reaches its host. It extends IHost with token and
 * base address lookups, stored login values, and references to the host, the plugin and the main
 * view model. It also names the entry points that start background loading, save configuration and
 * act on access control alarms.
 */
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.AccessControlVxPlugin.ViewModel;
using Dranetia.Phoenix.PluginHostInterfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dranetia.AccessControlVxPlugin.Managers
{
    public interface IPluginHostManager : IHost
    {
        string GetAuthToken();

        string GetBaseURI();

        PluginAPI.Plugin EVPlugin { get; set; }

        List<SystemInfo> GetConnectedSystems();

        IHost TheHost { get; set; }

        MainViewModel TheMainViewModel { get; set; }

        string BaseURIStore { get; set; }

        string UserName { get; set; }

        string PassWord { get; set; }

        Task StartBackgroundLoading();

        void StartACBackgroundLoading();

        Task LoadConfigurationFromCore();

        void SaveConfiguration();

        void UpdateCurrentFilter(bool ignoreIncomingEvents);

        void UpdateACUserImage();

        void UpdateAccessPointIcon(Alarm alarm);

        void RequestStateChange(Alarm alarm);

    }
}
