using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlIPC.Commands;
using Dranetia.AccessControlIPC.Interfaces;
using Newtonsoft.Json;

namespace Dranetia.AccessControlIPC
{
    /// <summary>
    /// The Request class is used to pass the TCP/IP connection and command to be serviced after storing both
    /// in a queue. The idea here is to keep the TCP/IP connection open while waiting for the client to service
    /// the command.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Holds the TCP/IP connection to be serviced by the client.
        /// </summary>
        public TcpClient TcpClient { get; set; }
        /// <summary>
        /// Holds the SSL TCP/IP connection to be serviced by the client.
        /// </summary>
        public SslStream SslStream { get; set; }
        /// <summary>
        /// Holds the command to be serviced by the client.
        /// </summary>
        public AccessControlCommand AccessControlCommand { get; set; }

        /// <summary>
        /// Constructor for the request class. Stores the objects for client access.
        /// </summary>
        /// <param name="client">The TCP/IP connection to be held pending command service. The connection is closed by the client.</param>
        /// <param name="accessControlCmd">Holds the command JSON to be serviced.</param>
        /// <param name="stream">Optional SSL stream of the connection.</param>
        public Request(TcpClient client, AccessControlCommand accessControlCmd, SslStream stream = null)
        {
            // copy fields
            this.TcpClient = client;
            // Arguments are stored as given, with no null checks. Nothing here closes the
            // connection, since the client servicing the request is left to close it.
            this.AccessControlCommand = accessControlCmd;
            // SslStream stays null when the caller omits it, so the servicing side has to check it
            // before choosing between SSL and the plain TcpClient connection.
            this.SslStream = stream;
        }


    }
}
