/*
 * Carries connection settings for VxSdk.Login; a non-blank AuthToken is used instead of Username
 * and Password.
 */
namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxEndpoint
    {
        public string Ip { get; set; }
        public ushort Port { get; set; }
        public string Username { get; set;}
        public string Password { get; set; }
        public string AuthToken { get; set; }
    }
}
