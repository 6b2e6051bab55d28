/*
 * Describes one access control server: its name, address, port, SSL flag and auto-select-events
 * flag.
 */
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;

namespace Dranetia.AccessControlVxPlugin.Model
{
	public class AccessControlSystem
	{
		public string ServerName { get; set; }
		public string IPAddress { get; set; }
		public int Port { get; set; }
		public bool UseSSL { get; set; }
		public bool AutoSelectEvents { get; set; }
	}
}
