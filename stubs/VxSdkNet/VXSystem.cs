// Stand-in for the VMS SDK (VxSdkNet): a signed-in connection to the in-memory VMS.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VxSdkNet
{
    /// <summary>
    /// A connection to a VMS. The licence key is only kept.
    /// </summary>
    public class VXSystem : IDisposable
    {
        /// <summary>
        /// Works on the process-wide in-memory VmsData instead of a network connection: the
        /// constructor only stores host, port and licence key and ignores useSsl, signing in only
        /// records a user name, and every read or change checks that name and then locks the shared
        /// data.
        /// </summary>
        private readonly VmsData _vms = VmsData.Current;
        private string _user;

        public VXSystem(string ip, ushort port, bool useSsl, string licenseKey)
        {
            Ip = ip;
            Port = port;
            LicenseKey = licenseKey;
        }

        public string Ip { get; }
        public ushort Port { get; }
        public string LicenseKey { get; }

        /// <summary>
        /// Live event handlers and the situations each was subscribed to.
        /// </summary>
        public List<KeyValuePair<Action<Event>, List<Situation>>> Subscriptions { get; } = new List<KeyValuePair<Action<Event>, List<Situation>>>();

        /// <summary>
        /// Signs in with a token the VMS issued; any non-empty token is taken.
        /// </summary>
        public Results.Value Login(string authToken)
        {
            return SignIn(string.IsNullOrEmpty(authToken) ? null : "token");
        }

        /// <summary>
        /// Signs in as a user of the VMS.
        /// </summary>
        public Results.Value Login(string userName, string password)
        {
            return SignIn(_vms.Users.FirstOrDefault(u => u.Name == userName && u.Password == password)?.Name);
        }

        private Results.Value SignIn(string user)
        {
            if (_user != null)
            {
                return Results.Value.ResultAlreadyLoggedIn;
            }

            _user = user;
            return user == null ? Results.Value.ResultUnauthorized : Results.Value.ResultSuccess;
        }

        public List<Situation> Situations { get { return Read(() => _vms.Situations.ToList()); } }
        public List<User> Users { get { return Read(() => _vms.Users.ToList()); } }
        public List<DataSource> DataSources { get { return Read(() => _vms.DataSources.ToList()); } }
        public List<DataObject> DataObjects { get { return Read(() => _vms.DataObjects.ToList()); } }

        public List<Event> GetEvents(Dictionary<Filters.Value, string> filters)
        {
            List<Event> events = Read(() => _vms.FindEvents(filters));
            events.ForEach(e => e.SignedInUser = _user);
            return events;
        }

        public Results.Value SubscribeToEventsByType(Action<Event> handler, List<Situation> situations)
        {
            if (_user == null)
            {
                return Results.Value.ResultUnauthorized;
            }

            Subscriptions.Add(new KeyValuePair<Action<Event>, List<Situation>>(handler, situations));
            return Results.Value.ResultSuccess;
        }

        public Results.Value AddDataObject(NewDataObject newDataObject)
        {
            return Change(() => _vms.DataObjects.Add(new DataObject
            {
                Id = Guid.NewGuid().ToString(),
                ClientType = newDataObject.ClientType,
                Data = newDataObject.Data,
                IsPrivate = newDataObject.IsPrivate
            }));
        }

        public Results.Value DeleteDataObject(DataObject dataObject)
        {
            bool removed = false;
            Results.Value result = Change(() => removed = _vms.DataObjects.Remove(dataObject));
            return result == Results.Value.ResultSuccess && !removed ? Results.Value.ResultNotFound : result;
        }

        private T Read<T>(Func<T> read) where T : class
        {
            if (_user == null)
            {
                return null;
            }

            lock (_vms)
            {
                return read();
            }
        }

        private Results.Value Change(Action change)
        {
            if (_user == null)
            {
                return Results.Value.ResultUnauthorized;
            }

            lock (_vms)
            {
                change();
            }
            return Results.Value.ResultSuccess;
        }

        public void Dispose()
        {
            _user = null;
            Subscriptions.Clear();
        }
    }
}
