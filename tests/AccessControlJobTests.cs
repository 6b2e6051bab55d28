/*
 * Drives ACCommunicationManager against a fresh AcsServerFixture server in each test. Each test
 * connects, makes one kind of call, and then reads the server back through the manager's own
 * Client to see what was stored. The last test connects to a port where nothing listens, and
 * expects empty values or false with no exception.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.Utilities;
using PluginLogger;
using Xunit;

namespace Dranetia.AccessControl.Tests
{
    /// <summary>
    /// Jobs P8 (alarm ack), P11-P13: ACCommunicationManager against the access control server stand-in.
    /// </summary>
    public class AccessControlJobTests
    {
        private readonly ACCommunicationManager _manager = new ACCommunicationManager(new PluginLog("AccessControl"));

        [Fact]
        public async Task ConnectReadsTheManufacturerWithTlsTurnedOffBySetting()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                // The fixture here serves plain TCP, yet Connect is asked for TLS; the
                // manufacturer read still succeeds, so the connection went ahead without TLS.
                Assert.True(_manager.Connect("127.0.0.1", server.Port, true));
                Assert.Equal("Stand-in Access Systems", await _manager.GetManufacturerAsync());
            }
        }

        [Fact]
        public async Task IconsMatchAccessPointsAndAlarmsByStateName()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                _manager.Connect("127.0.0.1", server.Port, false);
                ACSAccessPoint door = _manager.Client.GetAccessPointList().First(p => p.Id == "d2");
                ACSAlarm alarm = _manager.Client.GetAlarm("a1");
                // No icons are cached before DownloadIconsAsync, so the lookup gives null.
                Assert.Null(_manager.GetIcon(door, door.Status));

                await _manager.DownloadIconsAsync();
                // After the download, an icon is matched by the name of a state: d2's current
                // status finds the icon whose State reads ACSAccessPointLocked, and a status with
                // no such icon gives null.
                Assert.Equal("ACSAccessPointLocked", _manager.GetIcon(door, door.Status).State);
                Assert.Equal("OFF", (await _manager.GetIconAsync(alarm, ACSAlarmState.OFF)).State);
                Assert.Null(_manager.GetIcon(door, ACSAccessPointStatus.DOOR_FORCED));

                _manager.Disconnect();
                // Disconnect leaves no downloaded icons to match, so the alarm lookup gives null.
                Assert.Null(_manager.GetIcon(alarm, ACSAlarmState.ON));
            }
        }

        [Fact]
        public async Task UserImageFallsBackToTheImageCall()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                _manager.Connect("127.0.0.1", server.Port, false);
                // u1's user record carries its own image; u2's record does not, but the separate
                // image call returns one 2 pixels wide; u3 has neither. The manager returns
                // whichever image exists, else null.
                Assert.NotNull(await _manager.GetUserImageAsync("u1"));
                Assert.Equal(2, _manager.GetUserImage("u2").Width);
                Assert.Null(_manager.GetUserImage("u3"));
            }
        }

        [Fact]
        public async Task StateChangesAndAlarmAckShowInALaterRead()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                _manager.Connect("127.0.0.1", server.Port, false);
                AccessPoint onScreen = new AccessPoint(_manager.Client.GetAccessPointList().First(p => p.Id == "d1"));
                ACSAccessPoint door = onScreen.GetACSAccessPoint();
                door.Status = ACSAccessPointStatus.ACSAccessPointLocked;

                Assert.True(await _manager.SetAccessPointStateAsync(door));
                // The toggle's copy leaves the point on screen as it was, so the refresh sees the change.
                Assert.Equal(ACSAccessPointStatus.ACSAccessPointNormal, onScreen.Status);
                Assert.True(await _manager.AckAlarmAsync("a1"));
                Assert.True(await _manager.SetAlarmStateAsync("a1", ACSAlarmState.OFF));
                // An empty alarm id is refused with false rather than an exception.
                Assert.False(_manager.AckAlarm(string.Empty));

                Assert.Equal(ACSAccessPointStatus.ACSAccessPointLocked, _manager.Client.GetAccessPointList().First(p => p.Id == "d1").Status);
                Assert.True(_manager.Client.GetAlarm("a1").Acknowledged);
                Assert.Equal(ACSAlarmState.OFF, _manager.Client.GetAlarm("a1").State);
            }
        }

        [Fact]
        public async Task RefreshUpdatesAChangedAlarmState()
        {
            using (AcsServerFixture server = new AcsServerFixture())
            {
                _manager.Connect("127.0.0.1", server.Port, false);
                // Each server alarm is wrapped as the view would, and then a3 is changed on the
                // server behind the collection.
                ObservableCollection<Alarm> alarms = new ObservableCollection<Alarm>(_manager.Client.GetAlarmList().Select(a => new Alarm(a)));
                _manager.Client.SetAlarmState("a3", ACSAlarmState.ON);

                // The refresh brings the existing items up to the server's states: a1 and a2 keep
                // theirs, and a3 now reads ON.
                await _manager.RefreshAlarmStatesAsync(alarms);

                Assert.Equal(new[] { "ON", "OFF", "ON" }, alarms.Select(a => a.State.ToString()));
            }
        }

        [Fact]
        public async Task NoServerListeningGivesNoDataAndNoThrow()
        {
            // Port 0 lets the OS pick a free port, and stopping the listener at once leaves
            // nothing listening there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // Connect reports true without reaching a server; the failure shows only in the calls
            // after it.
            Assert.True(_manager.Connect("127.0.0.1", port, false));
            Assert.Equal(string.Empty, await _manager.GetManufacturerAsync());
            Assert.Null(_manager.GetUserImage("u1"));
            Assert.False(_manager.SetAccessPointState(new ACSAccessPoint { Id = "d1" }));
        }
    }
}
