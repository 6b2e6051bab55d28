/*
 * Connects to the VideoXpert system through the injected IVxSdk, subscribes to its access-control
 * and external situations, and keeps a UI-bound collection of events filtered by the user's
 * current plugin state. Authenticate logs in and subscribes. Live events then reach
 * OnVxSystemEvent on the SDK's thread and are handed to AddUpdateEvent on the UI thread. GetEvents
 * polls the server for a time window, stores the collection and the plugin state that live events
 * are later checked against, and feeds each result through the same AddUpdateEvent path. Nothing
 * is added to the list until GetEvents has supplied the collection. Other methods fill the user
 * and situation-category pickers and load or save the plugin configuration as a private data
 * object on the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;

using Newtonsoft.Json;

using PluginLogger;

using static VxSdkNet.Filters;

using System.Net.Http;

using Dranetia.AccessControlVxPlugin.Services.VxSdk;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using Dranetia.AccessControlVxPlugin.Messages;
using Dranetia.AccessControlVxPlugin.Utilities;

using Dranetia.Serenity.Filter;

namespace Dranetia.AccessControlVxPlugin.Managers
{
    public class CommunicationManager
    {
        private List<VxSituation> _subscriptions;
        bool _needToResubscribe;

        /// <summary>
        /// UTC time after which the next incremental GetEvents call widens its window. It stays
        /// null until the first incremental call, then is kept 30 seconds ahead.
        /// </summary>
        DateTime? _nextDeepPollTimeUTC;
        public int StartIndex;

        const string _serenityClientType = "Dranetia.AccessControlVxPlugin";
        const string _pageStartValue = "0";
        const string _pageSize = "50";

        const string _ackStateAscending = "ack_state-asc";
        const string _severityDecending = "severity-desc";
        const string _timeAscending = "time-asc";

        const string _ackStateDecending = "ack_state-desc";
        const string _severityAscending = "severity-asc";
        const string _timeDecending = "time-desc";

        const string _defaultText = "q";

        object _vxSystemLock = new object();
        object _subscriptionsLock = new object();

        string _lastSearchedSituationType = System.String.Empty;

        PluginLog _logger;

        public AccessControlIPC.AccessControlIPCClient _client;
        /// <summary>
        /// The setter only assigns when the reference differs and has no other side effect.
        /// </summary>
        public AccessControlIPC.AccessControlIPCClient Client
        {
            get
            {
                return _client;
            }
            set
            {
                if (_client != value)
                {
                    _client = value;
                }
            }
        }

        IVxSdk _vxsdk;
        List<VxUser> _users;

        /// <summary>
        /// Collection supplied by GetEvents. While it is null, AddUpdateEvent drops every live
        /// event.
        /// </summary>
        ObservableCollection<SerEventDevice> _observableEvents;

        /// <summary>
        /// Assigned by GetEvents only after a non-empty query has been built. It also decides where
        /// AddUpdateEvent inserts new rows.
        /// </summary>
        PluginState _lastPluginState; // used to access filter values 

        /// <summary>
        /// Server data object holding the saved configuration, cached by GetClientConfig. When it
        /// is set, SaveClientConfigAsync updates it in place instead of creating a new object.
        /// </summary>
        VxObject _configurationDataObject = null;

        /// <summary>
        /// Window bounds from the last GetEvents call. The end bound is the anchor for the next
        /// incremental start; the start bound is recorded only on shallow searches.
        /// </summary>
        public Nullable<DateTime> _lastSearchStartTime = null;
        public Nullable<DateTime> _lastSearchEndTime = null;

        public string BaseUri { get; set; }
        public string AuthToken { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }

        public event EventHandler<UserAddedEventArgs> UserAdded;

        /// <summary>
        /// The constructor only stores its dependencies; connecting and subscribing happen in
        /// Authenticate.
        /// </summary>
        public CommunicationManager(IVxSdk vxsdk, PluginLog logger)
        {
            _vxsdk = vxsdk;

            _logger = logger;

            _users = new List<VxUser>();
        }

        /// <summary>
        /// Function to Authenticate towards VMS
        /// </summary>
        public async Task<bool> Authenticate()
        {
            _logger.TraceInformation("Authenticate() ->  Authenticating...");
            // BaseUri must be an absolute URI, otherwise the Uri constructor throws and, with no
            // catch here, the exception reaches the caller. Without an explicit port, Uri.Port
            // gives the scheme default, for example 443 for https.
            System.Uri baseUri = new System.Uri(BaseUri);
            VxEndpoint vxEndpoint = new VxEndpoint
            {
                Ip = baseUri.Host,
                Port = (ushort)baseUri.Port,
                AuthToken = AuthToken,
                Username = UserName,
                Password = PassWord
            };

            // The outcome is read from IsConnected after Login, not from a return value.
            await _vxsdk.Login(vxEndpoint);

            System.Diagnostics.Trace.WriteLine(System.DateTime.Now.ToString() + " - " + vxEndpoint.Ip + " - Logged into VideoXpert: " + _vxsdk.IsConnected);

            // Subscription is attempted only after a successful login. The returned flag is the
            // connection state read after subscribing.
            if (_vxsdk.IsConnected)
            {
                await SubscribeToAccessControlVxEvents();
            }

            return _vxsdk.IsConnected;
        }

        /// <summary>
        /// Function to receive VMS events. They arrive on the SDK's thread, and are added on the UI thread, where
        /// the event list is merged.
        /// </summary>
        public async void OnVxSystemEvent(VxEvent systemEvent)
        {
            // Dispatcher.Invoke with a Task-returning lambda runs AddUpdateEvent on the UI thread
            // up to its first await and returns that Task, which is then awaited. All collection
            // changes therefore happen on the UI thread. Being async void, the SDK caller never
            // observes completion.
            await Application.Current.Dispatcher.Invoke(() => AddUpdateEvent(systemEvent));
        }

        /// <summary>
        /// Function to Add Update received events
        /// </summary>
        async Task<bool> AddUpdateEvent(VxEvent systemEvent)
        {
            // The result is true once a new event, unseen by ID and passing the current filter,
            // has been inserted.
            bool somethingAdded = false;

            try
            {
                // Per-event situation lookup sets the row flags. For example, AutoAcknowledge 0
                // gives needsAcknowledgement true, 30 gives false, and an unknown situation leaves
                // both flags false.
                VxSituation situation = await _vxsdk.GetSituation(systemEvent.SituationType);
                bool shouldNotify = false;
                bool needsAcknowledgement = false;
                if (situation != null)
                {
                    shouldNotify = situation.ShouldNotify;
                    needsAcknowledgement = situation.AutoAcknowledge <= 0;
                }

                if (_observableEvents != null)
                {
                    // The user_added check below sits inside this branch, so UserAdded is not
                    // raised before GetEvents has run.
                    SerEventDevice newEvent = new SerEventDevice(systemEvent, _vxsdk, shouldNotify, needsAcknowledgement, _users);

                    // This runs before the duplicate check, so a repeated user_added event raises
                    // UserAdded again. Any failure here, such as no handler being attached, is
                    // swallowed and the event is still processed.
                    if (newEvent.Situation_Type.Equals("admin/user_added"))
                    {
                        try
                        {
                            var v = systemEvent.Properties.Find(x => x.Key == "name");
                            UserAddedEventArgs args = new UserAddedEventArgs(v.Value);

                            UserAdded.Invoke(this, args);
                        }
                        catch { }
                    }

                    // Deduplication by ID comes first, then the filter check against the stored
                    // plugin state.
                    if (!FindEvent(newEvent) && MatchesFilter(newEvent))
                    {
                        somethingAdded = true;
                        // Keep latest at the end if sorting is in Ascending order
                        if (_lastPluginState != null && _lastPluginState.SortDirection.Name == "Ascending")
                        {
                            _observableEvents.Add(newEvent);
                        }
                        else
                        {
                            _observableEvents.Insert(0, newEvent);
                        }

                        // The data source id is fetched only after the row is in the list, and
                        // only for newly added events.
                        await newEvent.GetDataSourceId();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures go to Trace rather than _logger. The method then returns the current
                // flag, which is already true if the failure came after insertion.
                System.Diagnostics.Trace.WriteLine("Exception in AddUpdateEvent : " + e.Message);
            }

            return somethingAdded;
        }

        /// <summary>
        /// Subscribe to Security System & External events
        /// </summary>
        async Task SubscribeToAccessControlVxEvents()
        {
            // A null or empty situation list means no subscription call is made.
            IEnumerable<VxSituation> subSituations = await GetAccessControlSituationListForSubscription();

            if (subSituations != null && subSituations.Any())
            {
                // OnVxSystemEvent is the callback, so delivery starts on the SDK's thread.
                bool success = await _vxsdk.SubscribeToEventsByType(OnVxSystemEvent, subSituations);

                System.Diagnostics.Trace.WriteLine("\nSubscription result:");
                System.Diagnostics.Trace.WriteLine($"   result: {success}");
                foreach (var situation in subSituations)
                    System.Diagnostics.Trace.WriteLine($"   situation: {situation.Type}");
            }
        }

        /// <summary>
        /// Function to Get Access Control Situation List for subscription
        /// </summary>
        async Task<IEnumerable<VxSituation>> GetAccessControlSituationListForSubscription()
        {
            List<VxSituation> subscriptionList = new List<VxSituation>();
            // Each matching entry is fetched again by type, one SDK call per match, and only
            // non-null results are kept.
            IEnumerable<VxSituation> situations = await _vxsdk.GetSituations();

            // Get security situations
            List<VxSituation> subSecurityList = situations.Where(x => x.Type.Contains("system/access")).ToList();
            foreach (var situation in subSecurityList)
            {
                VxSituation newSub = await _vxsdk.GetSituation(situation.Type);
                if (newSub != null)
                {
                    subscriptionList.Add(newSub);
                }
            }

            // Get external situations
            List<VxSituation> subExternalList = situations.Where(x => x.Type.Contains("external")).ToList();
            foreach (var situation in subExternalList)
            {
                VxSituation newSub = await _vxsdk.GetSituation(situation.Type);
                if (newSub != null)
                {
                    subscriptionList.Add(newSub);
                }
            }

            return subscriptionList;
        }

        /// <summary>
        /// Function to Update Current Filter
        /// </summary>
        public void UpdateCurrentFilter(bool ignoreIncomingEvents)
        {
            // This only toggles IgnoreIncomingEvents on the stored state; before the first
            // GetEvents it does nothing.
            _logger.TraceInformation("UpdateCurrentFilter() ->  Updating current filter...");

            if (_lastPluginState != null)
            {
                _lastPluginState.IgnoreIncomingEvents = ignoreIncomingEvents;
            }
            
        }

        /// <summary>
        /// Function to Fetch User List from VMS
        /// </summary>
        public async Task TryGetUsers(ObservableCollection<ESerUser> ObservableUsers)
        {
            //Get the users
            _logger.TraceInformation("TryGetUsers() ->  Fetching VMS user list..");

            // The caller's collection is appended to, not cleared.
            IEnumerable<VxUser> usersCollection = await _vxsdk.GetUsers();

            //add users to collection
            if (usersCollection.Any())
            {
                // The "All Users" entry is added first, and only when at least one user exists.
                // MatchesFilter and GetSpecificUser treat that name as no user filter.
                ESerUser allUserObject = new ESerUser()
                {
                    Name = "All Users",
                    SelectionText = "Select a user"
                };

                ObservableUsers.Add(allUserObject);

                // Sort alphabetically
                List<VxUser> sortedUserCollection = usersCollection.ToList();
                // The comparison ignores case, so "alice" sorts before "Bob".
                sortedUserCollection.Sort((u1, u2) => String.Compare(u1.Name, u2.Name, true));

                // Add items
                foreach (VxUser user in sortedUserCollection)
                {
                    ObservableUsers.Add(new ESerUser(user));

                    _logger.TraceInformation("User: " + user.Name);
                }
            }
            else
            {
                // When no users are returned, the collection is left as it was and only the log
                // records it.
                _logger.TraceCritical("Error: CommunicationManager.cs: TryGetUsers: _serenityAccessWrapper.SecurityManager.SerSystem.GetUsersAsync(): Returned null.");
            }
        }

        /// <summary>
        /// Function to Get available Situation Categories
        /// </summary>
        public async Task TryGetSitCats(ObservableCollection<SerSitCat> ObservableSitCats)
        {
            //Get the situation categories
            _logger.TraceInformation("TryGetSitCats() ->  Fetching Situation categories..");

            // Both sentinel categories are added even when no situations come back. Their names
            // are compared literally by GetAdvancedQueryString, GetFilter and MatchesFilter.
            IEnumerable<VxSituation> situationCollection = await _vxsdk.GetSituations();

            SerSitCat allSituationObject = new SerSitCat()
            {
                Name = "All Categories",
                Situations = new List<SerSituation>(),
                SelectionText = "Select a category"
            };
            ObservableSitCats.Add(allSituationObject);

            SerSitCat securitySituationObject = new SerSitCat()
            {
                Name = "All Access Control Events",
                Situations = new List<SerSituation>(),
                SelectionText = "All Access Control Events"
            };
            ObservableSitCats.Add(securitySituationObject);

            _logger.TraceInformation("UpdateSitCats() ->  Updating situation categories...");

            //add situation categories to collection
            foreach (VxSituation situation in situationCollection)
            {
                UpdateSitCats(ObservableSitCats, situation);
            }
            
        }

        /// <summary>
        /// Function to Update Situation Categories
        /// </summary>
        void UpdateSitCats(ObservableCollection<SerSitCat> ObservableSitCats, VxSituation situation)
        {
            SerSitCat ownerSitCat = null;

            // String.Compare with no options is culture-sensitive and case-sensitive, so names
            // differing only in case form separate categories.
            string sitCatName = SerSitCat.GetSitCatName(situation.Type);

            foreach (SerSitCat iSitCat in ObservableSitCats)	//iterate through all of the existing categories to see if we need to create a new one for this situation
            {
                if (String.Compare(iSitCat.Name, sitCatName) == 0)
                {
                    ownerSitCat = iSitCat;
                    break;
                }
            }

            // A new category always starts with an "All Events" entry ahead of its real
            // situations.
            if (ownerSitCat == null)	//create a new situation category if we didn't find one
            {
                ownerSitCat = new SerSitCat() { Name = sitCatName };
                ownerSitCat.Situations = new List<SerSituation>();
                SerSituation situationAll = new SerSituation()
                {
                    Name = "All Events",
                    SelectionText = "Select an event type"
                }; // create an "All" situation category object

                ownerSitCat.Situations.Add(situationAll);

                ObservableSitCats.Add(ownerSitCat);
            }

            SerSituation newSituation = new SerSituation(situation);
            ownerSitCat.Situations.Add(newSituation);
        }

        /// <summary>
        /// Function to Get Devices
        /// </summary>
        public async Task<bool> GetEvents(ObservableCollection<SerEventDevice> ObservableEvents, PluginState pluginState, bool getFromStart, bool updateevents)
        {
            // A null state returns incomplete without touching the stored collection.
            if (pluginState == null)
            {
                return false;
            }

            bool searchComplete = false;

            // The collection is stored here so that live events from OnVxSystemEvent land in the
            // same list.
            _observableEvents = ObservableEvents;

            try
            {
                // Get the events.  
                IEnumerable<VxEvent> eventCollection = null;

                string eventQueryParams = System.String.Empty;
                string queryParams = System.String.Empty;

                // The local start is converted to UTC. EndDateTimeFilter is used as stored,
                // otherwise the current UTC time ends the window.
                DateTime? searchStartTime = pluginState.CurrentStartTimeLocal.ToUniversalTime();  // searchStartTime is in local time, but _vxsdk.GetEvents requires UTC.
                DateTime? searchEndTime = null;

                if (pluginState.EndDateTimeFilter != null)
                {
                    searchEndTime = pluginState.EndDateTimeFilter;
                }
                else
                {
                    searchEndTime = DateTime.UtcNow;
                }

                // Incremental mode. On the first call the deep-poll time is null, so the shallow
                // branch runs and the timer is then set to now+30s. A call after that moment
                // starts 60s before the last end and re-arms the timer for another 30s. Other
                // calls start 2s before the last end, or 1s before LastEventTime when no search
                // has run yet.
                if (getFromStart == false)
                {
                    // This is to deal with "late" arrival of events data.
                    // Normally, the amount of time that _lastSearchEndTime has passed since should contain all of the events that were missed.
                    if (_nextDeepPollTimeUTC != null && _nextDeepPollTimeUTC < DateTime.UtcNow)
                    {
                        if (_lastSearchEndTime != null)
                        {
                            // Go back a min from last search end
                            searchStartTime = _lastSearchEndTime.Value - new TimeSpan(0, 0, 60);
                        }

                        _nextDeepPollTimeUTC = DateTime.UtcNow + new TimeSpan(0, 0, 30);
                    }
                    else // This is a normal "shallow" search window.
                    {
                        if (_lastSearchEndTime != null)
                        {
                            // last query end time minus a few milliseconds -- ends up being "the last event that came in".  2ms in this case because that is the resolution at which vcs puts events in the DB
                            searchStartTime = _lastSearchEndTime.Value - new TimeSpan(0, 0, 2);
                        }
                        else if (pluginState.LastEventTime != null)
                        {
                            searchStartTime = pluginState.LastEventTime - new TimeSpan(0, 0, 1);
                        }

                        _lastSearchStartTime = searchStartTime;
                    }

                    // The first incremental call arms the deep-poll timer.
                    if (_nextDeepPollTimeUTC == null)
                    {
                        _nextDeepPollTimeUTC = DateTime.UtcNow + new TimeSpan(0, 0, 30);
                    }
                }

                // This determines whether we "searched all the way to the start of the search window" - i.e., whether more searches are needed; also determines 
                // whether we can sleep between searches; if not, we want to search continuously

                TimeSpan? currentSearchWindowSize = searchEndTime - searchStartTime;
                // Windows longer than 24 hours are cut. For example, a start 3 days back queries
                // only its first 24 hours and returns false; a following incremental call starts
                // 2s before that cut and moves forward. A window of 24 hours or less returns true.
                TimeSpan searchWindowOnWhichToGetMoreEvents = new TimeSpan(24, 0, 0);

                if (currentSearchWindowSize > searchWindowOnWhichToGetMoreEvents)
                {
                    // make the next window earlier
                    searchEndTime = searchStartTime + searchWindowOnWhichToGetMoreEvents;
                }
                else
                {
                    searchComplete = true;
                }

                // The end is stored before the query runs, so the next incremental window starts
                // from it even if this fetch fails.
                _lastSearchEndTime = searchEndTime;

                string situationName = System.String.Empty;
                // Only the category name reaches the server query. The specific situation and user
                // selections are checked per event by MatchesFilter inside AddUpdateEvent.
                if (pluginState != null && pluginState.SitCat != null)
                {
                    situationName = pluginState.SitCat.Name;
                }
                string advancedQuery = GetAdvancedQueryString(searchStartTime, searchEndTime, situationName);

                // An empty query arises only from a null start time; the method then reports
                // incomplete without querying and without storing the state.
                if (System.String.IsNullOrEmpty(advancedQuery))
                {
                    return false;
                }

                Dictionary<VxSdkNet.Filters.Value, string> filters = new Dictionary<VxSdkNet.Filters.Value, string>();

                filters.Add(Value.AdvancedQuery, advancedQuery);

                // The state is stored before results arrive, so MatchesFilter applies this
                // request's filters to them and to later live events.
                _lastPluginState = pluginState;

                eventCollection = await _vxsdk.GetEvents(filters);

                // Clearing happens after the fetch, so existing rows stay visible during the call.
                // Results then pass one by one through the same deduplication and filter path as
                // live events.
                if (getFromStart)
                {
                    _observableEvents.Clear();
                }

                foreach (VxEvent vxevent in eventCollection)
                {
                    await AddUpdateEvent(vxevent);
                }
            }
            catch (Exception e)
            {
                // searchComplete was computed before the query, so a failed fetch can still return
                // true.
                _logger.TraceInformation("GetEvents Exception: " + e.Message);
            }

            return searchComplete;
        }

        /// <summary>
        /// Entries become "Key:Value," pieces in dictionary enumeration order. Two entries give
        /// "TimeStart:a,TimeEnd:b," with a trailing comma, and an empty dictionary gives "".
        /// </summary>
        string GetFilterString(Dictionary<Value, string> filters)
        {
            string filterString = String.Empty;
            foreach (KeyValuePair<Value, string> entry in filters)
            {
                filterString += entry.Key.ToString() + ":" + entry.Value.ToString() + ",";
            }

            
            return filterString;
        }

        /// <summary>
        /// A dictionary form of the same time and category filters. It returns null when there is
        /// no start time. Times are formatted with a literal Z and are not converted, so callers
        /// must pass UTC values.
        /// </summary>
        Dictionary<VxSdkNet.Filters.Value, string> GetFilter(DateTime? startTime, DateTime? endTime, string sitCatName)
        {
            Dictionary<VxSdkNet.Filters.Value, string> filters = new Dictionary<VxSdkNet.Filters.Value, string>();

            string filterString = string.Empty;

            if (startTime != null)
            {
                filters.Add(VxSdkNet.Filters.Value.TimeStart, ((DateTime)startTime).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
            }
            else
            {
                return null; // no start time = no events!
            }

            if (endTime != null)
            {
                filters.Add(VxSdkNet.Filters.Value.TimeEnd,((DateTime)endTime).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
            }

            if (!string.IsNullOrWhiteSpace(sitCatName) && sitCatName != "All Categories")
            {
                // The access-control sentinel maps to the "system/access" type. Other names are
                // lowercased; blank or "All Categories" adds no type filter.
                if (sitCatName == "All Access Control Events")
                {
                    filters.Add(VxSdkNet.Filters.Value.SituationType, "system/access");
                }
                else
                {
                    filters.Add(VxSdkNet.Filters.Value.SituationType, sitCatName.ToLower());
                }
            }

            return filters;
        }

        /// <summary>
        /// Builds the server query as a start-time condition, an optional end-time condition, and
        /// an optional situation condition.
        /// </summary>
        string GetAdvancedQueryString(DateTime? startTime, DateTime? endTime, string sitCatName)
        {
            AdvancedQuery advancedQuery = null;
            string queryForVcsOrSecurityEvents = string.Empty;
            string queryForExternalEvents = string.Empty;

            string formattedStartTime = string.Empty;
            string formattedEndTime = string.Empty;

            // Without a start time it returns an empty string, which GetEvents treats as "do not
            // query".
            if (startTime != null)
            {
                formattedStartTime = DateTimeExtensions.ToSerenityUTCString((DateTime)startTime);
                advancedQuery = new AdvancedQuery("time", ExpressionOp.GreaterThanOrEqual, formattedStartTime);
            }
            else
            {
                return string.Empty;
            }

            if (endTime != null)
            {
                formattedEndTime = DateTimeExtensions.ToSerenityUTCString((DateTime)endTime);
                advancedQuery.And("time", ExpressionOp.LessThanOrEqual, formattedEndTime);
            }

            if (!string.IsNullOrWhiteSpace(sitCatName) && sitCatName != "All Categories")
            {
                    // The access-control sentinel cannot be expressed through the AdvancedQuery
                    // chain. It becomes a raw fragment matching types like 'system/access' or
                    // 'external', joined after ToString with "and". Other category names are
                    // lowercased and use Like.
                    if (sitCatName == "All Access Control Events")
                    {
                    queryForVcsOrSecurityEvents = "(situation_type likei 'system/access','external')";
                }
                else
                {
                    advancedQuery.And("situation_type", ExpressionOp.Like, sitCatName.ToLower());
                }
            }

            string resultAdvQuery = advancedQuery.ToString();
            if(!string.IsNullOrEmpty(queryForVcsOrSecurityEvents))
            {
                resultAdvQuery += "and" + queryForVcsOrSecurityEvents;
            }

            return resultAdvQuery;
        }

        /// <summary>
        /// Adds a "situation_type" entry when a concrete situation other than "All Events" is
        /// selected, and returns whether it did. Dictionary.Add throws if the key is already
        /// present.
        /// </summary>
        bool GetSpecificSituationType(PluginState pluginState, ref Dictionary<string, string> eventQueryParams)
        {
            _logger.TraceInformation("GetSpecificSituationType() -> Getting specific situation");
            bool includeSituationQuery = false;

            if (pluginState != null &&
                pluginState.Situation != null &&
                pluginState.Situation.SituationObj != null &&
                !string.IsNullOrWhiteSpace(pluginState.Situation.SituationObj.Type) &&
                string.Compare(pluginState.Situation.SituationObj.Type, "All Events") != 0)
            {
                includeSituationQuery = true;

                eventQueryParams.Add("situation_type", pluginState.Situation.SituationObj.Type);
            }

            return includeSituationQuery;
        }

        /// <summary>
        /// Appends a case-insensitive likei clause with the category name as entered, not
        /// lowercased as in GetAdvancedQueryString. Each builder here joins clauses with "and" and
        /// no spaces.
        /// </summary>
        void GetGeneralSituationType(PluginState pluginState, ref string queryParams)
        {
            _logger.TraceInformation("GetGeneralSituationType() -> Getting general situation type");
            if (pluginState != null && pluginState.SitCat != null &&
                !string.IsNullOrWhiteSpace(pluginState.SitCat.Name) && string.Compare(pluginState.SitCat.Name, "All Categories") != 0)
            {
                if (queryParams.Length > 0)
                {
                    queryParams = $"{queryParams}and(situation_type likei '{pluginState.SitCat.Name}')";
                }

                else
                {
                    queryParams = $"(situation_type likei '{pluginState.SitCat.Name}')";
                }
            }
        }

        /// <summary>
        /// With UserEventsOnly set, it requires a source user name to exist. The returned flag
        /// mirrors that setting.
        /// </summary>
        bool GetShowUser(PluginState pluginState, ref string queryParams)
        {
            _logger.TraceInformation("GetShowUser() -> Setting event query params to show user");
            if (pluginState.UserEventsOnly)
            {
                if (queryParams.Length > 0)
                {
					queryParams = $"{queryParams}and(source_user_name exists)";
                }
                else
                {
                    queryParams = $"(source_user_name exists)";
                }
            }

            return pluginState.UserEventsOnly;
        }

        void GetSpecificUser(PluginState pluginState, ref string queryParams)
        {
            _logger.TraceInformation("GetSpecificUser() -> Setting event query params to show specific user");
            // The "All Users" check uses the display Name, but the clause filters on UPN, matching
            // it against both the source user and the acknowledging user.
            if (pluginState != null && pluginState.User != null &&
                !string.IsNullOrWhiteSpace(pluginState.User.Name) && string.Compare(pluginState.User.Name, "All Users") != 0)
            {
                if (queryParams.Length > 0)
                {
                    queryParams = $"{queryParams}and(source_user_name,ack_user eq '{pluginState.User.UPN}')";
                }
                else
                {
                    queryParams = $"(source_user_name,ack_user eq '{pluginState.User.UPN}')";
                }
            }
        }

        void GetSeverityRange(PluginState pluginState, ref string queryParams)
        {
            _logger.TraceInformation("GetSeverityRange() -> Setting event query params to get severity range");
            // The full range 1 to 10 adds nothing. Otherwise both bounds are inverted with 11 - x,
            // because the UI range runs opposite to the server's severity.
            if (pluginState.BeginSeverityRange != 1 || pluginState.EndSeverityRange != 10)
            {
                try
                {
                    // For example, range 3 to 7 gives beginSeverity 8 and endSeverity 4, producing
                    // "(severity lte '8')and(severity gte '4')".
                    int beginSeverity = 11 - pluginState.BeginSeverityRange;
                    int endSeverity = 11 - pluginState.EndSeverityRange;

                    if (queryParams.Length > 0)
                    {
                        queryParams = $"{queryParams}and(severity lte '{beginSeverity.ToString()}')and(severity gte '{endSeverity.ToString()}')";
                    }
                    else
                    {
                        queryParams = $"(severity lte '{beginSeverity.ToString()}')and(severity gte '{endSeverity.ToString()}')";
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// The out string is always assigned. It ends up empty unless at least one acknowledgement
        /// flag is set.
        /// </summary>
        void GetAckStateParams(PluginState pluginState, out string queryParams)
        {
            _logger.TraceInformation("GetAckStateParams() -> Setting event query params to get acknowledge state");
            bool setAck = false;
            queryParams = "(ack_state eq ";
            // A changed severity range alone enters this block but sets no ack value, so the
            // result is reset to "".
            if (pluginState.Acknowledged || pluginState.Logged || pluginState.NeedsAttention || pluginState.InProgress || pluginState.BeginSeverityRange != 1 || pluginState.EndSeverityRange != 10)
            {
                // Values are comma-joined. For example, Logged plus NeedsAttention yields
                // "(ack_state eq 'auto_acked','no_ack_needed','ack_needed')".
                if (pluginState.Acknowledged)
                {
                    queryParams = $"{queryParams}'acked'";
                    setAck = true;
                }

                if (pluginState.Logged)
                {
                    if (setAck)
                    {
                        queryParams = $"{queryParams},'auto_acked','no_ack_needed'";
                    }
                    else
                    {
                        queryParams = $"{queryParams}'auto_acked','no_ack_needed'";
                    }

                    setAck = true;
                }

                if (pluginState.NeedsAttention)
                {
                    if (setAck)
                    {
                        queryParams = $"{queryParams},'ack_needed'";
                    }
                    else
                    {
                        queryParams = $"{queryParams}'ack_needed'";
                    }

                    setAck = true;
                }

                if (pluginState.InProgress)
                {
                    if (setAck)
                    {
                        queryParams = $"{queryParams},'silenced'";
                    }
                    else
                    {
                        queryParams = $"{queryParams}'silenced'";
                    }

                    setAck = true;
                }

                queryParams = $"{queryParams})";
            }

            if (setAck == false)
            {
                queryParams = "";
            }
        }

        /// <summary>
        /// With a cached object the configuration is updated in place; otherwise a new private data
        /// object is created. UpdateUIMessage is sent in both branches but not when an exception is
        /// thrown.
        /// </summary>
        public async Task<bool> SaveClientConfigAsync(Model.AccessControlPluginConfiguration clientConfig)
        {
            bool success = false;
            try
            {
                _logger.TraceInformation("SaveClientConfigAsync() ->  Saving configuration to core");

                if (_configurationDataObject != null)
                {
                    success = await UpdateClientConfigAsync(clientConfig);

                    // UpdateUIMessage goes out through the MvvmLight default Messenger to whatever
                    // views are registered for it.
                    Messenger.Default.Send(new UpdateUIMessage());
                }
                else
                {
                    // The client type constant is the same key GetClientConfig searches for.
                    string data = JsonConvert.SerializeObject(clientConfig);

                    VxNewDataObject newDataObj = new VxNewDataObject()
                    {
                        ClientType = _serenityClientType,
                        IsPrivate = true,
                        Data = data
                    };

                    bool saveResult = await _vxsdk.SaveObject(newDataObj);
                    success = saveResult;
                    if (!saveResult)
                    {
                        _logger.TraceInformation("Exception saving client config");
                    }
                    else
                    {
                        // Reads the new object back, so the next save updates it in place.
                        await GetClientConfig();
                    }
                    Messenger.Default.Send(new UpdateUIMessage());
                }
            }
            catch (Exception e)
            {
                _logger.TraceError("Exception saving client config: " + e.Message);
            }

            return success;
        }

        #region Client Configurations
        /// <summary>
        /// Returns a default configuration when no matching object exists or the lookup fails.
        /// Otherwise it parses the first match and caches that object for later saves.
        /// </summary>
        public async Task<Model.AccessControlPluginConfiguration> GetClientConfig()
        {
            _logger.TraceInformation("GetClientConfig() ->  Getting client configuraion..");

            Model.AccessControlPluginConfiguration clientConfig = new Model.AccessControlPluginConfiguration();
            try
            {
                IEnumerable<VxObject> dataObjCol = await _vxsdk.GetObjects();

                foreach (var dataObj in dataObjCol)
                {
                    // The first object with this client type and non-null Data wins; later ones
                    // are ignored.
                    if (dataObj.ClientType == _serenityClientType && dataObj.Data != null)
                    {
                        clientConfig = Model.AccessControlPluginConfiguration.ParseDataObject(dataObj);

                        _configurationDataObject = dataObj;

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.TraceInformation("Unable to get Client Configuration: " + e.Message);
            }

            return clientConfig;
        }

        /// <summary>
        /// Runs synchronously and wraps its flag in a completed task. The serialized JSON replaces
        /// the Data of the cached object's DataObject.
        /// </summary>
        public Task<bool> UpdateClientConfigAsync(Model.AccessControlPluginConfiguration clientConfig)
        {
            bool success = false;

            _logger.TraceInformation("UpdateClientConfigAsync() ->  Updating client configuraion..");

            try
            {
                string data = JsonConvert.SerializeObject(clientConfig);

                if (_configurationDataObject != null)
                {
                    _configurationDataObject.DataObject.Data = data;
                }
            }
            catch (Exception e)
            {
                _logger.TraceInformation("Unable to Update Client Config " + e.Message);
            }

            return Task.FromResult(success);
        }
        #endregion Client Configurations

        void UpdateAcknoledgeEvent(SerEventDevice myEvent)
        {
            // The update is queued on the UI thread with BeginInvoke and not awaited.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only a row with the same ID and a different Ack_State is changed. If the state
                // already matches, time and user are not copied either.
                SerEventDevice eventInCollection = _observableEvents.FirstOrDefault(ev => ev.ID == myEvent.ID && ev.Ack_State != myEvent.Ack_State);
                if (eventInCollection != null)
                {
                    eventInCollection.Ack_State = myEvent.Ack_State;
                    eventInCollection.Ack_Time = myEvent.Ack_Time;
                    eventInCollection.Ack_User = myEvent.Ack_User;
                }
            }));
        }

        //
        // Checks to see if event exists in the collection.
        //
        bool FindEvent(SerEventDevice myEvent)
        {
            // Linear scan by ID, so each check costs one comparison per existing row.
            for (int i = 0; i < _observableEvents.Count; i++)
            {
                if (myEvent.ID == _observableEvents[i].ID)
                    return true;
            }
            return false;
        }

        public bool MatchesFilter(SerEventDevice myEvent)
        {
            // With no stored state, every event is rejected, so nothing is added before GetEvents
            // has run.
            if (_lastPluginState == null)
                return false;
			 // Category rules form one else-if chain, so at most one of the three checks applies.
			 if (_lastPluginState.SitCat != null && !string.IsNullOrWhiteSpace(_lastPluginState.SitCat.Name))
            {
                if (string.Compare(_lastPluginState.SitCat.Name, "All Access Control Events") == 0)
                {
                    // For the access-control sentinel, a type containing "system" must also
                    // contain "access_"; any other type must contain "external".
                    if (myEvent.Situation_Type.Contains("system"))
                    {
                        if (!myEvent.Situation_Type.Contains("access_"))
                        {
                            return false;
                        }
                    }
                    else if (!myEvent.Situation_Type.Contains("external"))
                    {
                        return false;
                    }
                }
                else if (string.Compare(_lastPluginState.SitCat.Name, "All Categories") != 0)
                {
                    // Other categories need a case-insensitive substring match of the category
                    // name.
                    if (!myEvent.Situation_Type.ToLower().Contains(_lastPluginState.SitCat.Name.ToLower()))
                    {
                        return false;
                    }
                }
                else if (_lastPluginState.Situation != null &&
                _lastPluginState.Situation.SituationObj != null &&
                !string.IsNullOrWhiteSpace(_lastPluginState.Situation.SituationObj.Type) &&
                string.Compare(_lastPluginState.Situation.SituationObj.Type, "All Events") != 0)
                {
                    if (!myEvent.Situation_Type.Contains(_lastPluginState.Situation.SituationObj.Type))
                    {
                        return false;
                    }
                }
            }
           

            // UserEventsOnly takes precedence over a selected user and only requires a non-empty
            // source user name.
            if (_lastPluginState.UserEventsOnly)
            {
                if (string.IsNullOrEmpty(myEvent.Source_User_Name))
                {
                    return false;
                }
            }
            else if (_lastPluginState.User != null &&
                !string.IsNullOrWhiteSpace(_lastPluginState.User.Name) && string.Compare(_lastPluginState.User.Name, "All Users") != 0)
            {
                if (string.IsNullOrEmpty(myEvent.Source_User_Name))
                {
                    return false;
                }
                // A selected user matches when the source user name contains the user's UPN; the
                // match is case-sensitive.
                if (!myEvent.Source_User_Name.Contains(_lastPluginState.User.UPN))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
