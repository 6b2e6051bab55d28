/*
 * Tests CommunicationManager and VxSdk over the in-memory VMS that VmsData loads from JSON. The
 * constructor clears VmsData.Current for each test, so every test starts from the file's data.
 * Most tests sign in first, because the SDK's reads and changes need a signed-in user. Some tests
 * use reflection to reach VxSdk's private VXSystem and act as the VMS. The last tests check the
 * query builder, the XML form of PluginState and PluginLog on their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.Model;
using Dranetia.AccessControlVxPlugin.Services.VxSdk;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.Serenity.Filter;
using PluginLogger;
using VxSdkNet;
using Xunit;

namespace Dranetia.AccessControl.Tests
{
    /// <summary>
    /// Jobs P2-P8, P10 storage and P14: the plug-in's VMS side through CommunicationManager and VxSdk over
    /// the VMS SDK stand-in, loaded fresh for each test.
    /// </summary>
    public class VmsJobTests
    {
        private readonly VxSdk _sdk = new VxSdk();
        private readonly CommunicationManager _manager;

        public VmsJobTests()
        {
            // VmsData.Current is static, so without this reset the changes stored by one test
            // would show in the next; the data is read from the file again on first use.
            VmsData.Current = null;
            // The port in BaseUri is there so the sign-in test can show that only the host reaches
            // the SDK.
            _manager = new CommunicationManager(_sdk, new PluginLog("AccessControl")) { BaseUri = "https://127.0.0.1:8443" };
        }

        /// <summary>
        /// Sets the credentials the manager signs in with and runs Authenticate; the defaults are
        /// the admin account of the loaded data.
        /// </summary>
        private Task<bool> SignIn(string user = "admin", string password = "admin-pass")
        {
            _manager.UserName = user;
            _manager.PassWord = password;
            return _manager.Authenticate();
        }

        [Fact]
        public async Task SignInWithTokenOrUserAndPassword()
        {
            _manager.AuthToken = "token-from-host";
            Assert.True(await _manager.Authenticate());

            _manager.AuthToken = null;
            Assert.True(await SignIn());
            // A wrong password fails and leaves the SDK not connected, rather than still on the
            // earlier session.
            Assert.False(await SignIn("admin", "wrong"));
            Assert.False(_sdk.IsConnected);

            // The VMS is reached at the base URI's host, without its port.
            Assert.True(await SignIn());
            Assert.Equal("127.0.0.1", StandInSystem().Ip);
        }

        [Fact]
        public async Task EachSubscriberGetsTheEventsOfItsOwnSituationsOnce()
        {
            await _sdk.Login(new VxEndpoint { Username = "admin", Password = "admin-pass" });
            List<VxSituation> situations = (await _sdk.GetSituations()).ToList();
            List<string> seen = new List<string>();
            await _sdk.SubscribeToEventsByType(e => seen.Add("a " + e.SituationType), situations.Take(1));
            await _sdk.SubscribeToEventsByType(e => seen.Add("b " + e.SituationType), situations.Skip(1).Take(1));

            // The loop acts as the VMS and fires each registered handler once, with an event of
            // its first situation's type. The exact list then shows that each subscriber got its
            // own event, once, in the order it subscribed.
            foreach (KeyValuePair<Action<Event>, List<Situation>> subscription in StandInSystem().Subscriptions)
            {
                subscription.Key(new Event { SituationType = subscription.Value[0].Type });
            }

            Assert.Equal(new[] { "a " + situations[0].Type, "b " + situations[1].Type }, seen);
        }

        private VXSystem StandInSystem()
        {
            // If the private _system field is renamed, GetField gives null and this call throws.
            return (VXSystem)typeof(VxSdk).GetField("_system", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_sdk);
        }

        [Fact]
        public async Task UserAndCategoryListsStartWithTheAllEntries()
        {
            Assert.True(await SignIn());
            ObservableCollection<ESerUser> users = new ObservableCollection<ESerUser>();
            await _manager.TryGetUsers(users);
            // The manager puts an All Users entry first and names each user as its name followed
            // by the display name in brackets.
            Assert.Equal(new[] { "All Users", "admin (Ada Admin)", "operator (Otto)" }, users.Select(u => u.Name));
            Assert.Equal("admin@local", users[1].UPN);

            ObservableCollection<SerSitCat> categories = new ObservableCollection<SerSitCat>();
            await _manager.TryGetSitCats(categories);
            // Two All entries lead, followed by the VMS categories. The System category, third,
            // starts its situations with All Events, and the situation names keep a trailing
            // space.
            Assert.Equal(new[] { "All Categories", "All Access Control Events", "System", "External", "Admin" },
                categories.Select(c => c.Name));
            Assert.Equal(new[] { "All Events", "Access Granted ", "Access Denied ", "Camera Offline " },
                categories[2].Situations.Select(s => s.Name));
        }

        [Fact]
        public async Task AWindowOverADayTakesMoreThanOneCall()
        {
            Assert.True(await SignIn());
            PluginState state = new PluginState(null, null, false, false, false, false, 1, 10, false, null, null, null,
                null, null, true, 500000, "") { CurrentStartTimeLocal = DateTime.Now.AddDays(-2).AddHours(-1) };

            List<bool> complete = new List<bool>();
            // With the start 49 hours back, the first two calls report the window unfinished and
            // the third finishes it, which fits one day per call: 24 hours, 24 hours, then the
            // last hour.
            for (int call = 0; call < 3; call++)
            {
                complete.Add(await _manager.GetEvents(null, state, false, true));
            }

            Assert.Equal(new[] { false, false, true }, complete);
        }

        [Fact]
        public async Task TheAdvancedQueryBoundsTheEventsFetched()
        {
            Assert.True(await SignIn());
            // The window runs from 45 to 15 minutes ago in UTC, with times written by
            // ToSerenityUTCString.
            DateTime end = DateTime.UtcNow.AddMinutes(-15);
            string query = new AdvancedQuery("time", ExpressionOp.GreaterThanOrEqual,
                    DateTimeExtensions.ToSerenityUTCString(end.AddMinutes(-30)))
                .And("time", ExpressionOp.LessThanOrEqual, DateTimeExtensions.ToSerenityUTCString(end))
                .ToString();

            // The in-memory VMS takes its time range only from clauses shaped like (time gte
            // '...'), so this checks that the builder's text lines up with them; the events come
            // back oldest first.
            IEnumerable<VxEvent> events = await _sdk.GetEvents(new Dictionary<Filters.Value, string> { { Filters.Value.AdvancedQuery, query } });

            Assert.Equal(new[] { "ev2", "ev3", "ev4" }, events.Select(e => e.Id));
        }

        [Fact]
        public void QueryBuilderJoinsClausesAsTheVmsReadsThem()
        {
            DateTime time = new DateTime(2021, 3, 7, 14, 5, 9, 120, DateTimeKind.Utc);
            string query = new AdvancedQuery("time", ExpressionOp.GreaterThanOrEqual, DateTimeExtensions.ToSerenityUTCString(time))
                .And("situation_type", ExpressionOp.Like, "system")
                .Or("source_user_name", UnaryExpressionType.Exists)
                .And(new BinaryExpression(new[] { "source_user_name", "ack_user" }, ExpressionOp.Equal, new[] { "a", "b" }))
                .ToString();

            // Clauses are joined with no spaces, Like is written as likei, several fields and
            // values are joined by commas, and milliseconds are written with three digits and a Z.
            Assert.Equal("(time gte '2021-03-07T14:05:09.120Z')and(situation_type likei 'system')or(source_user_name exists)" +
                "and(source_user_name,ack_user eq 'a','b')", query);
            Assert.Equal("(id nexists)", new UnaryExpression("id", UnaryExpressionType.NotExists).ToString());
            Assert.Equal(string.Empty, new UnaryExpression().ToString());
            // A single quote inside a value is doubled.
            Assert.Equal("(source_user_name eq 'O''Neil')", new BinaryExpression("source_user_name", ExpressionOp.Equal, "O'Neil").ToString());
        }

        [Fact]
        public async Task AcknowledgeAndSilenceChangeTheEvent()
        {
            Assert.True(await SignIn());
            Dictionary<Filters.Value, string> all = new Dictionary<Filters.Value, string>();
            // Every check below reads the events again, so it shows what the VMS stored rather
            // than the state of this object.
            VxEvent alarm = (await _sdk.GetEvents(all)).First(e => e.Id == "ev2");

            // Silencing for the default time marks the event Silenced, and silencing for 0 seconds
            // returns it to AckNeeded.
            Assert.True(await alarm.Silence(SerEventDevice._defaultSuppressTimeInSeconds));
            Assert.Equal(AckState.Silenced, (await _sdk.GetEvents(all)).First(e => e.Id == "ev2").AckState);
            Assert.True(await alarm.Silence(0));
            Assert.Equal(AckState.AckNeeded, (await _sdk.GetEvents(all)).First(e => e.Id == "ev2").AckState);

            Assert.True(await alarm.Acknowledge());
            VxEvent acked = (await _sdk.GetEvents(all)).First(e => e.Id == "ev2");
            Assert.Equal(AckState.Acked, acked.AckState);
            Assert.Equal("admin", acked.AckUserName);
        }

        [Fact]
        public async Task ServerListIsSavedAsTheDataObjectAndReadBack()
        {
            Assert.True(await SignIn());
            AccessControlPluginConfiguration config = await _manager.GetClientConfig();
            // Before any save there is no stored configuration object, so the list is null.
            Assert.Null(config.AccessControlConfiguration.AccessControlList);

            config.AccessControlConfiguration.AccessControlList = new List<AccessControlSystem>
            {
                new AccessControlSystem { ServerName = "Main", IPAddress = "127.0.0.1", Port = 49152 }
            };
            await _manager.SaveClientConfigAsync(config);
            config = await _manager.GetClientConfig();
            Assert.Equal("Main", config.AccessControlConfiguration.AccessControlList.Single().ServerName);

            config.AccessControlConfiguration.AccessControlList[0].Port = 49153;
            await _manager.SaveClientConfigAsync(config);

            // A new manager on the same SDK reads the second save, so the configuration lives in a
            // VMS data object, not in the manager. A single object shows that the second save
            // updated it in place.
            CommunicationManager restarted = new CommunicationManager(_sdk, new PluginLog("AccessControl"));
            config = await restarted.GetClientConfig();
            Assert.Equal(49153, config.AccessControlConfiguration.AccessControlList.Single().Port);
            Assert.Single(await _sdk.GetObjects());

            // A first save that nothing read before reports success, and the next save updates that object.
            VmsData.Current = null;
            // VXSystem takes VmsData.Current when it is built, so the test signs in again after
            // the reset before using the SDK.
            Assert.True(await SignIn());
            CommunicationManager fresh = new CommunicationManager(_sdk, new PluginLog("AccessControl"));
            // This manager has read nothing, so its first save creates the object and reports
            // true; the single object after the next save shows it kept that object and updated
            // it.
            Assert.True(await fresh.SaveClientConfigAsync(config));
            await fresh.SaveClientConfigAsync(config);
            Assert.Single(await _sdk.GetObjects());
        }

        [Fact]
        public void PluginStateKeepsItsFiltersThroughXml()
        {
            PluginState state = new PluginState(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), null, true, false, true,
                false, 3, 7, true, new ESerUser { Name = "admin", UPN = "admin@local" },
                new SerSitCat { Name = "System", Situations = new List<SerSituation> { new SerSituation() } },
                new SerSituation { Name = "Access Denied " }, new SerSortType("Severity"), new SerSortDirection("Ascending"),
                true, 500000, "door") { AccessControlSystemIPAddress = "127.0.0.1" };

            // XmlSerializer needs PluginState to have a public parameterless constructor and
            // public settable properties for this round trip.
            XmlSerializer serializer = new XmlSerializer(typeof(PluginState));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, state);
            PluginState restored = (PluginState)serializer.Deserialize(new StringReader(xml.ToString()));

            Assert.Equal(state.StartDateTimeFilter, restored.StartDateTimeFilter);
            Assert.Equal(new[] { true, false, true, false, true, false },
                new[] { restored.Acknowledged, restored.Logged, restored.NeedsAttention, restored.InProgress, restored.UserEventsOnly, restored.IgnoreIncomingEvents });
            Assert.Equal(new[] { "3", "7", "admin", "System", "Access Denied ", "Severity", "Ascending", "door", "127.0.0.1" },
                new[] { restored.BeginSeverityRange.ToString(), restored.EndSeverityRange.ToString(), restored.User.Name, restored.SitCat.Name,
                    restored.Situation.Name, restored.SortType.Name, restored.SortDirection.Name, restored.MatchCameraText, restored.AccessControlSystemIPAddress });
        }

        [Fact]
        public void PluginLogWritesThroughTraceWithItsName()
        {
            StringWriter written = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(written);
            // Trace.Listeners is shared by the whole process, so the listener is removed in
            // finally even if logging throws.
            Trace.Listeners.Add(listener);
            try
            {
                new PluginLog("AccessControl").TraceError("unhandled");
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // PluginLog puts its name in brackets before each message.
            Assert.Contains("[AccessControl] unhandled", written.ToString());
        }
    }
}
