/*
 * Calls AccessControlIPCClient directly against a fresh AcsServerFixture server in each test. Each
 * change is written through the client and then checked with a later read. Unknown ids, a port
 * with no listener and unreadable image bytes must give null, false or an empty list rather than
 * throw. One test runs the same requests over TLS, using a certificate the fixture makes on the
 * spot.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Dranetia.AccessControlIPC;
using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlIPC.Utility;
using Xunit;

namespace Dranetia.AccessControl.Tests
{
    /// <summary>
    /// Jobs I1-I8: the IPC client against the access control server stand-in.
    /// </summary>
    public class IpcClientTests
    {
        [Fact]
        public void SystemInfoAndStatusChange()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port);
                Assert.Equal("Stand-in Access Systems", client.GetSystem().Manufacturer);

                // The new status must be stored on the server, not just accepted: the next
                // GetSystem reads it back.
                Assert.True(client.SetSystemStatus(ACSSystemStatus.Offline));
                Assert.Equal(ACSSystemStatus.Offline, client.GetSystem().Status);
            }
        }

        [Fact]
        public void ListsSpanEveryPage()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port);
                // Each list is expected whole and in server order, with every page joined: three
                // alarms, three users, three access points and five icons.
                Assert.Equal(new[] { "a1", "a2", "a3" }, client.GetAlarmList().Select(a => a.Id));
                Assert.Equal(new[] { "u1", "u2", "u3" }, client.GetUserList().Select(u => u.Id));
                Assert.Equal(5, client.GetIconList().Count);
                Assert.Equal(new[] { "d1", "d2", "d3" }, client.GetAccessPointList().Select(p => p.Id));
            }
        }

        [Fact]
        public void AlarmAckAndStateShowInALaterRead()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port);
                // a2 starts unacknowledged in the loaded data, so the true value read later comes
                // from the AckAlarm call.
                Assert.False(client.GetAlarm("a2").Acknowledged);

                Assert.True(client.AckAlarm("a2"));
                Assert.True(client.SetAlarmState("a2", ACSAlarmState.ON));

                ACSAlarm alarm = client.GetAlarm("a2");
                Assert.True(alarm.Acknowledged);
                Assert.Equal(ACSAlarmState.ON, alarm.State);
                Assert.Equal(new[] { "alarm" }, alarm.SupportedIconIds);
            }
        }

        [Fact]
        public void UserAndUserImage()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port);
                Assert.Equal("Jones_Ben", client.GetUser("u2").Name);
                // u2's user record has no image of its own; its picture comes only from
                // GetUserImage, while u1 carries one in the record.
                Assert.Null(client.GetUser("u2").GetImage());

                System.Drawing.Image image = ImageConvert.byteArrayToImage(client.GetUserImage("u2"));
                Assert.Equal(2, image.Width);
                Assert.NotNull(client.GetUser("u1").GetImage());
            }

            // With the port omitted the client uses the default port; a reply past 256 KB arrives whole.
            using (new AcsServerFixture(port: 20772, change: data => data.UserImages["u2"] = new byte[300 * 1024]))
            {
                // The fixture is bound to 20772 so that the client built without a port reaches
                // it; the zero-filled image is never decoded, and only its byte count is compared.
                Assert.Equal(300 * 1024, new AccessControlIPCClient("127.0.0.1").GetUserImage("u2").Length);
            }
        }

        [Fact]
        public void IconAndAccessPointState()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port);
                Assert.Equal("door", client.GetIcon("door").Id);
                // GetImage decodes the icon's bytes, so a non-null result means they form a
                // readable image.
                Assert.NotNull(client.GetIcon("door").GetImage());

                ACSAccessPoint door = client.GetAccessPointList().First(p => p.Id == "d1");
                door.Status = ACSAccessPointStatus.ACSAccessPointLocked;
                Assert.True(client.SetAccessPointState(door));
                Assert.Equal(ACSAccessPointStatus.ACSAccessPointLocked,
                    client.GetAccessPointList().First(p => p.Id == "d1").Status);
            }
        }

        [Fact]
        public void UnknownIdsGiveNullOrFalse()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port);
                // Every lookup or change with an id the server lacks gives null or false instead
                // of an exception.
                Assert.Null(client.GetAlarm("nope"));
                Assert.False(client.AckAlarm("nope"));
                Assert.False(client.SetAlarmState("nope", ACSAlarmState.OFF));
                Assert.Null(client.GetUser("nope"));
                Assert.Null(client.GetUserImage("nope"));
                Assert.Null(client.GetIcon("nope"));
                Assert.False(client.SetAccessPointState(new ACSAccessPoint { Id = "nope" }));
            }
        }

        [Fact]
        public void NoServerGivesNullOrFalse()
        {
            // Port 0 makes the OS pick a free port, and stopping the listener at once leaves
            // nothing listening there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", port);
            Assert.Null(client.GetSystem());
            Assert.False(client.SetSystemStatus(ACSSystemStatus.Online));
            // A failed list call gives an empty list, not null, so callers can enumerate it
            // directly.
            Assert.Empty(client.GetAccessPointList());
        }

        [Fact]
        public void TlsRoundTripWithSelfSignedCertificate()
        {
            using (AcsServerFixture server = new AcsServerFixture(tls: true))
            {
                // The fixture's certificate is self-signed, so this round trip shows the client
                // goes ahead with such a certificate when enableSSL is set.
                AccessControlIPCClient client = new AccessControlIPCClient("127.0.0.1", server.Port, enableSSL: true);
                Assert.Equal("ACS stand-in", client.GetSystem().ProductName);
                Assert.Equal(3, client.GetUserList().Count);
            }
        }

        [Fact]
        public void UnreadableImageBytesGiveNull()
        {
            // Bytes that do not form an image give null, and so does null itself, with no
            // exception.
            Assert.Null(ImageConvert.byteArrayToImage(new byte[] { 1, 2, 3 }));
            Assert.Null(ImageConvert.byteArrayToImage(null));
        }
    }
}
