using System.Configuration;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// The VMS address the login dialog signs in to, from the app settings CoreAddress, CorePort and CoreUseSSL.
    /// </summary>
    public class NetworkSettings
    {
        public NetworkSettings()
        {
            CoreAddress = ConfigurationManager.AppSettings["CoreAddress"] ?? "localhost";
            CorePort = int.TryParse(ConfigurationManager.AppSettings["CorePort"], out int port) ? port : 443;
            CoreUseSSL = ConfigurationManager.AppSettings["CoreUseSSL"] != "0";
        }

        public string CoreAddress { get; }
        public int CorePort { get; }
        public bool CoreUseSSL { get; }
    }
}
