/*
 * Holds one connection to the SDK's VXSystem and exposes its events, situations, users, data
 * objects, data sources and clip snapshots as wrapper types. Login creates and authenticates the
 * system. After that, each query and update except GetSnapShot checks IsConnected and returns an
 * empty list, null or false when there is no system. Blocking SDK calls run on the thread pool
 * through Task.Run. Situations and data sources are kept in lists that GetSituations,
 * GetDataSources and the lookups by key fill, and SubscribeToEventsByType only finds situations
 * already in that list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using VxSdkNet;
using static VxSdkNet.Filters;

namespace Dranetia.AccessControlVxPlugin.Services.VxSdk
{
    public class VxSdk : IVxSdk
    {
        private const string LicenseKey = "YOUR_VXSDK_LICENSE_KEY";
        /// <summary>
        /// Null whenever no login has succeeded. IsConnected is only this null check, and Logout
        /// disposes the system and clears it.
        /// </summary>
        private VXSystem _system;
        /// <summary>
        /// GetSituations replaces this list whole, and GetSituation adds one entry at a time.
        /// SubscribeToEventsByType matches against it.
        /// </summary>
        private List<Situation> _cachedSituations;
        /// <summary>
        /// GetDataSources replaces this list whole, and GetDataSourceById fills it when empty or
        /// adds a single match.
        /// </summary>
        private List<DataSource> _cachedDataSources;
        /// <summary>
        /// OnEvent and SubscribeToEventsByType both lock on the list itself. This class only adds
        /// handlers and has no way to remove one.
        /// </summary>
        private List<Action<VxEvent>> _subscribers;
        /// <summary>
        /// Kept from the last Login call; SendRequest reads it for snapshot credentials.
        /// </summary>
        private VxEndpoint _vxEndpoint;

        public bool IsConnected
        {
            get
            {
                return _system != null;
            }
        }

        public VxSdk()
        {
            this._cachedSituations = new List<Situation>();
            this._cachedDataSources = new List<DataSource>();
            this._subscribers = new List<Action<VxEvent>>();
            // Runs on every construction and sets the SDK log level to info.
            VxGlobal.SetLogLevel(LogLevel.Value.LogLevelInfo);
        }

        /// <summary>
        /// Copies the handler list under the lock and calls the handlers outside it. A handler that
        /// subscribes another one therefore does not change the list being iterated. Each handler
        /// gets its own VxEvent wrapper around the same SDK event.
        /// </summary>
        private void OnEvent(Event vxEvent)
        {
            List<Action<VxEvent>> subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToList();
            }

            foreach (var subscriber in subscribers)
            {
                var wrappedEvent = new VxEvent(vxEvent);
                subscriber(wrappedEvent);
            }
        }

        /// <summary>
        /// Returns false and stores nothing when not connected. When connected, the handler is
        /// added to _subscribers before the SDK call and stays there even if the SDK returns a
        /// failure code. The result is true only for ResultSuccess.
        /// </summary>
        public async Task<bool> SubscribeToEventsByType(Action<VxEvent> handler, IEnumerable<VxSituation> situations)
        {
            var success = false;

            if (IsConnected)
            {
                lock (_subscribers)
                {
                    _subscribers.Add(handler);
                }

                // Matches by Type against the cache only, so a type that GetSituations or
                // GetSituation has not loaded is left out. With an empty cache, the SDK receives
                // an empty list. The query is lazy and runs inside Task.Run when ToList is called.
                var vxSituations = _cachedSituations.Where(cs => situations.Any(s => cs.Type == s.Type));

                // Each handler gets the events of its own situations, once.
                success = await Task.Run(() => _system.SubscribeToEventsByType(vxEvent => handler(new VxEvent(vxEvent)), vxSituations.ToList())) == Results.Value.ResultSuccess;
            }

            return success;
        }

        /// <summary>
        /// Builds a filter from the situation type, the time range and a Limit of count. start and
        /// end are formatted as given, with no ToUniversalTime call and a literal Z. Returns an
        /// empty list when not connected.
        /// </summary>
        public async Task<IEnumerable<VxEvent>> GetEvents(string situationType, DateTime start, DateTime end,
            int startIdx, int count)
        {
            IEnumerable<VxEvent> vxEvents = new List<VxEvent>();

            if (IsConnected)
            {
                var eventFilter = new Dictionary<Filters.Value, string>
                {
                    {Filters.Value.EventSituationType, situationType},
                    {Filters.Value.TimeFilterStart, start.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")},
                    {Filters.Value.TimeFilterEnd, end.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'")},
                    {Filters.Value.Limit, count.ToString()}
                };

                // Select is lazy, so new VxEvent wrappers are created each time the result is
                // enumerated.
                vxEvents = (await Task.Run(() => _system.GetEvents(eventFilter))).Select(vxe => new VxEvent(vxe));
            }

            return vxEvents;
        }

        /// <summary>
        /// Passes the caller's filter to the SDK unchanged and returns an empty list when not
        /// connected.
        /// </summary>
        public async Task<IEnumerable<VxEvent>> GetEvents(Dictionary<Filters.Value, string> filter)
        {
            IEnumerable<VxEvent> vxEvents = new List<VxEvent>();

            if (IsConnected)
            {
                vxEvents = (await Task.Run(() => _system.GetEvents(filter))).Select(vxe => new VxEvent(vxe));
            }

            return vxEvents;
        }

        public async Task<IEnumerable<VxObject>> GetObjects()
        {
            IEnumerable<VxObject> vxObjects = new List<VxObject>();

            if (IsConnected)
            {
                // DataObjects is read on the thread pool, and the wrappers are created lazily on
                // enumeration.
                vxObjects = (await Task.Run(() => _system.DataObjects)).Select(vxo => new VxObject(vxo));
            }

            return vxObjects;
        }

        /// <summary>
        /// Looks in the situation cache first. On a miss, it reads the full Situations list from
        /// the SDK, caches the match and wraps it. For example, the first call for a type fetches
        /// and caches it, and a later call for that type is answered from the cache. Returns null
        /// when not connected or when no situation has that type.
        /// </summary>
        public async Task<VxSituation> GetSituation(string type)
        {
            VxSituation situation = null;

            if (IsConnected)
            {
                var vxSituation = _cachedSituations.FirstOrDefault(s => s.Type == type);

                if (vxSituation == null)
                {
                    vxSituation = await Task.Run(() => _system.Situations.FirstOrDefault(x => x.Type == type));

                    if (vxSituation != null)
                    {
                        situation = new VxSituation(vxSituation);
                        _cachedSituations.Add(vxSituation);
                    }
                }
                else
                {
                    situation = new VxSituation(vxSituation);
                }
            }

            return situation;
        }

        public async Task<IEnumerable<VxSituation>> GetSituations()
        {
            IEnumerable<VxSituation> situations = new List<VxSituation>();

            if (IsConnected)
            {
                var vxSituations = await Task.Run(() => _system.Situations);
                situations = (vxSituations).Select(vxs => new VxSituation(vxs));

                // The cache is replaced with the fresh list, so situations the server no longer
                // reports drop out. The returned wrappers are built lazily from the same list.
                _cachedSituations.Clear();
                _cachedSituations.AddRange(vxSituations);
            }

            return situations;
        }

        public async Task<IEnumerable<VxUser>> GetUsers()
        {
            IEnumerable<VxUser> users = new List<VxUser>();

            if (IsConnected)
            {
                // Users are read on the thread pool and wrapped lazily.
                users = (await Task.Run(() => _system.Users)).Select(vxu => new VxUser(vxu));
            }

            return users;
        }

        /// <summary>
        /// Closes any existing connection first, then builds a new VXSystem from the endpoint's
        /// address and port and the license key. A non-blank AuthToken is used instead of Username
        /// and Password. No result is returned: any code other than ResultSuccess or
        /// ResultAlreadyLoggedIn disposes the system, so callers check IsConnected afterwards.
        /// </summary>
        public async Task Login(VxEndpoint endpoint)
        {
            if (IsConnected)
            {
                await Logout();
            }

            _system = new VxSdkNet.VXSystem(endpoint.Ip, endpoint.Port, true, LicenseKey);
            // Stored before the login result is known, so it stays set even after a failed login.
            _vxEndpoint = endpoint;

            var result = Results.Value.ResultSuccess;

            if (!string.IsNullOrWhiteSpace(endpoint.AuthToken))
            {
                 result = await Task.Run(() => _system.Login(endpoint.AuthToken));
            }
            else
            {
                result = await Task.Run(() => _system.Login(endpoint.Username, endpoint.Password));
            }

            switch (result)
            {
                case Results.Value.ResultSuccess:
                case Results.Value.ResultAlreadyLoggedIn:
                    break;
                default:
                    await Logout();
                    break;
            }
        }

        /// <summary>
        /// Completes synchronously. The system is disposed and cleared so IsConnected turns false;
        /// when already disconnected, the call does nothing.
        /// </summary>
        public Task Logout()
        {
            if (IsConnected)
            {
                _system.Dispose();
                _system = null;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Copies the three fields into the SDK's NewDataObject. Returns true only for
        /// ResultSuccess, and false when not connected or on any other code.
        /// </summary>
        public async Task<bool> SaveObject(VxNewDataObject newVxObject)
        {
            var success = false;

            if (IsConnected)
            {
                var vxNewDataObject = new NewDataObject
                {
                    ClientType = newVxObject.ClientType,
                    Data = newVxObject.Data,
                    IsPrivate = newVxObject.IsPrivate
                };

                if (await Task.Run(() => _system.AddDataObject(vxNewDataObject)) == Results.Value.ResultSuccess)
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Hands the SDK object held by the wrapper back to DeleteDataObject. Returns true only for
        /// ResultSuccess.
        /// </summary>
        public async Task<bool> DeleteObject(VxObject vxObject)
        {
            var success = false;

            if (IsConnected)
            {
                if (await Task.Run(() => _system.DeleteDataObject(vxObject.DataObject)) == Results.Value.ResultSuccess)
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Like GetSituations, it replaces the data source cache with the fresh list and returns
        /// wrappers built lazily over that list.
        /// </summary>
        public async Task<IEnumerable<VxDataSource>> GetDataSources()
        {
            IEnumerable<VxDataSource> dataSources = new List<VxDataSource>();

            if (IsConnected)
            {
                var vxDataSources = await Task.Run(() => _system.DataSources);

                dataSources = (vxDataSources).Select(vxs => new VxDataSource(vxs));

                _cachedDataSources.Clear();

                _cachedDataSources.AddRange(vxDataSources);
            }

            return dataSources;
        }

        /// <summary>
        /// Fills the cache through GetDataSources when the cache is empty, discarding that method's
        /// return value, then looks up the id. A miss reads the SDK's full DataSources list again
        /// and caches the match. Returns null when not connected or when no source has that Id.
        /// </summary>
        public async Task<VxDataSource> GetDataSourceById(string id)
        {
            VxDataSource dataSource = null;

            if (IsConnected)
            {
                if (_cachedDataSources.Count == 0)
                {
                    await GetDataSources();
                }

                var vxDataSource = _cachedDataSources.FirstOrDefault(ds => ds.Id == id);

                if (vxDataSource == null)
                {
                    vxDataSource = await Task.Run(() => _system.DataSources.FirstOrDefault(x => x.Id == id));

                    if (vxDataSource != null)
                    {
                        dataSource = new VxDataSource(vxDataSource);
                        _cachedDataSources.Add(vxDataSource);
                    }
                }
                else
                {
                    dataSource = new VxDataSource(vxDataSource);
                }
            }

            return dataSource;
        }

        /// <summary>
        /// Does not check IsConnected. Asks the clip for a snapshot URL over its own start and end,
        /// then sends an authenticated GET. Any status other than 200 OK is traced and gives null.
        /// A 200 response is read as multipart content, and the bytes of the first part that yields
        /// a non-null array are decoded into an image.
        /// </summary>
        public async Task<BitmapSource> GetSnapShot(VxClip clip)
        {
            BitmapSource bitMap = null;

            var endPoint = clip.GetSnapshotEndpoint(clip.StartTime, clip.EndTime);

            // Throws UriFormatException if the endpoint is not a valid absolute URI; nothing here
            // catches it.
            var uri = new Uri(endPoint);

            var response = await SendRequest(uri);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Trace.WriteLine(string.Format("Unable to retrieve snapshot, server returned {0}.", response.StatusCode));
            }
            else
            {
                var provider = await response.Content.ReadAsMultipartAsync();

                byte[] result = null;

                foreach (var content in provider.Contents)
                {
                    result = await content.ReadAsByteArrayAsync();

                    // The first part holds the image.
                    if (result != null)
                    {
                        break;
                    }
                }

                // result stays null only when the response has no parts, and then null is
                // returned.
                if (result != null)
                {
                    bitMap = BitMapSourceFromBytes(result);
                }
            }

            return bitMap;
        }

        /// <summary>
        /// The cast assumes the converter yields a BitmapSource; any other ImageSource type would
        /// throw InvalidCastException.
        /// </summary>
        private BitmapSource BitMapSourceFromBytes(byte[] imageBytes)
        {
            var converter = new ImageSourceConverter();

            return (BitmapSource)converter.ConvertFrom(imageBytes);
        }

        /// <summary>
        /// Encodes the string's ASCII bytes, so "admin" becomes "YWRtaW4=". Characters outside
        /// ASCII are replaced with '?' before encoding.
        /// </summary>
        private string EncodeToBase64(string toEncode)
        {
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(toEncode));
        }

        /// <summary>
        /// Creates a new handler and client on every call. UseCookies is off, so the handler does
        /// not manage cookies itself and the Cookie header added here is sent as written. With a
        /// non-blank AuthToken, only the auth_token cookie is sent; otherwise the user name and
        /// password go Base64-encoded in two custom headers. Login must have run first, because the
        /// values come from _vxEndpoint.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequest(Uri uri)
        {
            var handler = new HttpClientHandler() { UseCookies = false };
            var httpClient = new HttpClient(handler);
            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            if (!string.IsNullOrWhiteSpace(_vxEndpoint.AuthToken))
            {
                Trace.WriteLine("AuthToken = [hidden]");
                request.Headers.Add("Cookie", "auth_token=" + _vxEndpoint.AuthToken);
            }
            else
            {
                request.Headers.Add("X-Serenity-User", EncodeToBase64(_vxEndpoint.Username));
                request.Headers.Add("X-Serenity-Password", EncodeToBase64(_vxEndpoint.Password));
            }

            return await httpClient.SendAsync(request);
        }
    }
}
