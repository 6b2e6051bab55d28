/*
 * Connects the plugin's main view model to the host and to two communication managers, doing
 * network work in the background and posting view-model changes to the WPF dispatcher. Setting
 * TheHost resolves four host service interfaces that later calls forward to. TheMainViewModel must
 * be set before loading starts, because the loading flags and every refresh write to it.
 * StartBackgroundLoading signs in, loads configuration, fills users, access points and categories,
 * then starts a single loop that polls for events every three seconds. StartACBackgroundLoading
 * connects to the access control server, after which a two-second timer either retries the
 * connection or refreshes access points. RequestClose sets the flag that ends the loops and
 * disposes the timer.
 */
using GalaSoft.MvvmLight.Messaging;
using Dranetia.AccessControlIPC;
using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.Messages;
using Dranetia.AccessControlVxPlugin.Model;
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.AccessControlVxPlugin.ViewModel;
using Dranetia.Phoenix.PluginHostInterfaces;
using PluginLogger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace Dranetia.AccessControlVxPlugin.PluginAPI
{
    public class PluginHostManager : IPluginHostManager, IOCCHost1, IOCCHostJoystick, IOCCHostSerenity, IOCCHostRegisterForDragDrop
    {
        #region Private Members

        private Plugin _evPlugin;

        /// <summary>
        /// Cached token and base address. Null means not fetched yet, so GetAuthToken and
        /// GetBaseURI ask the host service once and then keep the result, even when that result is
        /// an empty string.
        /// </summary>
        private string _authToken;
        private string _baseURI;

        readonly PluginLog _logger;
        private readonly CommunicationManager _communicationManager;
        private readonly ACCommunicationManager _acCommunicationManager;
        /// <summary>
        /// Created after the first successful Connect in GetAccessControlData and disposed in
        /// RequestClose. Its Elapsed handler runs on a thread-pool thread, not on the UI thread.
        /// </summary>
        private System.Timers.Timer _alarmRefreshTimer;

        private string _userName = string.Empty;
        private string _passWord = string.Empty;

        #region Event Refresh
   
        /// <summary>
        /// Shared with the UI through TheMainViewModel. It must be set before loading begins,
        /// because the LoadingInBackground setter and all refresh methods write to it without a
        /// null check.
        /// </summary>
        public MainViewModel _mainViewModel;
                                                                                                            
        /// <summary>
        /// True from the start of StartBackgroundLoading until a load throws, sign-in is refused,
        /// or RefreshEvents finishes applying events. While it is true, further
        /// StartBackgroundLoading calls do not start a load.
        /// </summary>
        private bool _loadingInBackground;
        /// <summary>
        /// Non-null while the event polling loop runs. StartEventBackgroundUpdating checks it to
        /// keep a single loop, and the loop sets it back to null when it ends.
        /// </summary>
        private BackgroundWorker _worker ;
        /// <summary>
        /// Holds the latest worker started either for access control loading or for a user image
        /// load. Each start replaces the reference.
        /// </summary>
        private BackgroundWorker _acWorker;
        private BackgroundWorker _refreshWorker;

        /// <summary>
        /// Set by StartBackgroundLoading. It is true when no user is selected or the user list is
        /// empty, and in that case LoadBackgroundData fetches sort lists, users, access points,
        /// categories and the default category again.
        /// </summary>
        private bool _needToLoadUsersAndSitCats = true;

        private bool _reloadNeeded;
       
        #endregion

        #region Phoenix

        /// <summary>
        /// Host set through TheHost. The four interfaces below are resolved from it and stay null
        /// when a lookup fails, so each forwarding method checks its interface first.
        /// </summary>
        private IHost _host;
        private IOCCHost1 _IOCCHost1;

        private IOCCHostJoystick _IOCCHostJoystick;

        private IOCCHostSerenity _IOCCHostSerenity;
        /// <summary>
        /// Keeps StartACBackgroundLoading from starting a second access control load. It is cleared
        /// when worker_ACLoadInBackground ends.
        /// </summary>
        private bool _loadingACInBackground;

        /// <summary>
        /// Static, so it is shared by every PluginHostManager in the process. Only one
        /// GetAccessControlData connection attempt runs at a time across all instances.
        /// </summary>
        private static bool _isServiceConnecting;
        private IOCCHostRegisterForDragDrop _IOCCHostDragDrop;
        /// <summary>
        /// Read by the polling loop and by the RefreshEvents retry loop. Once it is true, both stop
        /// at their next check.
        /// </summary>
        private bool _shuttingDown = false;

        #endregion

        #endregion

        /// <summary>
        /// Subscribes before any host is set. A UserAdded event reloads both user lists, and three
        /// Messenger registrations route acknowledge, access point state and user image messages to
        /// the private handlers further down.
        /// </summary>
        public PluginHostManager(PluginLog logger, CommunicationManager communicationManager, ACCommunicationManager acCommunicationManager)
        {
            _logger = logger;
            _communicationManager = communicationManager;
            _acCommunicationManager = acCommunicationManager;

            _communicationManager.UserAdded += (sender, args) =>
            {
                // Neither call is awaited, and each catches and logs its own errors, so the event
                // handler does not wait for the lists to refill.
                RefreshUsers();
                RefreshIntegrationUsers();
            };

            //Register For Access Control Eventing
            Messenger.Default.Register<AccessControlEventAcknowledgeMessage>(this, (msg) => AccessControlEventAcknowledge(msg));
            Messenger.Default.Register<AccessPointStateChangeMessage>(this, (msg) => AccessPointStateChange(msg));

            //Message to get the User Details
            Messenger.Default.Register<UserImageMessage>(this, (msg) => GetUserImage(msg));

        }

        #region Public Properties
        /// <summary>
        /// RequestClose sets the flag that ends the refresh loops; the finalizer sets it too.
        /// </summary>
        ~PluginHostManager()
        {
            _shuttingDown = true;
        }

        /// <summary>
        /// A value is copied to ShowLoading on the view model only when it changes, so setting the
        /// same value twice does not touch the UI.
        /// </summary>
        bool LoadingInBackground
        {
            get { return _loadingInBackground; }
            set
            {
                if (_loadingInBackground != value)
                {
                    _loadingInBackground = value;
                    _mainViewModel.ShowLoading = _loadingInBackground;
                }
            }
        }

        /// <summary>
        /// Unlike LoadingInBackground, changes to this flag are not shown in the view model.
        /// </summary>
        bool LoadingACInBackground
        {
            get { return _loadingACInBackground; }
            set
            {
                if (_loadingACInBackground != value)
                {
                    _loadingACInBackground = value;
                }
            }
        }

        public IHost TheHost
        {
            get { return _host; }
            set
            {
                // A null host is stored and logged, but the four resolved interfaces keep their
                // previous values.
                if (value == null)
                {
                    _host = value;
                    _logger.TraceError("Host interface is null.");
                }
                else if (_host != value)
                {
                    // The host is stored before the lookups so that ReportFatalError, which
                    // forwards to _host, reaches this new host when a service cannot be resolved.
                    // Setting the same host again skips all lookups.
                    _host = value;

                    // Instead of using interfaces specific to our plugin, we will use our own interface list created on the host.
                    // In the implementation of that interface we will provide the other interface implementations we need.

                    _IOCCHost1 = ServiceProviderUtil.GetService<IOCCHost1>(_host);
                    // A missing service is reported as a fatal error, but the setter goes on, so
                    // the remaining services are still resolved. Methods whose interface stayed
                    // null log the call instead of making it.
                    if (_IOCCHost1 == null)
                    {
                        _logger.TraceCritical("IOCCHost1 could not be resolved.");
                        ReportFatalError("IOCCHost1 could not be resolved.", string.Empty);
                    }

                    _IOCCHostSerenity = ServiceProviderUtil.GetService<IOCCHostSerenity>(_host);
                    if (_IOCCHostSerenity == null)
                    {
                        _logger.TraceCritical("IOCCHostSerenity could not be resolved.");
                        ReportFatalError("IOCCHostSerenity could not be resolved.", string.Empty);
                    }

                    _IOCCHostJoystick = ServiceProviderUtil.GetService<IOCCHostJoystick>(_host);
                    if (_IOCCHostJoystick == null)
                    {
                        _logger.TraceCritical("IOCCHostJoystick could not be resolved.");
                        ReportFatalError("IOCCHostJoystick could not be resolved.", string.Empty);
                    }

                    _IOCCHostDragDrop = ServiceProviderUtil.GetService<IOCCHostRegisterForDragDrop>(_host);
                    if (_IOCCHostDragDrop == null)
                    {
                        _logger.TraceCritical("IOCCHostDragDrop could not be resolved.");
                        ReportFatalError("IOCCHostDragDrop could not be resolved.", string.Empty);
                    }
                }
            }
        }

        public MainViewModel TheMainViewModel
        {
            get { return _mainViewModel; }
            set { _mainViewModel = value;}
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Passes the flag straight to the communication manager; nothing is reloaded here.
        /// </summary>
        public void UpdateCurrentFilter(bool ignoreIncomingEvents )
        {
            _logger.TraceInformation("--->  Updating Current Filter");
            _communicationManager.UpdateCurrentFilter(ignoreIncomingEvents);
        }

        /// <summary>
        /// Entry point for event loading. TheMainViewModel must already be set, because the first
        /// steps read it and the flag setter writes ShowLoading.
        /// </summary>
        public async Task StartBackgroundLoading()
        {
            if (!LoadingInBackground)
            {
                // Set before any await, so a second call made while this one runs takes the else
                // branch.
                LoadingInBackground = true;

                _logger.TraceInformation("--->  Start a BackgroundWorker() to load or reload more events.");
                // Example: with a selected User and 12 users loaded this is false, so only sign-in
                // and configuration run before the polling loop, which is reused if it is already
                // running. With no selected user, users, access points and categories are fetched
                // again.
                _needToLoadUsersAndSitCats = (_mainViewModel.User == null || _mainViewModel.Users.Count == 0);

                // A from-start request resets the server index to 0 and empties the list before
                // loading, so events are fetched again from the first one.
                if (_mainViewModel.GetFromStart)
                {
                    _logger.TraceInformation("--->  Getting events from start");
                    _communicationManager.StartIndex = 0;
                    _mainViewModel.ClearEventsList();
                }
                await Load();
            }
            else
            {
                _logger.TraceInformation("--->  We are in the middle of loading, so defer this requeset and start loading again after we are finished.");
                _reloadNeeded = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread because it edits collections bound to the view, and awaiting the
        /// DispatcherOperation waits until the lambda has run. The lists are filled only when
        /// empty, so a second call adds no duplicates.
        /// </summary>
        public async Task LoadSortLists()
        {
            _logger.TraceInformation("LoadSortLists() -> Loading Sort Lists");
            await Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Held true while the lists and selections are set, and reset once they are done.
                _mainViewModel.InsideLoadSortLists = true;
                if (_mainViewModel.SortTypes.Count == 0)
                {
                    SerSortType eventSortType = new SerSortType("Time");
                    _mainViewModel.SortTypes.Add(eventSortType);

                    eventSortType = new SerSortType("Severity");
                    _mainViewModel.SortTypes.Add(eventSortType);
                }
                if (_mainViewModel.SortDirections.Count == 0)
                {
                    SerSortDirection eventSortDirection = new SerSortDirection("Descending");
                    _mainViewModel.SortDirections.Add(eventSortDirection);

                    eventSortDirection = new SerSortDirection("Ascending");
                    _mainViewModel.SortDirections.Add(eventSortDirection);
                }
                // Events are placed by SortDirection, so a first start selects the first entries.
                if (_mainViewModel.SortType == null)
                {
                    // When the lists were filled above, this selects Time, and the next step
                    // selects Descending, because they are the first entries added.
                    _mainViewModel.SortType = _mainViewModel.SortTypes[0];
                }
                if (_mainViewModel.SortDirection == null)
                {
                    _mainViewModel.SortDirection = _mainViewModel.SortDirections[0];
                }
                _mainViewModel.InsideLoadSortLists = false;
            }));
        }

        /// <summary>
        /// Prepares the communication manager and runs the load. The base address comes from the
        /// host service; if the host gives no token, the stored UserName and PassWord are used
        /// instead.
        /// </summary>
        private async Task Load()
        {
            try
            {
                _communicationManager.BaseUri = GetBaseURI();
                // Example: a null or empty token sends UserName and PassWord. A non-empty token is
                // sent as AuthToken, and the credentials are not set here.
                if (string.IsNullOrEmpty(GetAuthToken()))
                {
                    _communicationManager.UserName = UserName;
                    _communicationManager.PassWord = PassWord;
                }
                else
                {
                    _communicationManager.AuthToken = GetAuthToken();
                }
                // Exceptions during loading are logged and end the load, so a later request can
                // start another.
                await LoadBackgroundData();
            }
            catch (Exception ex)
            {
                _logger.TraceCritical("Unable to make serenity call: " + ex.Message);
                LoadingInBackground = false;
            }

            // Also logged after an exception, because the catch does not return.
            _logger.TraceInformation("worker_LoadInBackground() -> Finished loading in the background.");

        }

        /// <summary>
        /// The steps run in this order: sign-in, configuration from core, then the client, which
        /// reads the address and port that the core configuration filled in. Next come the optional
        /// lists, and last the event polling loop.
        /// </summary>
        private async Task LoadBackgroundData()
        {
            _logger.TraceInformation("LoadBackgroundData() -> Loading background data");

            // A refused sign-in ends this load, so that the login dialog can start another.
            if (!await _communicationManager.Authenticate())
            {
                LoadingInBackground = false;
                return;
            }

            //Load configuration
            await LoadConfigurationFromCore();
            await LoadConfigurationFromClient();

            if (_needToLoadUsersAndSitCats)
            {
                _logger.TraceInformation("LoadBackgroundData() -> Loading Users and situation categories");
                await LoadSortLists();
                await RefreshUsers();
                await RefreshIntegrationUsers();
                await RefreshAccessPoints();
                await _communicationManager.TryGetSitCats(_mainViewModel.SitCats);
                // SetDefaultEvent searches SitCats, so it runs only after TryGetSitCats has filled
                // them.
                SetDefaultEvent();
            }

            //Load events
            StartEventBackgroundUpdating();
        }

        public void OnVxSystemEvent(VxSdkNet.Event systemEvent)
        {
        }

        /// <summary>
        /// Errors from clearing or from the fetch are logged and not rethrown, so
        /// LoadBackgroundData goes on to fetch the categories.
        /// </summary>
        private async Task RefreshAccessPoints()
        {
            try
            {
                _logger.TraceInformation("RefreshAccessPoints() -> loading access points.");
                // The clear and the fetch run on the UI thread, and the load waits for the fetch, so
                // its errors reach this catch.
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    _mainViewModel.AccessControlPoints.Clear();
                    await _acCommunicationManager.GetAccessPointsAsync(_mainViewModel.AccessControlPoints);
                });
            }
            catch (Exception ex)
            {
                _logger.TraceError("Error refreshing access points" + ex.Message);
            }
        }

        /// <summary>
        /// Picks the first situation category named All Access Control Events, in any letter case.
        /// With no match, the current SitCategory is kept.
        /// </summary>
        private void SetDefaultEvent()
        {
            try
            {
                _logger.TraceInformation("SetDefaultEvent() -> loading default event.");
                // A category with a null Name makes ToLower throw; the catch logs it and no
                // default is set.
                var defaultCategory = _mainViewModel.SitCats.Where(sit => sit.Name.ToLower() == "All Access Control Events".ToLower()).FirstOrDefault();
                if (defaultCategory != null)
                {
                    // SitCategory is set through the dispatcher, so the change is made on the UI
                    // thread that the view uses.
                    Application.Current.Dispatcher.Invoke(() => { _mainViewModel.SitCategory = defaultCategory; });
                }
            }
            catch (Exception ex)
            {
                _logger.TraceError("Error setting default event" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. A client is created only when the configuration has a
        /// non-empty IP address and a non-zero port; otherwise Client is left as it was.
        /// </summary>
        private async Task LoadConfigurationFromClient()
        {
            _logger.TraceInformation("LoadConfigurationFromClient() -> loading configuaration from client");

            await Task.Run(() =>
            {
                // Example: an address with Port 0 skips this block, and so does an empty address
                // with any port.
                if (!string.IsNullOrEmpty(_mainViewModel.AccessControlPluginConfig.AccessControlConfiguration.IPAddress) && _mainViewModel.AccessControlPluginConfig.AccessControlConfiguration.Port != 0)
                {
                    var client = new AccessControlIPCClient(_mainViewModel.AccessControlPluginConfig.AccessControlConfiguration.IPAddress, _mainViewModel.AccessControlPluginConfig.AccessControlConfiguration.Port, _mainViewModel.AccessControlPluginConfig.AccessControlConfiguration.UseSSL);
                    // The client is stored before GetSystem, so the communication manager holds it
                    // even if GetSystem throws. Such an exception faults this task and reaches the
                    // catch in Load.
                    _communicationManager.Client = client;
                    client.GetSystem();
                }
            });
        }

        /// <summary>
        /// The whole body runs on the UI thread, and awaiting the returned task waits for the async
        /// lambda to finish. Configuration is fetched only while Loaded is false, so later loads
        /// reuse it.
        /// </summary>
        public async Task LoadConfigurationFromCore()
        {
            await Application.Current.Dispatcher.Invoke(async () =>
            {
                _logger.TraceInformation("LoadConfigurationFromCore() -> loading configuaration from core");

                if (!_mainViewModel.AccessControlPluginConfig.Loaded)
                {
                    var config = await _communicationManager.GetClientConfig();
                    _mainViewModel.AccessControlPluginConfig.Id = config.Id;
                    // A missing configuration section is replaced with an empty one, so the checks
                    // below and LoadConfigurationFromClient can read its IPAddress and Port.
                    _mainViewModel.AccessControlPluginConfig.AccessControlConfiguration = config.AccessControlConfiguration ?? new AccessControlConfiguration();
                    _mainViewModel.AccessControlPluginConfig.Loaded = true;
                    // With no address and port 0, the settings area is shown, tab 1 is selected,
                    // and the user is asked to enter the server address and port.
                    if (_mainViewModel.AccessControlPluginConfig.AccessControlConfiguration != null &&
                        string.IsNullOrEmpty(_mainViewModel.AccessControlPluginConfig.AccessControlConfiguration
                            .IPAddress) &&
                        string.IsNullOrWhiteSpace(_mainViewModel.AccessControlPluginConfig.AccessControlConfiguration
                            .IPAddress)
                        && _mainViewModel.AccessControlPluginConfig.AccessControlConfiguration.Port == 0)
                    {
                        _mainViewModel.AccessControlSettingVisibility = true;
                        _mainViewModel.SelectedTabIndex = 1;
                        ConfirmationMessage.Show("Info",
                            "Enter Access Control Server IP address and port number");
                    }
                }
            });

        }

        /// <summary>
        /// Clears and refills Users on the UI thread. Awaiting the dispatcher's task waits for the
        /// fetch, so its errors are caught and logged here.
        /// </summary>
        private async Task RefreshUsers()
        {
            try
            {
                _logger.TraceInformation("RefreshUsers() -> loading users.");
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    _mainViewModel.Users.Clear();
                    await _communicationManager.TryGetUsers(_mainViewModel.Users);
                });
            }
            catch (Exception ex)
            {
                _logger.TraceError("Error at refreshing users: " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as RefreshUsers, applied to AccessControlUsers through the access control
        /// manager.
        /// </summary>
        private async Task RefreshIntegrationUsers()
        {
            try
            {
                _logger.TraceInformation("RefreshIntegrationUsers() -> loading access control users.");
                await Application.Current.Dispatcher.Invoke(async () =>
                {
                    _mainViewModel.AccessControlUsers.Clear();
                    await _acCommunicationManager.GetUsersAsync(_mainViewModel.AccessControlUsers);
                });
            }
            catch (Exception ex)
            {
                _logger.TraceError("Error at refreshing integration users: " + ex.Message);
            }
        }

        /// <summary>
        /// Collects new events in a temporary collection, then applies them to Events in a single
        /// dispatcher call.
        /// </summary>
        private async Task RefreshEvents()
        {
            try
            {
                ObservableCollection<SerEventDevice> tempEvents = new ObservableCollection<SerEventDevice>();
                _mainViewModel.RefreshTimeWindow();
                // The request flag is read and cleared before fetching, so a new from-start
                // request made during the fetch is seen by the check inside the loop below.
                bool getFromStart = _mainViewModel.GetFromStart;
                _mainViewModel.GetFromStart = false;
                LoadingInBackground = true;
                int currentCount = _mainViewModel.Events.Count;
                bool tryAgain = false ;
                bool resort = false;
                                
                // The first call carries the from-start choice. While GetEvents returns false, it
                // is called again with false on the same tempEvents collection, until it returns
                // true or shutdown begins.
                tryAgain = await _communicationManager.GetEvents(tempEvents, _mainViewModel.EventPluginState, getFromStart, true);
                while (!tryAgain && !_shuttingDown)
                {
                    tryAgain = await _communicationManager.GetEvents(tempEvents, _mainViewModel.EventPluginState, false, true);
                    // A new from-start request ends this refresh. The fetched events are dropped
                    // and LoadingInBackground stays true; the polling loop starts a fresh refresh
                    // on its next pass.
                    if (_mainViewModel.GetFromStart)
                    {
                        return;
                    }
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // After a from-start fetch, the list is cleared and a resort is always
                    // requested.
                    if (getFromStart)
                    {
                        _logger.TraceInformation("Clearing Events list");
                        _mainViewModel.Events.Clear();
                        resort = true;
                    }
                    foreach (var tempEvent in tempEvents)
                    {
                        // With getFromStart the list was just cleared, so the duplicate search is
                        // skipped. Otherwise, events whose ID is already present are not added
                        // again.
                        if (AddUpdateEvent(tempEvent, getFromStart))
                        {
                            resort = true;
                        }
                    }
                    _mainViewModel.RefreshEventsList(resort);
                    LoadingInBackground = false;
                });
            }
            catch (Exception ex)
            {
                _logger.TraceError("Exception in RefreshEvents " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the event was added. Descending order puts new events at index 0
        /// and ascending order appends them; with a null EventPluginState the event goes to the
        /// front. A null Events list adds nothing.
        /// </summary>
        private bool AddUpdateEvent(SerEventDevice serEvent, bool justAdd = false)
        {
            bool resort = false;
            if (_mainViewModel.Events != null)
            {
                if (justAdd || !FindEvent(serEvent))
                {
                    resort = true;
                    if (_mainViewModel.EventPluginState != null && _mainViewModel.EventPluginState.SortDirection.Name == "Ascending")
                    {
                        _mainViewModel.Events.Add(serEvent);
                    }
                    else
                    {
                        _mainViewModel.Events.Insert(0, serEvent);
                    }
                }
            }
            return resort;
        }

        /// <summary>
        /// Linear search by ID, so applying m events to a list of n costs up to n×m comparisons.
        /// </summary>
        private bool FindEvent(SerEventDevice myEvent)
        {
            for (int i = 0; i < _mainViewModel.Events.Count; i++)
            {
                if (myEvent.ID == _mainViewModel.Events[i].ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The check and the start run on the UI thread, so two calls from different threads cannot
        /// both see a null _worker and start two loops.
        /// </summary>
        public void StartEventBackgroundUpdating()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)( () =>
            {
                // One polling loop at a time: a later load reuses the running one.
                if (_worker != null)
                {
                    return;
                }
                _worker = new BackgroundWorker();
                _worker.DoWork += worker_EventUpdateInBackground;
                _worker.RunWorkerAsync();
            }));

        }

        /// <summary>
        /// Refreshes at once, then about every three seconds, checking the clock every 100 ms until
        /// shutdown. While IgnoreIncomingEvents is set, refreshes are skipped but the loop keeps
        /// running.
        /// </summary>
        private async void worker_EventUpdateInBackground(object sender, DoWorkEventArgs e)
        {
            try
            {
                int updateInterval = 3;
                TimeSpan updateSpan = new TimeSpan(0, 0, updateInterval);
                DateTime nextUpdateTime = DateTime.Now + updateSpan;
                if (!_mainViewModel.EventPluginState.IgnoreIncomingEvents)
                {
                    await RefreshEvents();
                }
                while (!_shuttingDown)
                {
                    if (DateTime.Now > nextUpdateTime)
                    {
                        if (!_mainViewModel.EventPluginState.IgnoreIncomingEvents)
                        {
                            await RefreshEvents();
                        }
                        // Example: a refresh ending at time t schedules the next one at t + 3 s,
                        // which is picked up within about 100 ms of that time. If GetFromStart is
                        // set, the next time is now, and a new refresh starts on the next pass.
                        nextUpdateTime = DateTime.Now;

                        if (!_mainViewModel.GetFromStart)
                        {
                            nextUpdateTime += updateSpan;
                        }
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                _logger.TraceCritical("Unable to refresh events " + ex.Message);
            }
            // Cleared after the loop ends, whether by shutdown or by an exception, so a later
            // StartEventBackgroundUpdating can start a new loop.
            _worker = null;
            LoadingACInBackground = false;
        }

        #endregion

        #region IHost Members

        /// <summary>
        /// Forwards to the host when one is set; with no host the report is dropped.
        /// </summary>
        public void ReportFatalError(string userMessage, string fullExceptionText)
        {
            _host?.ReportFatalError(userMessage, fullExceptionText);
        }

        /// <summary>
        /// Not provided by this class; reading it throws InvalidOperationException.
        /// </summary>
        public int HostProcessId
        {
            get { throw new InvalidOperationException(); }
        }

        public object GetService(Type serviceType)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The alarm timer is stopped and the event polling loop ended before the host closes, so no more
        /// elapsed callbacks start reconnect or refresh workers.
        /// </summary>
        public void RequestClose()
        {
            _logger.TraceInformation("RequestClose() -> Requesting close.");
            // Set first, so the polling loop and the RefreshEvents retry loop stop at their next
            // check.
            _shuttingDown = true;

            // The field is set to null after disposal, so a second RequestClose skips this block.
            if (_alarmRefreshTimer != null)
            {
                _alarmRefreshTimer.Stop();
                _alarmRefreshTimer.Dispose();
                _alarmRefreshTimer = null;
            }


            // Closing the host is requested last, after the plugin's own loops and timer have been
            // stopped.
            _host?.RequestClose();
        }

        /// <summary>
        /// Full screen, thumbnail, notification, credential and joystick requests are not supported
        /// by this class and throw NotSupportedException.
        /// </summary>
        public void RequestFullScreen()
        {
            throw new NotSupportedException();
        }

        public void ReturnFromFullScreen()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Forwards only when IOCCHost1 was resolved in TheHost; otherwise the call is logged and
        /// dropped.
        /// </summary>
        public void InitiateStreams(System.Collections.Generic.List<string> cameraList)
        {
            if (_IOCCHost1 != null)
            {
                _IOCCHost1.InitiateStreams(cameraList);
            }
            else
            {
                _logger.TraceInformation("Attempt to call InitiateStreams() failed.");
            }
            
        }

        public void RegisterForThumbnailPreference(bool send)
        {
            throw new NotSupportedException();
        }

        public void RegisterForOnScreenNotifications(bool send)
        {
            throw new NotSupportedException();
        }

        public void StoreCredentials(string credentials)
        {
            throw new NotSupportedException();
        }

        public string AuthTokenStore
        {
            get { return _authToken; }
            set { _authToken = value; }
        }

        public string BaseURIStore
        {
            get { return _baseURI; }
            set { _baseURI = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string PassWord
        {
            get { return _passWord; }
            set { _passWord = value; }
        }

        Plugin IPluginHostManager.EVPlugin
        {
            get { return _evPlugin; }
            set { _evPlugin = value; }
        }

        /// <summary>
        /// Asks IOCCHostSerenity only while no token is cached, and caches an empty string like any
        /// other value. If that service was not resolved, this returns null and the next call tries
        /// again.
        /// </summary>
        public string GetAuthToken()
        {
            if (AuthTokenStore == null)
            {
                if (_IOCCHostSerenity != null)
                {
                    AuthTokenStore = _IOCCHostSerenity.GetAuthToken();
                }
                else
                {
                    _logger.TraceInformation("Attempt to call GetAuthToken() failed.");
                }
            }
            return AuthTokenStore;
        }

        /// <summary>
        /// Uses the same caching as GetAuthToken, applied to the base address.
        /// </summary>
        public string GetBaseURI()
        {
            if (BaseURIStore == null)
            {
                if (_IOCCHostSerenity != null)
                {
                    BaseURIStore = _IOCCHostSerenity.GetBaseURI();
                }
                else
                {
                    _logger.TraceInformation("Attempt to call GetBaseURI() failed.");
                }
            }
            return BaseURIStore;
        }

        public void RegisterForJoystickNotifications(bool send)
        {
            throw new NotSupportedException();
        }

        public void SetJoystickLimits(int xMin, int xMax, int yMin, int yMax, int zMin, int zMax, int uMin, int uMax)
        {
            throw new NotSupportedException();
        }

        public void EscJoystick()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calls the resolved drag-drop service, or logs the call when that service was not
        /// resolved.
        /// </summary>
        public void RegisterForDragDrop(bool send)
        {
            if (_IOCCHostDragDrop != null)
            {
                _IOCCHostDragDrop.RegisterForDragDrop(true);
            }
            else
            {
                _logger.TraceInformation("Attempt to call RegisterForDragDrop() failed.");
            }
        }

        #endregion IHost

        #region Access Control Methods

        /// <summary>
        /// The checks and the worker start are queued on the UI thread, so this method returns at
        /// once. A load starts only when none is running and the selected system has a non-empty
        /// address and a non-zero port.
        /// </summary>
        public void StartACBackgroundLoading()
        {
            _logger.TraceInformation("StartACBackgroundLoading() -> Start a worker to load Access Control Informations");

            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (!LoadingACInBackground && _mainViewModel.SelectedAccessControlSystem != null &&
                    !string.IsNullOrEmpty(_mainViewModel.SelectedAccessControlSystem.AccessControlSystem.IPAddress) &&
                    _mainViewModel.SelectedAccessControlSystem.AccessControlSystem.Port != 0)
                {
                    // Set before the worker starts, so timer ticks that arrive during the load do
                    // not start another one.
                    LoadingACInBackground = true;
                    _acWorker = new BackgroundWorker();
                    _acWorker.DoWork += worker_ACLoadInBackground;
                    _acWorker.RunWorkerAsync();
                }
            });

        }

        /// <summary>
        /// As an async void DoWork handler, this method ends for the BackgroundWorker at its first
        /// await, so the flags track completion, not the worker.
        /// </summary>
        private async void worker_ACLoadInBackground(object sender, DoWorkEventArgs e)
        {
            try
            {
                _logger.TraceInformation("worker_ACLoadInBackground() -> Started loading in the background.");
                // The static flag is cleared when a connection attempt ends, also by an exception.
                if (!_isServiceConnecting)
                {
                    // The instance flag limits each manager to one worker, and this static flag
                    // limits all managers to one connection attempt.
                    _isServiceConnecting = true;
                    await GetAccessControlData();
                    _isServiceConnecting = false;
                }
            }
            catch (Exception ex)
            {
                _logger.TraceCritical("Unable to communicate with Access Control: " + ex.Message);
                _isServiceConnecting = false;
            }
            // Cleared in every case, so the next timer tick or a later call can try again.
            LoadingACInBackground = false;
            _logger.TraceInformation("worker_ACLoadInBackground() -> Finished loading in the background.");
        }

        /// <summary>
        /// Connects, and treats the server as connected only if a non-empty manufacturer comes
        /// back; only then does it load icons, users and access points. The timer is created after
        /// any successful Connect, even with no manufacturer, so its ticks retry the load while
        /// ACConnected is false.
        /// </summary>
        private async Task GetAccessControlData()
        {
            _logger.TraceInformation("GetAccessControlData() -> Retrieving access control data from :" + _mainViewModel.SelectedAccessControlSystem.AccessControlSystem.IPAddress + ":" + _mainViewModel.SelectedAccessControlSystem.AccessControlSystem.Port.ToString());
            if (_acCommunicationManager.Connect(_mainViewModel.SelectedAccessControlSystem.AccessControlSystem.IPAddress, _mainViewModel.SelectedAccessControlSystem.AccessControlSystem.Port, _mainViewModel.SelectedAccessControlSystem.AccessControlSystem.UseSSL))
            {
                // Cleared before the fetch, so the earlier value is not kept if the fetch throws.
                _mainViewModel.AccessControlManufacturer = string.Empty;
                _mainViewModel.AccessControlManufacturer = await _acCommunicationManager.GetManufacturerAsync();
                if (!string.IsNullOrEmpty(_mainViewModel.AccessControlManufacturer))
                {
                    _logger.TraceInformation("GetAccessControlData() -> Connected to access control server.");
                    _mainViewModel.ACConnected = true;
                    //Load all users
                    await _acCommunicationManager.DownloadIconsAsync();
                    await _acCommunicationManager.GetUsersAsync(_mainViewModel.AccessControlUsers);
                    await _acCommunicationManager.GetAccessPointsAsync(_mainViewModel.AccessControlPoints);
                    
                    if (_mainViewModel.ShowACLoading)
                    {
                        _mainViewModel.ShowACLoading = false;
                    }
                }

                if (_alarmRefreshTimer == null)
                {
                    // Example: every 2000 ms a tick either restarts the connection attempt or
                    // starts an access point refresh.
                    _alarmRefreshTimer = new System.Timers.Timer(2000);
                    _alarmRefreshTimer.Elapsed += AlarmRefreshTimerElapsed;
                    _alarmRefreshTimer.Start();
                }
            }
            _logger.TraceInformation("GetAccessControlData() -> Finished retrieving data from server.");
        }

        /// <summary>
        /// Runs on a thread-pool thread on each tick. While not connected, it calls
        /// StartACBackgroundLoading, whose flag check prevents overlapping loads. Once connected,
        /// with a system selected, it starts a new refresh worker on the UI thread and replaces the
        /// _refreshWorker reference each time.
        /// </summary>
        private void AlarmRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!_mainViewModel.ACConnected)
            {
                StartACBackgroundLoading();
            }
            else
            {
                if (_mainViewModel.SelectedAccessControlSystem != null)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        _refreshWorker = new BackgroundWorker();
                        _refreshWorker.DoWork += WorkerACRefreshAccessPoints;
                        _refreshWorker.RunWorkerAsync();
                    }));
                }
            }
        }

        /// <summary>
        /// Errors are logged, and the next tick tries again.
        /// </summary>
        private async void WorkerACRefreshAccessPoints(object sender, DoWorkEventArgs e)
        {
            try
            {
                await _acCommunicationManager.RefreshAccessPointsAsync(_mainViewModel.AccessControlPoints);
            }
            catch (Exception ex)
            {
                _logger.TraceCritical("Unable to communicate with Access Control: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns at once; the worker is created on the UI thread and loads the image. The catch
        /// covers only the posting to the dispatcher.
        /// </summary>
        public void UpdateACUserImage()
        {
            try
            {
                _logger.TraceInformation("UpdateACUserImage() -> Starting a worker to update Access Control user");

                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _acWorker = new BackgroundWorker();
                    _acWorker.DoWork += worker_ACLoadUserImage;
                    _acWorker.RunWorkerAsync();
                }));
            }
            catch (Exception ex)
            {
                _logger.TraceCritical("Unable to update the AC User Image: " + ex.Message);
            }
        }

        /// <summary>
        /// A null SelectedAccessUser throws here and lands in the catch, which clears the image as
        /// for any failed fetch.
        /// </summary>
        private async void worker_ACLoadUserImage(object sender, DoWorkEventArgs e)
        {
            try
            {
                _logger.TraceInformation("worker_ACLoadUserImage() -> Started loading user image in the background.");

                _mainViewModel.AccessControlUserImage =
                    await _acCommunicationManager.GetUserImageAsync(_mainViewModel.SelectedAccessUser.Id);
            }
            catch (Exception ex)
            {
                _mainViewModel.AccessControlUserImage = null;
                _logger.TraceCritical("Unable to communicate with Access Control: " + ex.Message);
            }
            _logger.TraceInformation("worker_ACLoadUserImage() -> Finished loading user image in the background.");
        }

        /// <summary>
        /// Looks up an icon for the alarm's ACS alarm and its current state. If either the ACS
        /// alarm or the icon is not found, the alarm keeps its current icon.
        /// </summary>
        public void UpdateAccessPointIcon(Alarm alarm)
        {
            _logger.TraceInformation("UpdateAccessPointIcon() -> Updating access control icon");
            ACSAlarm iAlarm = alarm.GetACSAlarm();

            if (iAlarm != null)
            {
                ACSIcon icon = _acCommunicationManager.GetIcon(iAlarm, iAlarm.State);
                if (icon != null)
                {
                    alarm.SetIcon(icon);
                }
            }
            _logger.TraceInformation("UpdateAccessPointIcon() -> Finished updating access control icon");

        }

        /// <summary>
        /// Posts the state change to the UI thread and returns before it completes. An alarm
        /// without an ACS alarm is ignored.
        /// </summary>
        public void RequestStateChange(Alarm alarm)
        {
            _logger.TraceInformation("RequestStateChange() -> Requesting state change");
            ACSAlarm iAlarm = alarm.GetACSAlarm();

            if (iAlarm != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
                {
                    await _acCommunicationManager.SetAlarmStateAsync(iAlarm.Id, alarm.RequestedState);
                }));
            }

        }

        /// <summary>
        /// Acknowledges the alarm whose ID is stored under alarm_id in the event's extra data.
        /// Events without that entry, or with no EventDevice, are ignored. The acknowledge itself
        /// runs later on the UI thread.
        /// </summary>
        private void AccessControlEventAcknowledge(AccessControlEventAcknowledgeMessage message)
        {
            try
            {
                _logger.TraceInformation("AccessControlEventAcknowledge() -> Acknowleding access control event");
                if (message.EventDevice != null)
                {
                    string alarmId = message.EventDevice.GetExtraDataProperty("alarm_id");
                    if (alarmId != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
                        {
                            await _acCommunicationManager.AckAlarmAsync(alarmId);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.TraceCritical("Unable to acknowledge the Acees control events " + ex.Message);
            }
        }

        /// <summary>
        /// Posts the access point state request to the UI thread; a message without an AccessPoint
        /// does nothing.
        /// </summary>
        private bool AccessPointStateChange(AccessPointStateChangeMessage message)
        {
            _logger.TraceInformation("AccessPointStateChange() -> Changing access point state");
            bool status = false;
            if (message.AccessPoint != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
                {
                   status = await _acCommunicationManager.SetAccessPointStateAsync(message.AccessPoint);
                }));
            }
            return status;
        }

        /// <summary>
        /// Works like RequestStateChange, but acknowledges the alarm by its ACS alarm ID.
        /// </summary>
        public void AckAlarm(Alarm alarm)
        {
            _logger.TraceInformation("AckAlarm() -> Acknowledging alarms");
            ACSAlarm iAlarm = alarm.GetACSAlarm();

            if (iAlarm != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
                    {
                        await _acCommunicationManager.AckAlarmAsync(iAlarm.Id);
                    }));
            }
        }

        /// <summary>
        /// Saves only when a configuration object exists. The save is started on the UI thread, and
        /// this method does not wait for it to finish.
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                _logger.TraceInformation("SaveConfiguration() -> Saving configurations");
                if (_mainViewModel.AccessControlPluginConfig != null)
                {
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await _communicationManager.SaveClientConfigAsync(_mainViewModel.AccessControlPluginConfig);
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.TraceInformation(" Error at saving configuration." + ex.Message);
            }
        }

        #endregion Access Control Methods

        /// <summary>
        /// Returns null, not an empty list, so callers must check for null.
        /// </summary>
        public List<SystemInfo> GetConnectedSystems()
        {
            return null;
        }

        /// <summary>
        /// Handles the request to get user image by calling communication class
        /// </summary>
        /// <param name="message"></param>
        private void GetUserImage(UserImageMessage message)
        {
            // Requests without a user ID are ignored. On success, HasUserImage is set only when an
            // image came back; it is never set to false here, and a failed fetch is only logged.
            if (message.UserId != null)
            {
                _logger.TraceInformation("GetUserImage() -> Retrieving user image");

                Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
                {
                    try
                    {
                        
                        message.EventObject.UserImage = await _acCommunicationManager.GetUserImageAsync(message.UserId);
                       
                        if (message.EventObject.UserImage != null)
                        {
                            message.EventObject.HasUserImage = true;
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.TraceInformation("User image not found." + ex.Message);
                    }
                }));
            }
        }
    }
}
