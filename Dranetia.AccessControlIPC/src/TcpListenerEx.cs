using System.Net;
using System.Net.Sockets;

namespace Dranetia.AccessControlIPC
{
    /// <summary>
    /// Define a new version of the TcpListener with a bool to easily determine whether it has been started.
    /// </summary>
    public class TcpListenerEx : TcpListener
    {
        public TcpListenerEx (IPEndPoint localEP)
            : base(localEP)
        {
        }

        public TcpListenerEx(IPAddress localaddr, int port)
            : base(localaddr, port)
        {
        }

        /// <summary>
        /// TcpListener.Active is protected; this public read-only shadow exposes it without letting
        /// callers change it.
        /// </summary>
        public new bool Active { get { return base.Active; } }
    }
}
