// Stand-in for the access control server: serves the IPC protocol on 127.0.0.1, one command a connection.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Dranetia.AccessControlIPC;
using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlIPC.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AccessControlServer
{
    /// <summary>
    /// Answers each command from the stored data, and changes it for the set and ack commands.
    /// </summary>
    public class AcsServer
    {
        private readonly AcsData _data;
        private readonly TcpListenerEx _listener;
        private readonly X509Certificate2 _certificate;

        /// <param name="data">The stored data.</param>
        /// <param name="port">Port on 127.0.0.1; 0 takes a free one.</param>
        /// <param name="certificatePfx">PFX file of the TLS certificate, or null for plain TCP.</param>
        public AcsServer(AcsData data, int port, string certificatePfx = null)
        {
            _data = data;
            _certificate = certificatePfx != null ? new X509Certificate2(certificatePfx, "") : null;
            _listener = new TcpListenerEx(IPAddress.Loopback, port);
            _listener.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Serves connections until Stop is called.
        /// </summary>
        public void Run()
        {
            while (_listener.Active)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    break;
                }

                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    SslStream ssl = null;
                    if (_certificate != null)
                    {
                        ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(_certificate);
                        stream = ssl;
                    }

                    // The client sends one JSON object and waits, so read exactly that object.
                    JsonTextReader reader = new JsonTextReader(new StreamReader(stream));
                    Request request = new Request(client, new AccessControlCommand(JObject.Load(reader).ToString()), ssl);
                    AccessControlResponse response = Answer(request.AccessControlCommand);
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(response,
                        new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii }));
                    stream.Write(reply, 0, reply.Length);
                    stream.Flush();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Request failed: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The reply to one command.
        /// </summary>
        public AccessControlResponse Answer(AccessControlCommand command)
        {
            lock (_data)
            {
                int pages;
                switch (command.Command)
                {
                    case ACSGetSystemInfo _:
                        return Reply(ACSGetSystemInfoResponse.CommandName, new ACSGetSystemInfoResponse { System = _data.System });
                    case ACSSetSystemStatus c:
                        _data.System.Status = c.Status;
                        return Done(null);
                    case ACSGetAlarmList c:
                        return Reply(ACSGetAlarmListResponse.CommandName,
                            new ACSGetAlarmListResponse { Alarms = _data.Page(_data.Alarms, c.Page, out pages), Pages = pages });
                    case ACSGetAlarm c:
                        ACSAlarm alarm = _data.Alarms.Find(a => a.Id == c.Id);
                        return alarm == null ? Done("Unknown alarm " + c.Id)
                            : Reply(ACSGetAlarmResponse.CommandName, new ACSGetAlarmResponse { Alarm = alarm });
                    case ACSAckAlarm c:
                        return Change(_data.Alarms.Find(a => a.Id == c.Id), a => a.Acknowledged = true, "Unknown alarm " + c.Id);
                    case ACSSetAlarmState c:
                        return Change(_data.Alarms.Find(a => a.Id == c.Id), a => a.State = c.State, "Unknown alarm " + c.Id);
                    case ACSGetUserList c:
                        return Reply(ACSGetUserListResponse.CommandName,
                            new ACSGetUserListResponse { Users = _data.Page(_data.Users, c.Page, out pages), Pages = pages });
                    case ACSGetUser c:
                        ACSUser user = _data.Users.Find(u => u.Id == c.Id);
                        return user == null ? Done("Unknown user " + c.Id)
                            : Reply(ACSGetUserResponse.CommandName, new ACSGetUserResponse { User = user });
                    case ACSGetUserImage c:
                        ACSUser imageUser = _data.Users.Find(u => u.Id == c.Id);
                        return imageUser == null ? Done("Unknown user " + c.Id)
                            : Reply(ACSGetUserImageResponse.CommandName, new ACSGetUserImageResponse
                            {
                                UserImage = _data.UserImages.TryGetValue(c.Id, out byte[] image) ? image : imageUser.Image
                            });
                    case ACSGetIconList c:
                        return Reply(ACSGetIconListResponse.CommandName,
                            new ACSGetIconListResponse { Icons = _data.Page(_data.Icons, c.Page, out pages), Pages = pages });
                    case ACSGetIcon c:
                        ACSIcon icon = _data.Icons.Find(i => i.Id == c.Id);
                        return icon == null ? Done("Unknown icon " + c.Id)
                            : Reply(ACSGetIconResponse.CommandName, new ACSGetIconResponse { Icon = icon });
                    case ACSGetAccessPointList c:
                        return Reply(ACSGetAccessPointListResponse.CommandName,
                            new ACSGetAccessPointListResponse { AccessPoints = _data.Page(_data.AccessPoints, c.Page, out pages), Pages = pages });
                    case ACSSetAccessPointCondition c:
                        return Change(_data.AccessPoints.Find(p => p.Id == c.Condition?.Id), p => p.Status = c.Condition.Status,
                            "Unknown access point " + c.Condition?.Id);
                    default:
                        return Done("Unknown command " + command.Type);
                }
            }
        }

        private static AccessControlResponse Reply(string type, object response)
        {
            return new AccessControlResponse(type, response);
        }

        /// <summary>
        /// A generic response: success without an error, failure with it.
        /// </summary>
        private static AccessControlResponse Done(string error)
        {
            return Reply(ACSGenericResponse.CommandName, new ACSGenericResponse { Success = error == null, Message = error ?? "OK" });
        }

        private static AccessControlResponse Change<T>(T item, Action<T> change, string error) where T : class
        {
            if (item == null)
            {
                return Done(error);
            }

            change(item);
            return Done(null);
        }
    }
}
