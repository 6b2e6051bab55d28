/*
 * Presents a filtered list of access-control events and manages the list of access-control servers
 * the plugin talks to. Filter values are kept in a PluginState object. Most setters write into it
 * and call ApplyCurrentFilter, which recomputes UseFilter and refreshes a collection view whose
 * predicate, EventFilter, chains MatchesFilter and VerifyACFilter for each event.
 * Filter_SetAllFilters assigns many of those setters under the _insideSetAllFilters guard so that
 * only one refresh follows, and ApplyPluginState uses it to restore XML produced by
 * GetPluginState, deferring the work until users and categories are loaded. On the access-control
 * side, the selected server is probed over TCP, and loading, saving and reloading are handed to
 * the host manager, partly in reaction to messenger messages.
 */
#region "Using Directives"
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Dranetia.Phoenix.PluginHostInterfaces;
using System.Windows.Data;
using System.Windows;
using PluginLogger;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.Utilities;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Dranetia.AccessControlVxPlugin.Messages;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using Dranetia.AccessControlVxPlugin.Components;
using System.Net.Sockets;
using Dranetia.AccessControlVxPlugin.Model;
using Dranetia.Phoenix.Common.ViewModel;
using System.Configuration;
using Dranetia.Phoenix.Common.Extensions;
using System.Drawing;
using VxSdkNet;
#endregion

namespace Dranetia.AccessControlVxPlugin.ViewModel
{
    /// <summary>
    /// The constructor stores this instance in the host manager's TheMainViewModel and creates
    /// every collection the bindings use. The members below then read Events, Situations, SitCats,
    /// Users, SortTypes and SortDirections without null checks.
    /// </summary>
    public class MainViewModel : CommonViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// True only around the Situations.Clear() call in SitCatSelectionChanged. While it is set,
        /// the Situation setter still stores a changed name but skips ApplyCurrentFilter in that
        /// branch.
        /// </summary>
        private bool _clearingSituation;
        private PluginLog _logger;
        private DateTimeRangeNullable _dateTimeRangeFilter;
        private ICollectionView _eventView;
        private readonly IPluginHostManager _hostManager;
        private readonly IOCCHostGeneral _hostGeneral;
        private AccessControlPluginConfiguration _acPluginConfig = new AccessControlPluginConfiguration();
        /// <summary>
        /// Raised by Filter_SetAllFilters for the length of its assignments. While true,
        /// ApplyCurrentFilter and UpdateCommunicationFilter do nothing, so the many setters it
        /// calls neither refilter nor notify the host one by one; a single ApplyCurrentFilter
        /// follows once it is lowered.
        /// </summary>
        private bool _insideSetAllFilters;
        private RangeValues _severityRange;
        private bool _useMatchCamera;
        private bool _showLoading = false;
        private bool _useSituation;
        /// <summary>
        /// Public flag set by callers. While it is true, the SortType and SortDirection setters
        /// store and notify but do not refilter.
        /// </summary>
        public bool InsideLoadSortLists;
        private string _userName = string.Empty;
        private bool _startDateTimeCalendarIsOpen;
        private bool _endDateTimeCalendarIsOpen;
        private bool _showDetails;
        private bool _showFilter = true;
        private bool _showSnoozeOptions;
        private SerEventDevice _detailsItem;
        private bool _useFilter;
        private bool _accessControlSettingVisibility = false;
        private int _selectedTabIndex;
        private Image _accessControlUserImage;
        private string _accessControlManufacturer = string.Empty;
        private string _accessControlIP = string.Empty;
        /// <summary>
        /// Starts true, but ClearAccessControlSystemEntry sets it to false after each successful
        /// add or edit, so the next entry starts with SSL off.
        /// </summary>
        private bool _acUseSSL = true;
        private bool _acConnected = false;
        private bool _autoSelectEvents = false;
        /// <summary>
        /// Port offered for a new entry. It is a decimal, is turned into an int with
        /// Convert.ToInt32 when an entry is stored, and is reset to 0 by
        /// ClearAccessControlSystemEntry.
        /// </summary>
        private decimal _accessControlPort = 20772;
        private bool _acAddManufacturerToFilter = false;
        private bool _acAddUserToFilter = false;
        private bool _acSelectUserOnEventSelection = false;
        private bool _acAddAccessPointToFilter = false;
        private ICollectionView _accessControlPointsView;
        private AccessUser _selectedAccessUser;
        private List<AccessPoint> _selectedAccessPoints;
        /// <summary>
        /// Holds the last XML given to ApplyPluginState, so SitCatSelectionChanged can replay it
        /// when _needToApplyStateLater is set.
        /// </summary>
        private string _serializedDataToApplyLater;
        /// <summary>
        /// Raised when ApplyPluginState arrives before Users or SitCats hold any items. It is
        /// cleared at the start of a real apply, which also keeps the SitCategory assignment inside
        /// that apply from replaying the same state again.
        /// </summary>
        private bool _needToApplyStateLater;
        private AccessControlSystemData _selectedAccessControlSystem;
        private bool _isSaveNotRequired;
        private string _serverName;
        private static DateTime _filterNormalizedStartDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);
        private static DateTime _filterNormalizedEndDate = new DateTime(2000, 1, 1, 23, 59, 59, DateTimeKind.Local);
        /// <summary>
        /// Re-entry guard for SaveAccessControlSettings, lowered after the save or in its catch.
        /// </summary>
        private bool _savingSettings;
        private bool _accessControlDataRefreshNotRequired;
        private bool _isSettingEnabled;
        private string _propertyFilter;
        private bool _shortcutMode = true;
        private bool _isClickable = true;
        private Visibility _sslVisibilty = Visibility.Collapsed;
        /// <summary>
        /// -1 means no selection. SortOnRefresh looks up the selected event only when the index is
        /// zero or more.
        /// </summary>
        private int _selectedEventIndex = -1;
        /// <summary>
        /// Window lengths in minutes. TimeWindowSize is turned into a span with new TimeSpan(0,
        /// size, 0), so choosing 45 gives a 45-minute span.
        /// </summary>
        private ObservableCollection<int> _timeWindowSizes = new ObservableCollection<int> { 5, 10, 15, 30, 45, 60, 90, 120 };
        private string _displayedStartTime = "Start Time";
        private string _eventCountString = "";
        private bool _showACLoading;
        private ObservableCollection<AccessControlSystem> _accessControlList = new ObservableCollection<AccessControlSystem>();
        #endregion

        #region Public Fields/Props
        /// <summary>
        /// Holds the filter values that GetPluginState serializes and ApplyPluginState restores.
        /// Many properties below are thin wrappers that read and write it, and MatchesFilter,
        /// IsFilterSet and SortOnRefresh read it directly.
        /// </summary>
        public PluginState EventPluginState { get; set; }
        /// <summary>
        /// Display copy of the severity bounds as strings; setting it only notifies. The numeric
        /// bounds that MatchesFilter uses live in EventPluginState and are written by
        /// SeverityRangeChanged and Filter_SetAllFilters.
        /// </summary>
        public RangeValues SeverityRange
        {
            get { return _severityRange; }
            set
            {
                if (_severityRange != value)
                {
                    _severityRange = value;
                    NotifyPropertyChanged("SeverityRange");
                }
            }
        }
        /// <summary>
        /// Acknowledged, Logged, NeedsAttention and InProgress each select one group of ack states,
        /// and MatchesFilter keeps an event that matches any selected group. Each change refilters
        /// with getFromStart false, which leaves GetFromStart untouched.
        /// </summary>
        public bool Acknowledged
        {
            get { return EventPluginState.Acknowledged; }
            set
            {
                if (EventPluginState.Acknowledged != value)
                {
                    EventPluginState.Acknowledged = value;
                    NotifyPropertyChanged("Acknowledged");
                    ApplyCurrentFilter(false);
                }
            }
        }
        /// <summary>
        /// Not a view filter. The flag is stored and forwarded to the host through
        /// UpdateCommunicationFilter, which is skipped inside Filter_SetAllFilters;
        /// ApplyPluginState therefore assigns it after that call.
        /// </summary>
        public bool IgnoreIncomingEvents
        {
            get { return EventPluginState.IgnoreIncomingEvents; }
            set
            {
                if (EventPluginState.IgnoreIncomingEvents != value)
                {
                    EventPluginState.IgnoreIncomingEvents = value;
                    NotifyPropertyChanged("IgnoreIncomingEvents");
                    UpdateCommunicationFilter(value);
                }
            }
        }
        public ObservableCollection<int> TimeWindowSizes
        {
            get { return _timeWindowSizes; }
        }
        /// <summary>
        /// Stored in state only. A change refilters with getFromStart true, which raises
        /// GetFromStart.
        /// </summary>
        public int EventListMaxSize
        {
            get { return EventPluginState.EventListMaxSize; }
            set
            {
                if (EventPluginState.EventListMaxSize != value)
                {
                    EventPluginState.EventListMaxSize = value;
                    NotifyPropertyChanged("EventListMaxSize");
                    ApplyCurrentFilter(true);
                }
            }
        }
        /// <summary>
        /// Window length in minutes. If the range has a start, the start is dropped and the end
        /// kept, so RefreshTimeWindow derives the start from the window. For example, a range of
        /// 09:00 to 10:00 with the size changed to 30 becomes open-start to 10:00, which gives a
        /// start of 09:30.
        /// </summary>
        public int TimeWindowSize
        {
            get { return EventPluginState.TimeWindowSize; }
            set
            {
                if (EventPluginState.TimeWindowSize != value)
                {
                    EventPluginState.TimeWindowSize = value;
                    NotifyPropertyChanged("TimeWindowSize");

                    if (DateTimeRangeFilter != null && DateTimeRangeFilter.Start.HasValue)
                    {
                        DateTimeRangeFilter = new DateTimeRangeNullable(null, DateTimeRangeFilter.End);
                    }
                    ApplyCurrentFilter();
                }
            }
        }
        /// <summary>
        /// Written without change notification. SortOnRefresh sets it from the last kept event when
        /// ascending or the first when descending, and to null when Events ends up empty.
        /// </summary>
        public System.DateTime? LastEventTime
        {
            get { return EventPluginState.LastEventTime; }
            set
            {
                if (EventPluginState.LastEventTime != value)
                {
                    EventPluginState.LastEventTime = value;
                }
            }
        }
        public bool Logged
        {
            get { return EventPluginState.Logged; }
            set
            {
                if (EventPluginState.Logged != value)
                {
                    EventPluginState.Logged = value;
                    NotifyPropertyChanged("Logged");
                    ApplyCurrentFilter(false);
                }
            }
        }
        public bool NeedsAttention
        {
            get { return EventPluginState.NeedsAttention; }
            set
            {
                if (EventPluginState.NeedsAttention != value)
                {
                    EventPluginState.NeedsAttention = value;
                    NotifyPropertyChanged("NeedsAttention");
                    ApplyCurrentFilter(false);
                }
            }
        }
        public bool InProgress
        {
            get { return EventPluginState.InProgress; }
            set
            {
                if (EventPluginState.InProgress != value)
                {
                    EventPluginState.InProgress = value;
                    NotifyPropertyChanged("InProgress");
                    ApplyCurrentFilter(false);
                }
            }
        }
        public bool UserEventsOnly
        {
            get { return EventPluginState.UserEventsOnly; }
            set
            {
                if (EventPluginState.UserEventsOnly != value)
                {
                    EventPluginState.UserEventsOnly = value;
                    NotifyPropertyChanged("UserEventsOnly");
                    ApplyCurrentFilter(false);
                }
            }
        }
        public bool UseMatchCamera
        {
            get { return _useMatchCamera; }
            set
            {
                if (_useMatchCamera != value)
                {
                    _useMatchCamera = value;
                    NotifyPropertyChanged("UseMatchCamera");
                    RaisePropertyChanged("UseMatchCamera");
                }
            }
        }
        /// <summary>
        /// Also announces ShowEmptyResults, because that getter returns false while loading.
        /// </summary>
        public bool ShowLoading
        {
            get { return _showLoading; }
            set
            {
                if (_showLoading != value)
                {
                    _showLoading = value;
                    NotifyPropertyChanged("ShowLoading");
                    RaisePropertyChanged("ShowEmptyResults");
                }
            }
        }
        public bool ShowACLoading
        {
            get { return _showACLoading; }
            set
            {
                _showACLoading = value;
                NotifyPropertyChanged("ShowACLoading");
            }
        }
        /// <summary>
        /// Reads the raw Events collection, not the filtered view, so a list whose items are all
        /// hidden by the filter does not count as empty. Events_CollectionChanged re-announces this
        /// on every add, remove or clear.
        /// </summary>
        public bool ShowEmptyResults
        {
            get
            {
                if (_showLoading)
                {
                    return false;
                }
                if (Events == null)
                {
                    return false;
                }
                if (Events.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }
        /// <summary>
        /// Three cases. With no stored user, the value is taken and refiltered unless it is named
        /// "All Users". Otherwise a null value compares as if it were named "All Users": a stored
        /// user "X" plus a null value refilters, while a stored "All Users" plus a null value only
        /// swaps the instance. A different name refilters; an equal name swaps silently. UserName
        /// keeps the last non-null name even after a null is stored.
        /// </summary>
        public ESerUser User
        {
            get { return EventPluginState.User; }
            set
            {
                if (value != null)
                {
                    UserName = value.Name;
                }
                if (EventPluginState.User == null)
                {
                    EventPluginState.User = value;
                    NotifyPropertyChanged("User");

                    if (EventPluginState.User != null && EventPluginState.User.Name.CompareTo("All Users") != 0)
                    {
                        ApplyCurrentFilter(false);
                    }
                    return;
                }

                if ((value == null ? EventPluginState.User.Name.CompareTo("All Users") : EventPluginState.User.Name.CompareTo(value.Name)) != 0)
                {
                    EventPluginState.User = value;
                    NotifyPropertyChanged("User");
                    ApplyCurrentFilter(false);
                }
                else
                {
                    EventPluginState.User = value;
                }
            }
        }
        /// <summary>
        /// getFromStart is false when leaving no category or "All Categories", and true otherwise.
        /// SitCatSelectionChanged runs even when the same category is assigned again, so Situations
        /// is rebuilt, and a deferred ApplyPluginState can be replayed, on every assignment.
        /// </summary>
        public SerSitCat SitCategory
        {
            get { return EventPluginState.SitCat; }
            set
            {
                if (EventPluginState.SitCat != value)
                {
                    bool getFromStart = true;
                    if (EventPluginState.SitCat == null || EventPluginState.SitCat.Name == "All Categories")
                    {
                        getFromStart = false;
                    }
                    EventPluginState.SitCat = value;
                    SitCatSelectionChanged(value);
                    NotifyPropertyChanged("SitCategory");
                    ApplyCurrentFilter(getFromStart);
                }
                else
                {
                    SitCatSelectionChanged(value);
                }
            }
        }
        public bool UseSituation
        {
            get { return _useSituation; }
            set
            {
                if (_useSituation != value)
                {
                    _useSituation = value;
                    NotifyPropertyChanged("UseSituation");
                }
            }
        }
        /// <summary>
        /// Mirrors User. A first value calls ApplyCurrentFilter, and a null value compares as "All
        /// Events". A changed name refilters unless SitCatSelectionChanged is clearing the list. An
        /// equal name swaps the instance without notification.
        /// </summary>
        public SerSituation Situation
        {
            get { return EventPluginState.Situation; }
            set
            {
                if (EventPluginState.Situation == null)
                {
                    EventPluginState.Situation = value;
                    NotifyPropertyChanged("Situation");
                    ApplyCurrentFilter(false);
                }
                else if ((value == null ? EventPluginState.Situation.Name.CompareTo("All Events") : EventPluginState.Situation.Name.CompareTo(value.Name)) != 0)
                {
                    EventPluginState.Situation = value;
                    NotifyPropertyChanged("Situation");
                    if (!_clearingSituation)
                    {
                        ApplyCurrentFilter(false);
                    }
                }
                else
                {
                    EventPluginState.Situation = value;
                }
            }
        }
        /// <summary>
        /// Refreshes EventsView directly rather than through ApplyCurrentFilter. The refresh
        /// therefore takes effect even inside Filter_SetAllFilters, and UseFilter is not recomputed
        /// here.
        /// </summary>
        public string MatchCameraText
        {
            get { return EventPluginState.MatchCameraText; }
            set
            {
                if (String.Compare(EventPluginState.MatchCameraText, value) != 0)
                {
                    EventPluginState.MatchCameraText = value;
                    EventsView.Refresh();
                    NotifyPropertyChanged("MatchCameraText");
                }
            }
        }
        /// <summary>
        /// With InsideLoadSortLists false, a change refilters with the default getFromStart true.
        /// The ordering itself happens in SortOnRefresh, not in the view.
        /// </summary>
        public SerSortType SortType
        {
            get { return EventPluginState.SortType; }
            set
            {
                if (EventPluginState.SortType != value)
                {
                    EventPluginState.SortType = value;
                    NotifyPropertyChanged("SortType");
                    if (!InsideLoadSortLists)
                    {
                        ApplyCurrentFilter();
                    }
                }
            }
        }
        public SerSortDirection SortDirection
        {
            get { return EventPluginState.SortDirection; }
            set
            {
                if (EventPluginState.SortDirection != value)
                {
                    EventPluginState.SortDirection = value;
                    NotifyPropertyChanged("SortDirection");
                    if (!InsideLoadSortLists)
                    {
                        ApplyCurrentFilter();
                    }
                }
            }
        }
        /// <summary>
        /// getFromStart turns false when the new range moves the start later, moves the end
        /// earlier, or adds an end where there was none; otherwise it stays true. For example,
        /// going from 08:00-to-open to 09:00-to-open gives false, while going to 07:00-to-open
        /// gives true. Both bounds are stored in EventPluginState as UTC before refiltering.
        /// </summary>
        public DateTimeRangeNullable DateTimeRangeFilter
        {
            get { return _dateTimeRangeFilter; }
            set
            {
                bool getFromStart = true;
                if (_dateTimeRangeFilter != null)
                {
                    if (_dateTimeRangeFilter.Start.HasValue && value != null)
                    {
                        if (value.Start.HasValue && value.Start > _dateTimeRangeFilter.Start)
                        {
                            getFromStart = false;
                        }
                    }
                    if (value != null && value.End.HasValue)
                    {
                        if (!_dateTimeRangeFilter.End.HasValue || value.End < _dateTimeRangeFilter.End)
                        {
                            getFromStart = false;
                        }
                    }
                }

                if (Set(ref _dateTimeRangeFilter, value))
                {
                    // A null range, or one whose IsValid is false, empties Events instead of
                    // filtering.
                    if (_dateTimeRangeFilter?.IsValid ?? false)
                    {
                        EventPluginState.StartDateTimeFilter = _dateTimeRangeFilter.Start?.ToUniversalTime();
                        EventPluginState.EndDateTimeFilter = _dateTimeRangeFilter.End?.ToUniversalTime();
                        ApplyCurrentFilter(getFromStart);
                    }
                    else
                    {
                        Events.Clear();
                    }
                }
                else
                {
                    // Reached when Set returns false; nothing is stored or refiltered in that
                    // case.
                    _logger.TraceError("MVM.DateTimeRangeFilter set not valid");
                }
            }
        }
        /// <summary>
        /// Picks the start time shown to the user. It uses the range start if one is set; otherwise
        /// it uses the range end, or now, minus TimeWindowSize minutes, so an end of 10:00 with
        /// size 15 gives 09:45. With neither a start nor a positive window, CurrentStartTimeLocal
        /// keeps its old value. SortOnRefresh trims Events to begin at this value.
        /// </summary>
        public void RefreshTimeWindow()
        {
            if ((DateTimeRangeFilter != null) && DateTimeRangeFilter.Start.HasValue)
            {
                EventPluginState.CurrentStartTimeLocal = DateTimeRangeFilter.Start.Value.ToLocalTime();
            }
            else if (TimeWindowSize > 0)
            {
                DateTime endTimeLocal = (DateTimeRangeFilter != null) && DateTimeRangeFilter.End.HasValue ? DateTimeRangeFilter.End.Value : DateTime.Now;
                TimeSpan t = new TimeSpan(0, TimeWindowSize, 0); // no need to convert requested time to device's timezone
                EventPluginState.CurrentStartTimeLocal = endTimeLocal - t;
            }
            DisplayedStartTime = EventPluginState.CurrentStartTimeLocal.ToString();
        }
        public bool StartDateTimeCalendarIsOpen
        {
            get { return _startDateTimeCalendarIsOpen; }
            set
            {
                if (_startDateTimeCalendarIsOpen != value)
                {
                    _startDateTimeCalendarIsOpen = value;
                    NotifyPropertyChanged("StartDateTimeCalendarIsOpen");
                }
            }
        }
        public bool EndDateTimeCalendarIsOpen
        {
            get { return _endDateTimeCalendarIsOpen; }
            set
            {
                if (_endDateTimeCalendarIsOpen != value)
                {
                    _endDateTimeCalendarIsOpen = value;
                    NotifyPropertyChanged("EndDateTimeCalendarIsOpen");
                }
            }
        }
        /// <summary>
        /// When non-null, AddAccessControl edits the listed entry with this entry's IP instead of
        /// adding a new one, and clears this property after a successful edit.
        /// </summary>
        public AccessControlSystem EditAccessControl { get; set; }
        public bool IsSettingEnabled
        {
            get
            {
                return _isSettingEnabled;
            }
            set
            {
                _isSettingEnabled = value;
                NotifyPropertyChanged("IsSettingEnabled");
            }
        }
        /// <summary>
        /// Notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public int SelectedEventIndex
        {
            get { return _selectedEventIndex; }
            set
            {
                _selectedEventIndex = value;
                NotifyPropertyChanged("SelectedEventIndex");
            }
        }
        public Visibility SSLVisibility
        {
            get { return _sslVisibilty; }
            set
            {
                _sslVisibilty = value;
                NotifyPropertyChanged("SSLVisibility");
            }
        }
        public bool ShortcutMode
        {
            get { return _shortcutMode; }
            set
            {
                if (_shortcutMode != value)
                {
                    _shortcutMode = value;
                    NotifyPropertyChanged("ShortcutMode");
                }
            }
        }

        public bool IsClickable
        {
            get { return _isClickable; }
            set
            {
                if (_isClickable != value)
                {
                    _isClickable = value;
                    NotifyPropertyChanged("IsClickable");
                }
            }
        }
        public ObservableCollection<SerSitCat> SitCats { get; set; }
        public string SitCatsSelectACategoryText { get; set; }
        public string SitCatsNothingSelectedText { get; set; }
        public ObservableCollection<SerSituation> Situations { get; set; }
        public string SituationsSelectASituationText { get; set; }
        public string SituationsNothingSelectedText { get; set; }
        public ObservableCollection<ESerUser> Users { get; set; }
        public string UsersSelectAUserText { get; set; }
        public ObservableCollection<string> PropertyFilters { get; set; }
        public string PropertyFilter
        {
            get { return _propertyFilter; }
            set
            {
                if (_propertyFilter != value)
                {
                    _propertyFilter = value;
                    NotifyPropertyChanged("PropertyFilter");
                }
            }
        }
        public string DisplayedStartTime
        {
            get { return _displayedStartTime; }
            set
            {
                if (_displayedStartTime != value)
                {
                    _displayedStartTime = value;
                    NotifyPropertyChanged("DisplayedStartTime");
                }
            }
        }
        public string EventCountString
        {
            get { return _eventCountString; }
            set
            {
                if (_eventCountString != value)
                {
                    _eventCountString = value;
                    NotifyPropertyChanged("EventCountString");
                }
            }
        }
        public string SelectAPropertyFilterText { get; set; }
        public string UsersNothingSelectedText { get; set; }
        public string AccessUsersNothingSelectedText { get; set; }
        public ObservableCollection<SerEventDevice> Events { get; set; }
        public ObservableCollection<SerEventDetail> EventDetails { get; set; }
        public ObservableCollection<SerSortType> SortTypes { get; set; }
        public ObservableCollection<SerSortDirection> SortDirections { get; set; }
        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                if (_showDetails != value)
                {
                    _showDetails = value;
                    NotifyPropertyChanged("ShowDetails");
                }
            }
        }
        public bool ShowSnoozeOptions
        {
            get { return _showSnoozeOptions; }
            set
            {
                if (_showSnoozeOptions != value)
                {
                    _showSnoozeOptions = value;
                    NotifyPropertyChanged("ShowSnoozeOptions");
                }
            }
        }
        public SerEventDevice DetailsItem
        {
            get { return _detailsItem; }
            set
            {
                if (_detailsItem != value)
                {
                    _detailsItem = value;
                    UpdateDetailList();
                    NotifyPropertyChanged("DetailsItem");
                }
            }
        }
        public bool ShowFilter
        {
            get { return _showFilter; }
            set
            {
                if (_showFilter != value)
                {
                    _showFilter = value;
                    NotifyPropertyChanged("ShowFilter");
                }
            }
        }
        public bool UseFilter
        {
            get { return _useFilter; }
            set
            {
                if (_useFilter != value)
                {
                    _useFilter = value;
                    NotifyPropertyChanged("UseFilter");
                }
            }
        }
        public bool AccessControlSettingVisibility
        {
            get
            {
                return _accessControlSettingVisibility;
            }
            set
            {
                _accessControlSettingVisibility = value;
                NotifyPropertyChanged("AccessControlSettingVisibility");
            }
        }
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                _selectedTabIndex = value;
                NotifyPropertyChanged("SelectedTabIndex");
            }
        }
        public string AccessControlManufacturer
        {
            get { return _accessControlManufacturer; }
            set
            {
                if (_accessControlManufacturer != value)
                {
                    _accessControlManufacturer = value;
                    NotifyPropertyChanged("AccessControlManufacturer");
                }
            }
        }
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    NotifyPropertyChanged("ServerName");
                }
            }
        }
        public string AccessControlIP
        {
            get { return _accessControlIP; }
            set
            {
                if (_accessControlIP != value)
                {
                    _accessControlIP = value;
                    NotifyPropertyChanged("AccessControlIP");
                }
            }
        }
        /// <summary>
        /// Replacing the collection raises AccessControlList, and AddAccessControl and
        /// UpdateFromConfig both swap in new instances. An in-place Add raises only the
        /// collection's own change event.
        /// </summary>
        public ObservableCollection<AccessControlSystem> AccessControlList
        {
            get { return _accessControlList; }
            set
            {
                _accessControlList = value;
                NotifyPropertyChanged("AccessControlList");
            }
        }

        bool IsValidIP(string ipString)
        {
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return true;
        }
        public Image AccessControlUserImage
        {
            get { return _accessControlUserImage; }
            set
            {
                if (_accessControlUserImage != value)
                {
                    _accessControlUserImage = value;
                    NotifyPropertyChanged("AccessControlUserImage");
                }
            }
        }

        public bool ACUseSSL
        {
            get { return _acUseSSL; }
            set
            {
                if (_acUseSSL != value)
                {
                    _acUseSSL = value;
                    NotifyPropertyChanged("ACUseSSL");
                }
            }
        }
        public bool ACConnected
        {
            get { return _acConnected; }
            set
            {
                if (_acConnected != value)
                {
                    _acConnected = value;
                    NotifyPropertyChanged("ACConnected");
                }
            }
        }
        public bool AutoSelectEvents
        {
            get { return _autoSelectEvents; }
            set
            {
                if (_autoSelectEvents != value)
                {
                    _autoSelectEvents = value;
                    NotifyPropertyChanged("AutoSelectEvents");
                }
            }
        }
        public decimal AccessControlPort
        {
            get { return _accessControlPort; }
            set
            {
                if (_accessControlPort != value)
                {
                    _accessControlPort = value;
                    NotifyPropertyChanged("AccessControlPort");
                }
            }
        }
        public bool ACAddManufacturerToFilter
        {
            get { return _acAddManufacturerToFilter; }
            set
            {
                if (_acAddManufacturerToFilter != value)
                {
                    _acAddManufacturerToFilter = value;
                    NotifyPropertyChanged("ACAddManufacturerToFilter");
                    // BeginInvoke queues the refresh on the UI dispatcher, so the setter returns
                    // before EventFilter runs. The other access-control filter setters below
                    // follow the same pattern.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EventsView.Refresh();
                    }));;
                }
            }

        }
        /// <summary>
        /// Turning this on is refused while ACSelectUserOnEventSelection is on, and that setter
        /// refuses the reverse, so the two never become true together through the setters.
        /// UpdateFromConfig assigns this one first: with both true in the config, whichever was
        /// already on stays on, or only user filtering when neither was.
        /// </summary>
        public bool ACAddUserToFilter
        {
            get { return _acAddUserToFilter; }
            set
            {
                if (_acAddUserToFilter != value)
                {
                    if (value && _acSelectUserOnEventSelection)
                    {
                        return;
                    }
                    _acAddUserToFilter = value;
                    NotifyPropertyChanged("ACAddUserToFilter");
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EventsView.Refresh();
                    }));;
                }
            }
        }

        public bool ACSelectUserOnEventSelection
        {
            get => _acSelectUserOnEventSelection;
            set
            {
                if (_acSelectUserOnEventSelection != value)
                {
                    if (value && _acAddUserToFilter)
                    {
                        return;
                    }
                    _acSelectUserOnEventSelection = value;
                    NotifyPropertyChanged("ACSelectUserOnEventSelection");
                }
            }
        }
        public bool ACAddAccessPointToFilter
        {
            get { return _acAddAccessPointToFilter; }
            set
            {
                if (_acAddAccessPointToFilter != value)
                {
                    _acAddAccessPointToFilter = value;
                    NotifyPropertyChanged("ACAddAccessPointToFilter");
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EventsView.Refresh();
                    }));
                }
            }
        }
        public ICollectionView AccessControlPointsView
        {
            get { return _accessControlPointsView; }
        }

        public ObservableCollection<AccessPoint> AccessControlPoints { get; set; }
        public ObservableCollection<AccessUser> AccessControlUsers { get; set; }
        /// <summary>
        /// A change is detected by reference, so editing the current list in place does not refresh
        /// the view; assigning a new list does.
        /// </summary>
        public List<AccessPoint> SelectedAccessPoints
        {
            get { return _selectedAccessPoints; }
            set
            {
                if (_selectedAccessPoints != value)
                {
                    _selectedAccessPoints = value;
                    NotifyPropertyChanged("SelectedAccessPoints");
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EventsView.Refresh();
                    }));
                }
            }
        }
        /// <summary>
        /// Refreshes the view only when user filtering is on, because VerifyACFilter ignores the
        /// selected user otherwise.
        /// </summary>
        public AccessUser SelectedAccessUser
        {
            get { return _selectedAccessUser; }
            set
            {
                if (_selectedAccessUser != value)
                {
                    _selectedAccessUser = value;
                    NotifyPropertyChanged("SelectedAccessUser");
                    if (_acAddUserToFilter)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            EventsView.Refresh();
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// Dispatcher.Invoke runs the async lambda and returns at its first await, so the setter
        /// returns before the TCP probe ends. A reachable server has its IP stored in plugin state
        /// and its data reloaded. An unreachable one hides the loader and clears the manufacturer,
        /// image, points and users. Assigning null only notifies.
        /// </summary>
        public AccessControlSystemData SelectedAccessControlSystem
        {
            get { return _selectedAccessControlSystem; }
            set
            {
                if (_selectedAccessControlSystem != value)
                {
                    _selectedAccessControlSystem = value;
                    NotifyPropertyChanged("SelectedAccessControlSystem");
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        if (_selectedAccessControlSystem != null)
                        {
                            ShowACLoading = true;
                            var success = await CheckTCPServerListening(_selectedAccessControlSystem.AccessControlSystem.IPAddress, _selectedAccessControlSystem.AccessControlSystem.Port);
                            if (success)
                            {
                                EventPluginState.AccessControlSystemIPAddress = _selectedAccessControlSystem.AccessControlSystem.IPAddress;
                                RefreshAccessControlSystemData();
                            }
                            else
                            {
                                ShowACLoading = false;
                                ClearAccessControlData();
                            }
                        }
                    });
                }
            }
        }
        public string AccessControlSystemNothingSelectedText { get; set; }
        public string AccessControlSystemSelectText { get; set; }
        public ObservableCollection<AccessControlSystemData> AccessControlSystems { get; set; }
        public AccessControlPluginConfiguration AccessControlPluginConfig
        {
            get { return _acPluginConfig; }
            set
            {
                if (_acPluginConfig != value)
                {
                    _acPluginConfig = value;
                }
            }
        }
        /// <summary>
        /// Default view over Events, with EventFilter as its predicate; each Refresh runs the
        /// predicate over every item.
        /// </summary>
        public ICollectionView EventsView
        {
            get { return _eventView; }
            set { Set(ref _eventView, value); }
        }
        public IPluginHostManager HostManager
        {
            get { return _hostManager; }
        }
        public IOCCHostGeneral HostGeneral
        {
            get { return _hostGeneral; }
        }
        public RelayCommand ClearEndTimeFilterCommand { get; private set; }
        public RelayCommand ClearAllFiltersCommand { get; private set; }
        public RelayCommand<DateTimeEventArgs> UpdateStartDateTimeCommand { get; private set; }
        public RelayCommand<DateTimeEventArgs> UpdateEndDateTimeCommand { get; private set; }
        public RelayCommand CloseCalendarsCommand { get; private set; }

        /// <summary>
        /// Public flag that ApplyCurrentFilter raises when called with getFromStart true; no code
        /// in this class lowers it.
        /// </summary>
        public bool GetFromStart = true;
        #endregion

        #region C'Tor
        public MainViewModel(IPluginHostManager hostManager, PluginLog logger)
        {
            // The SSL option is shown only when the app setting "SSLEnabled" is exactly "1"; a
            // missing setting leaves it collapsed.
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["SSLEnabled"]) && ConfigurationManager.AppSettings["SSLEnabled"] == "1")
            {
                SSLVisibility = Visibility.Visible;
            }
            _logger = logger;
            _hostManager = hostManager;
            // Registers this instance with the host manager before the rest of the setup.
            HostManager.TheMainViewModel = this;

            if (hostManager.TheHost != null)
            {
                // Without a host, HostGeneral stays null.
                _hostGeneral = ServiceProviderUtil.GetService<IOCCHostGeneral>(hostManager.TheHost);
            }

            ClearEndTimeFilterCommand = new RelayCommand(Filter_ClearEndTimeFilter);
            ClearAllFiltersCommand = new RelayCommand(Filter_ClearAllFilters);
            UpdateStartDateTimeCommand = new RelayCommand<DateTimeEventArgs>(Filter_UpdateStartDateTime);
            UpdateEndDateTimeCommand = new RelayCommand<DateTimeEventArgs>(Filter_UpdateEndDateTime);
            CloseCalendarsCommand = new RelayCommand(Filter_CloseCalendars);
            // Created before _severityRange, which reads its severity bounds, and before the view,
            // whose EventFilter reads it.
            EventPluginState = new PluginState(null, null, false, false, false, false, 1, 10, false, null, null, null, null, null, true, 500000, "");
            _severityRange = new RangeValues(EventPluginState.BeginSeverityRange.ToString(), EventPluginState.EndSeverityRange.ToString());
            Events = new ObservableCollection<SerEventDevice>();
            // Events is hooked first so ShowEmptyResults is re-announced on every change. The view
            // then gets EventFilter as its predicate and an initial refresh.
            Events.CollectionChanged += Events_CollectionChanged;
            _eventView = CollectionViewSource.GetDefaultView(Events);
            _eventView.CollectionChanged += EventView_Collectionchanged;
            _eventView.Filter = EventFilter;
            _eventView.Refresh();
            AccessControlPoints = new ObservableCollection<AccessPoint>();

            // Hooking the collection lets its handler attach to and detach from each access point
            // as it is added or removed.
            AccessControlPoints.CollectionChanged += AccessControlPoints_CollectionChanged;
            _accessControlPointsView = CollectionViewSource.GetDefaultView(AccessControlPoints);
            _accessControlPointsView.Filter = AccessControlPointsFilter;
            _accessControlPointsView.Refresh();
            AccessControlUsers = new ObservableCollection<AccessUser>();
            AccessControlUsers.CollectionChanged += AccessControlUsers_CollectionChanged;
            Users = new ObservableCollection<ESerUser>();
            UsersSelectAUserText = "Select a user";
            UsersNothingSelectedText = "All Users";
            PropertyFilters = new ObservableCollection<string>();
            PropertyFilters.Add("None");
            PropertyFilters.Add("Remove IDs");
            PropertyFilters.Add("Minimal");
            SelectAPropertyFilterText = "Select a property display filter";
            AccessUsersNothingSelectedText = "Select a user";
            SitCats = new ObservableCollection<SerSitCat>();
            SitCatsSelectACategoryText = "Select a category";
            SitCatsNothingSelectedText = "All Categories";
            Situations = new ObservableCollection<SerSituation>();
            SituationsSelectASituationText = "Select an event type";
            SituationsNothingSelectedText = "All Events";
            SortTypes = new ObservableCollection<SerSortType>();
            SortDirections = new ObservableCollection<SerSortDirection>();
            EventDetails = new ObservableCollection<SerEventDetail>();
            UseSituation = true;
            ShowLoading = false;
            // Config loading is picked up through the "Loaded" property change, which
            // AccessControlConfig_PropertyChanged handles.
            AccessControlPluginConfig.PropertyChanged += AccessControlConfig_PropertyChanged;
            AccessControlSystems = new ObservableCollection<AccessControlSystemData>();
            AccessControlSystemNothingSelectedText = "Select a access control";
            AccessControlSystemSelectText = "Select a access control";

            // Messenger registrations for AutoSelectEventMessage and UpdateUIMessage; UpdateUI
            // moves its own work onto the dispatcher.
            Messenger.Default.Register<AutoSelectEventMessage>(this, (msg) =>
            {
                SetAutoSelectEvent(msg);
            });

            Messenger.Default.Register<UpdateUIMessage>(this, (msg) =>
            {
                UpdateUI(msg);
            });
        }

        private void SetAutoSelectEvent(AutoSelectEventMessage msg)
        {
        }

        private void EventView_Collectionchanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Runs only when the selected system has AutoSelectEvents on. Setting -1 and then 0 on the
        /// UI thread raises two notifications, so a bound list deselects and then selects the first
        /// row even if it was already selected.
        /// </summary>
        private void AutoSetEventSelection()
        {
            if (SelectedAccessControlSystem != null && SelectedAccessControlSystem.AccessControlSystem.AutoSelectEvents)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectedEventIndex = -1;
                    SelectedEventIndex = 0;
                });
            }
        }

        /// <summary>
        /// Rebuilds EventDetails for _detailsItem. Unless PropertyFilter is "Minimal", the device
        /// IP, device type and Vx user name come first when present. Then come each property except
        /// "_data" and each extra-data property, all passed through GetCamelCaseName and PrepLabel.
        /// Extra data is listed only when Properties is non-null.
        /// </summary>
        private void UpdateDetailList()
        {
            EventDetails.Clear();
            if (PropertyFilter != "Minimal")
            {
                if (!string.IsNullOrEmpty(_detailsItem.Dev_Ip))
                {
                    SerEventDetail sed = new SerEventDetail("IP Address:", _detailsItem.Dev_Ip);
                    EventDetails.Add(sed);
                }
                if (_detailsItem.Dev_DeviceType != DeviceType.Unknown)
                {
                    SerEventDetail sed = new SerEventDetail("Device Type:", _detailsItem.Dev_DeviceType.ToString());
                    EventDetails.Add(sed);
                }
                if (!string.IsNullOrEmpty(_detailsItem.SourceUserNameForDisplay))
                {
                    SerEventDetail sed = new SerEventDetail("Vx User Name:", _detailsItem.SourceUserNameForDisplay);
                    EventDetails.Add(sed);
                }
            }
            if (_detailsItem.Properties != null)
            {

                foreach (var v in _detailsItem.Properties)
                {

                    if (v.Key != "_data")
                    {
                        // Labels and values get the same word capitalisation. For example, the key
                        // "door_name" becomes "Door Name " and then "Door Name:", and the value
                        // "granted" becomes "Granted " with a trailing space.
                        string key = MainViewModel.GetCamelCaseName(v.Key);
                        key = MainViewModel.PrepLabel(key);
                        string value = MainViewModel.GetCamelCaseName(v.Value.ToString());
                        var addValue = true;
                        // Under "Remove IDs" or "Minimal", keys containing "_ID" in any case are
                        // hidden unless the key equals CARD_ID, and so is any value containing
                        // "UUID". So "door_id" is hidden, "card_id" is kept, and "Card_Id_Ext" is
                        // hidden.
                        if (PropertyFilter == "Remove IDs" || PropertyFilter == "Minimal")
                        {
                            if (v.Key.ToString().ToUpper().Contains("_ID") && v.Key.ToString().ToUpper() != "CARD_ID")
                            {
                                addValue = false;
                            }
                            if (v.Value.ToString().ToUpper().Contains("UUID"))
                            {
                                addValue = false;
                            }

                        }
                        if (addValue)
                        {
                            SerEventDetail sed = new SerEventDetail(key, value);
                            EventDetails.Add(sed);
                        }
                    }
                }

                if(_detailsItem.ExtraDataProperties != null && _detailsItem.ExtraDataProperties.Count > 0)
                {
                    // Same labelling and ID rules as the properties above, but without the "_data"
                    // exclusion.
                    foreach (var v in _detailsItem.ExtraDataProperties)
                    {
                        string key = MainViewModel.GetCamelCaseName(v.Key);
                        key = MainViewModel.PrepLabel(key);
                        string value = MainViewModel.GetCamelCaseName(v.Value.ToString());
                        var addValue = true;
                        if (PropertyFilter == "Remove IDs" || PropertyFilter == "Minimal")
                        {
                            if (v.Key.ToString().ToUpper().Contains("_ID") && v.Key.ToString().ToUpper() != "CARD_ID")
                            {
                                addValue = false;
                            }
                            if (v.Value.ToString().ToUpper().Contains("UUID"))
                            {
                                addValue = false;
                            }

                        }
                        if (addValue)
                        {
                            SerEventDetail sed = new SerEventDetail(key, value);
                            EventDetails.Add(sed);
                        }
                    }
                }
            }
        }
        private string GetEventSource()
        {
            return string.Format("{0} ({1})", _detailsItem.Dev_Name, _detailsItem.Dev_Ip);
        }
        private int StringToInt(string text)
        {
            int retVal = 1;
            try
            {
                retVal = int.Parse(text);
            }
            catch (Exception)
            {
                retVal = 1;
            }
            if (retVal < 1)
            {
                retVal = 1;
            }
            if (retVal > 10)
            {
                retVal = 10;
            }
            return retVal;
        }
        /// <summary>
        /// With no state, every event shows. Otherwise the device name must contain
        /// MatchCameraText, ignoring case, and then MatchesFilter and VerifyACFilter must both
        /// pass.
        /// </summary>
        private bool EventFilter(object item)
        {
            if (EventPluginState == null)
            {
                return true;
            }
            SerEventDevice myEvent = item as SerEventDevice;
            if (!String.IsNullOrWhiteSpace(EventPluginState.MatchCameraText) && !myEvent.Dev_Name.ToLower().Contains(EventPluginState.MatchCameraText.ToLower()))
            {
                return false;
            }
            if (!MatchesFilter(myEvent))
            {
                return false;
            }

            return VerifyACFilter(myEvent);
        }
        /// <summary>
        /// Applies only to events with Properties. With ACAddUserToFilter on and a selected user
        /// that has an Id, the extra-data "user_id" must equal that Id exactly. With
        /// ACAddAccessPointToFilter on and points selected, the "access_point_id" property must
        /// contain one of their Ids as a substring, so "A12" matches a selected Id "12". Both
        /// checks must pass.
        /// </summary>
        private bool VerifyACFilter(SerEventDevice serEvent)
        {
            var status = true;
            if (serEvent.Properties != null)
            {
                if (ACAddUserToFilter && SelectedAccessUser != null && !string.IsNullOrEmpty(SelectedAccessUser.Id))
                {
                    status = false;
                    var id = serEvent.GetExtraDataProperty("user_id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        if (id == SelectedAccessUser.Id)
                        {
                            status = true;
                        }
                    }
                }
                if (status && ACAddAccessPointToFilter && SelectedAccessPoints != null && SelectedAccessPoints.Count > 0)
                {
                    status = false;
                    var accessPointid = serEvent.GetProperty("access_point_id");
                    if (!string.IsNullOrEmpty(accessPointid))
                    {
                        foreach (var accessPoint in SelectedAccessPoints)
                        {
                            if (accessPointid.Contains(accessPoint.Id))
                            {
                                status = true;
                                break;
                            }
                        }
                    }
                }
            }

            return status;
        }

        private void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("ShowEmptyResults");
        }
        private bool AccessControlPointsFilter(object item)
        {
            return true;
        }

        /// <summary>
        /// When the config reports Loaded as true, settings are copied from it first, and
        /// background loading starts afterwards.
        /// </summary>
        private void AccessControlConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Loaded")
            {
                if (AccessControlPluginConfig.Loaded)
                {
                    UpdateFromConfig();
                    HostManager.StartACBackgroundLoading();
                }
            }
        }

        /// <summary>
        /// Hooks PropertyChanged on each access point as it is added and unhooks it as it is
        /// removed.
        /// </summary>
        private void AccessControlPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (AccessPoint item in e.OldItems)
                {
                    item.PropertyChanged -= AccessPointItem_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (AccessPoint item in e.NewItems)
                {
                    item.PropertyChanged += AccessPointItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// A "StateString" change updates the point's icon in the host, and a "RequestedState"
        /// change asks the host to change state. The sender is cast with as, so a point that is not
        /// an Alarm is passed on as null.
        /// </summary>
        private void AccessPointItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StateString")
            {
                var alarmPoint = sender as Alarm;
                HostManager.UpdateAccessPointIcon(alarmPoint);
            }else if (e.PropertyName == "RequestedState")
            {
                var alarmPoint = sender as Alarm;
                HostManager.RequestStateChange(alarmPoint);
            }
        }

        private void AccessControlFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void AccessControlUsers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
        #endregion

        #region Filter Commands
        /// <summary>
        /// Drops only the end bound and keeps the start. ApplyCurrentFilter runs again after the
        /// range setter's own refilter. Nothing happens without a range or without an end.
        /// </summary>
        private void Filter_ClearEndTimeFilter()
        {
            if (DateTimeRangeFilter != null)
            {
                if (DateTimeRangeFilter.End.HasValue)
                {
                    DateTime? startDate = null;
                    if (DateTimeRangeFilter.Start.HasValue)
                    {
                        startDate = DateTimeRangeFilter.Start;
                    }
                    DateTimeRangeFilter = new DateTimeRangeNullable(startDate, null);
                    ApplyCurrentFilter();
                }
            }
        }
        /// <summary>
        /// Resets every filter to its default. That means the first user; the category named "all
        /// access control events" in any case, or else the first category; the first situation; and
        /// the first sort type. The first sort direction is used only when there are at least two;
        /// a null sort choice leaves SortType or SortDirection unchanged. The access-control filter
        /// toggles are turned off and the first access user is selected.
        /// </summary>
        private void Filter_ClearAllFilters()
        {
            ESerUser user = null;
            if (Users.Count > 0)
            {
                user = Users[0];
            }
            SerSitCat sitCat = null;
            if (SitCats.Count > 0)
            {
                sitCat = SitCats.Where(sit => sit.Name.ToLower() == "all access control events").FirstOrDefault();
                if(sitCat == null)
                {
                    sitCat = SitCats[0];
                }
            }
            SerSituation situation = null;
            if (Situations.Count > 0)
            {
                situation = Situations[0];
            }
            SerSortType sortType = null;
            if (SortTypes.Count > 0)
            {
                sortType = SortTypes[0];
            }
            SerSortDirection sortDirection = null;
            if (SortDirections.Count > 1)
            {
                sortDirection = SortDirections[0];
            }
            ACAddUserToFilter = false;
            ACAddAccessPointToFilter = false;
            ACAddManufacturerToFilter = false;
            if (AccessControlUsers?.Count > 0)
            {
                SelectedAccessUser = AccessControlUsers[0];
            }
            Filter_SetAllFilters(null, null, false, false, false, false, 1, 10, false, user, sitCat, situation, sortType, sortDirection, "");
            // Assigned again after the bulk set, outside the _insideSetAllFilters guard, so the
            // Situation setter's own refilter path can run.
            Situation = situation;
        }
        /// <summary>
        /// Each setter still stores its value, but their ApplyCurrentFilter and
        /// UpdateCommunicationFilter calls are suppressed until the single ApplyCurrentFilter at
        /// the end. MatchCameraText's direct view refresh and the range setter's emptying of Events
        /// are not suppressed. Lookups by name replace the passed objects with the instances from
        /// the current lists.
        /// </summary>
        private void Filter_SetAllFilters(
                System.DateTime? startDateTimeFilter,
                System.DateTime? endDateTimeFilter,
                bool acknowledged,
                bool logged,
                bool needsAttention,
                bool inProgress,
                int beginSeverityRange,
                int endSeverityRange,
                bool userEventsOnly,
                ESerUser user,
                SerSitCat sitCat,
                SerSituation situation,
                SerSortType sortType,
                SerSortDirection sortDirection,
                string matchCameraText)
        {
            _insideSetAllFilters = true;
            DateTimeRangeFilter = new DateTimeRangeNullable(startDateTimeFilter, endDateTimeFilter);
            Acknowledged = acknowledged;
            Logged = logged;
            NeedsAttention = needsAttention;
            InProgress = inProgress;
            EventPluginState.BeginSeverityRange = beginSeverityRange;
            EventPluginState.EndSeverityRange = endSeverityRange;
            SeverityRange = new RangeValues(EventPluginState.BeginSeverityRange.ToString(), EventPluginState.EndSeverityRange.ToString());
            UserEventsOnly = userEventsOnly;
            MatchCameraText = matchCameraText;
            // A null user matches nothing, because a null result compared with 0 is false, so User
            // is left as it was; an unknown name has the same effect.
            foreach (ESerUser u in Users)
            {
                if (user?.Name.CompareTo(u.Name) == 0)
                {
                    User = u;
                    break;
                }
            }
            // The category must be set before the situation. Its setter rebuilds Situations from
            // the category, and the situation loop searches that rebuilt list. A null category
            // compares unequal to every name.
            foreach (SerSitCat s in SitCats)
            {
                if (s.Name.CompareTo(sitCat?.Name) == 0)
                {
                    SitCategory = s;
                    break;
                }
            }
            foreach (SerSituation i in Situations)
            {
                if (i.Name.CompareTo(situation?.Name) == 0)
                {
                    Situation = i;
                    break;
                }
            }
            if (sortType != null)
            {
                foreach (SerSortType i in SortTypes)
                {
                    if (i.Name.CompareTo(sortType?.Name) == 0)
                    {
                        SortType = i;
                        break;
                    }
                }
            }
            if (sortDirection != null)
            {
                foreach (SerSortDirection i in SortDirections)
                {
                    if (i.Name.CompareTo(sortDirection?.Name) == 0)
                    {
                        SortDirection = i;
                        break;
                    }
                }
            }
            // Lowered before the final refresh; otherwise ApplyCurrentFilter would return without
            // doing anything.
            _insideSetAllFilters = false;
            ApplyCurrentFilter();
        }
        /// <summary>
        /// Changes only the start and keeps the current end; the range setter decides whether to
        /// refilter.
        /// </summary>
        private void Filter_UpdateStartDateTime(DateTimeEventArgs e)
        {
            DateTimeRangeFilter = new DateTimeRangeNullable(e.DateTime, DateTimeRangeFilter?.End);
        }
        private void Filter_UpdateEndDateTime(DateTimeEventArgs e)
        {
            DateTimeRangeFilter = new DateTimeRangeNullable(DateTimeRangeFilter?.Start, e.DateTime);
        }
        private void Filter_CloseCalendars()
        {
            StartDateTimeCalendarIsOpen = false;
            EndDateTimeCalendarIsOpen = false;
        }
        #endregion

        #region Helper Methods
        private System.DateTime? NormalizeFilterTime(System.DateTime? date, bool isStartDate)
        {
            if (date == null)
            {
                return date;
            }
            System.DateTime d = date.Value.ToLocalTime();
            System.DateTime retVal;
            if (isStartDate)
            {
                retVal = new System.DateTime(d.Year, d.Month, d.Day,
                    _filterNormalizedStartDate.Hour, _filterNormalizedStartDate.Minute, _filterNormalizedStartDate.Second,
                    System.DateTimeKind.Local);
            }
            else
            {
                retVal = new System.DateTime(d.Year, d.Month, d.Day,
                    _filterNormalizedEndDate.Hour, _filterNormalizedEndDate.Minute, _filterNormalizedEndDate.Second,
                    System.DateTimeKind.Local);
            }
            return retVal.ToUniversalTime();
        }
        private System.DateTime? NormalizeFilterDate(System.DateTime? time, bool isStartTime)
        {
            if (time == null)
            {
                return time;
            }
            System.DateTime t = time.Value.ToLocalTime();
            System.DateTime retVal;
            if (isStartTime)
            {
                retVal = new System.DateTime(
                    _filterNormalizedStartDate.Year, _filterNormalizedStartDate.Month, _filterNormalizedStartDate.Day,
                    t.Hour, t.Minute, t.Second,
                    System.DateTimeKind.Local);
            }
            else
            {
                retVal = new System.DateTime(
                    _filterNormalizedEndDate.Year, _filterNormalizedEndDate.Month, _filterNormalizedEndDate.Day,
                    t.Hour, t.Minute, t.Second,
                    System.DateTimeKind.Local);
            }
            return retVal.ToUniversalTime();
        }
        /// <summary>
        /// Trims the label, forces the capitalisation "Data Source ID" for that label in any case,
        /// and appends a colon unless one is present. So " Door Name " becomes "Door Name:" and
        /// "Data Source Id" becomes "Data Source ID:".
        /// </summary>
        public static string PrepLabel(string label)
        {
            string tempLabel = label.Trim();
            if (String.Compare(tempLabel.ToUpper(), "DATA SOURCE ID") == 0)
            {
                tempLabel = "Data Source ID";
            }
            if (!tempLabel.EndsWith(":"))
            {
                tempLabel += ":";
            }
            return tempLabel;
        }
        /// <summary>
        /// Strips double quotes, splits on underscores while dropping empty parts, and uppercases
        /// the first letter of each part longer than one character; every part is followed by a
        /// space. So "\"door_forced__open\"" becomes "Door Forced Open ", "a_b" becomes "a b ", and
        /// an empty string gives an empty result.
        /// </summary>
        public static string GetCamelCaseName(string name)
        {
            char[] splitter = { '_' };

            var cleanString = name.Replace("\"", "");
            string[] words = cleanString.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
            string temp = string.Empty;
            foreach (string word in words)
            {
                if (word.Length > 1)
                {
                    temp = temp + word[0].ToString().ToUpper() + word.Substring(1) + " ";
                }
                else
                {
                    temp = temp + word + " ";
                }
            }
            return temp;
        }
        /// <summary>
        /// Takes both bounds as strings, and a non-numeric value is logged and ignored. The bounds
        /// are stored and refiltered only when one of them differs; SeverityRange is not updated
        /// here.
        /// </summary>
        public void SeverityRangeChanged(string arg1, string arg2)
        {
            try
            {
                int beginSeverityRange = int.Parse(arg1);
                int endSeverityRange = int.Parse(arg2);
                if (beginSeverityRange != EventPluginState.BeginSeverityRange || endSeverityRange != EventPluginState.EndSeverityRange)
                {
                    EventPluginState.BeginSeverityRange = beginSeverityRange;
                    EventPluginState.EndSeverityRange = endSeverityRange;
                    ApplyCurrentFilter(false);
                }
            }
            catch (System.Exception)
            {
                _logger.TraceError("Invalid severity range. Unable to convert parameters.");
            }
        }
        /// <summary>
        /// Fills Situations from the chosen category and sets UseSituation according to whether the
        /// category has any situations. A null category leaves the list empty. A deferred
        /// ApplyPluginState is replayed here once a non-null category is chosen.
        /// </summary>
        public void SitCatSelectionChanged(SerSitCat selectedSitCat)
        {
            try
            {
                // The flag covers only the Clear; the Add calls below run with it lowered.
                _clearingSituation = true;
                Situations.Clear();
                _clearingSituation = false;
                if (selectedSitCat != null)
                {
                    if (selectedSitCat.Situations.Count > 0)
                    {
                        UseSituation = true;
                    }
                    else
                    {
                        UseSituation = false;
                    }
                    foreach (SerSituation s in selectedSitCat.Situations)
                    {
                        Situations.Add(s);
                    }
                    if (_needToApplyStateLater)
                    {
                        ApplyPluginState(_serializedDataToApplyLater);
                    }
                }
                else
                {
                    UseSituation = false;
                }
            }
            catch (System.Exception)
            {
                _logger.TraceError("Invalid category selection. Unable to resolve situation type.");
            }
        }
        /// <summary>
        /// Writes the sort type straight into state, bypassing the SortType setter, so no
        /// PropertyChanged is raised. It refilters with getFromStart false.
        /// </summary>
        public void SortTypeSelectionChanged(SerSortType selectedSortType)
        {
            try
            {
                if (selectedSortType != null)
                {
                    EventPluginState.SortType = selectedSortType;
                    ApplyCurrentFilter(false);
                }
            }
            catch (System.Exception)
            {
                _logger.TraceError("Invalid sort type selection. Unable to resolve.");
            }
        }
        /// <summary>
        /// Same pattern as SortTypeSelectionChanged, for the direction.
        /// </summary>
        public void SortDirectionSelectionChanged(SerSortDirection selectedSortDirection)
        {
            try
            {
                if (selectedSortDirection != null)
                {
                    EventPluginState.SortDirection = selectedSortDirection;
                    ApplyCurrentFilter(false);
                }
            }
            catch (System.Exception)
            {
                _logger.TraceError("Invalid sort type selection. Unable to resolve.");
            }
        }
        /// <summary>
        /// Hides the details panel before emptying Events.
        /// </summary>
        public void ClearEventsList()
        {
            ShowDetails = false;
            Events.Clear();
        }
        /// <summary>
        /// Only a resort applies the window trim, refreshes the view and hides the details panel.
        /// The count shown is Events.Count, which includes items the view filter hides.
        /// </summary>
        public void RefreshEventsList(bool resort)
        {
            if (resort)
            {
                ShowDetails = false;
                // SortOnRefresh reorders and trims Events before the view refresh, so the filter
                // runs over the final list.
                SortOnRefresh();
                _eventView.Refresh();
            }
            EventCountString = Events.Count.ToString() + " Results";
        }
        private void GetDataSourceIds()
        {
            foreach (SerEventDevice ed in Events)
            {
                ed.GetDataSourceId();
            }
        }
        private bool MatchesTimeFilter(SerEventDevice myEvent)
        {
            System.DateTime myDateTime = System.Convert.ToDateTime(myEvent.Time);
            System.DateTime? startDateFilter;
            if (EventPluginState.EndDateTimeFilter != null)
            {
                if (myDateTime > EventPluginState.EndDateTimeFilter.Value)
                {
                    return false;
                }
                startDateFilter = EventPluginState.EndDateTimeFilter - new System.TimeSpan(0, EventPluginState.TimeWindowSize, 0);
            }
            else
            {
                startDateFilter = System.DateTime.Now - new System.TimeSpan(0, EventPluginState.TimeWindowSize, 0);
            }
            if (myDateTime < startDateFilter)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks the time bounds, then category and situation, then user, severity and ack state,
        /// in that order; the first failing check excludes the event.
        /// </summary>
        private bool MatchesFilter(SerEventDevice myEvent)
        {
            if (EventPluginState == null)
            {
                return false;
            }
            System.DateTime myDateTime = System.Convert.ToDateTime(myEvent.Time);
            // Event times are parsed with Convert.ToDateTime and compared with the bounds that the
            // range setter stored as UTC.
            if (EventPluginState.StartDateTimeFilter != null)
            {
                if (myDateTime < EventPluginState.StartDateTimeFilter.Value)
                {
                    return false;
                }
            }
            if (EventPluginState.EndDateTimeFilter != null)
            {
                if (myDateTime > EventPluginState.EndDateTimeFilter.Value)
                {
                    return false;
                }
            }

            if (EventPluginState.SitCat != null && !string.IsNullOrWhiteSpace(EventPluginState.SitCat.Name))
            {
                // For "All Access Control Events", an event whose Situation_Type contains "system"
                // must also contain "access_", and any other event must contain "external". These
                // tests are case-sensitive.
                if (String.Compare(EventPluginState.SitCat.Name, "All Access Control Events") == 0)
                {
                    if (myEvent.Situation_Type.Contains("system"))
                    {
                        if (!myEvent.Situation_Type.Contains("access_"))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!myEvent.Situation_Type.Contains("external"))
                        {
                            return false;
                        }
                    }
                }
                else if (String.Compare(EventPluginState.SitCat.Name, "All Categories") != 0)
                {
                    // For any other category except "All Categories", Situation_Type must contain
                    // the category name, ignoring case. When a situation with a type is chosen,
                    // Situation_Type must also contain that type, case-sensitively.
                    if (!myEvent.Situation_Type.ToLower().Contains(EventPluginState.SitCat.Name.ToLower()))
                    {
                        return false;
                    }
                    if (EventPluginState.Situation != null && EventPluginState.Situation.SituationObj != null && !string.IsNullOrWhiteSpace(EventPluginState.Situation.SituationObj.Type))
                    {
                        if (!myEvent.Situation_Type.Contains(EventPluginState.Situation.SituationObj.Type))
                        {
                            return false;
                        }
                    }
                }
            }
            // UserEventsOnly takes precedence over the chosen user: it keeps any event that has a
            // source user name, without comparing names.
            if (EventPluginState.UserEventsOnly)
            {
                if (string.IsNullOrEmpty(myEvent.Source_User_Name))
                {
                    return false;
                }
            }
            else if (EventPluginState != null && EventPluginState.User != null && !string.IsNullOrWhiteSpace(EventPluginState.User.Name) && string.Compare(EventPluginState.User.Name, "All Users") != 0)
            {
                if (string.IsNullOrEmpty(myEvent.Source_User_Name))
                {
                    return false;
                }
                // User matching is a substring test on the UPN, so selecting "ann@corp" also
                // keeps events from "joann@corp".
                if (!myEvent.Source_User_Name.Contains(EventPluginState.User.UPN))
                {
                    return false;
                }
            }
            // Active only when the bounds differ from 1 and 10. The bounds are inverted as 11
            // minus the value, so Begin 3 and End 7 give 8 and 4, keeping events with severity
            // from 4 to 8.
            if (EventPluginState.BeginSeverityRange != 1 || EventPluginState.EndSeverityRange != 10)
            {
                try
                {
                    int beginSeverity = 11 - EventPluginState.BeginSeverityRange;
                    int endSeverity = 11 - EventPluginState.EndSeverityRange;
                    if (myEvent.Severity > beginSeverity || myEvent.Severity < endSeverity)
                    {
                        return false;
                    }
                }
                catch (System.Exception)
                {
                }
            }
            bool AcknowledgeMatches = true;
            // With none of the four flags set, every ack state passes. With some set, an event
            // passes if it matches any of them: Acknowledged keeps Acked, Logged keeps NoAckNeeded
            // and AutoAcked, NeedsAttention keeps AckNeeded, and InProgress keeps Silenced.
            if (EventPluginState.Acknowledged || EventPluginState.Logged || EventPluginState.NeedsAttention || EventPluginState.InProgress)
            {
                AcknowledgeMatches = false;
                if (EventPluginState.Acknowledged)
                {
                    if (myEvent.Ack_State == AckState.Acked)
                    {
                        AcknowledgeMatches = true;
                    }
                }
                if (EventPluginState.Logged)
                {
                    if (myEvent.Ack_State == AckState.NoAckNeeded || myEvent.Ack_State == AckState.AutoAcked)
                    {
                        AcknowledgeMatches = true;
                    }
                }
                if (EventPluginState.NeedsAttention)
                {
                    if (myEvent.Ack_State == AckState.AckNeeded)
                    {
                        AcknowledgeMatches = true;
                    }
                }
                if (EventPluginState.InProgress)
                {
                    if (myEvent.Ack_State == AckState.Silenced)
                    {
                        AcknowledgeMatches = true;
                    }
                }
            }

            return AcknowledgeMatches;
        }
        /// <summary>
        /// Reorders Events in place by the chosen type and direction. It drops events whose
        /// EventObj.Time lies outside the range from CurrentStartTimeLocal, taken as UTC, to the
        /// end filter or now. A "Needs Attention" sort neither reorders nor trims. The previously
        /// selected item is found again by reference and its new index written back.
        /// </summary>
        private void SortOnRefresh()
        {
            SerEventDevice selectedItem = null;
            SerEventDevice oldestItem = null;
            System.DateTime startTime = EventPluginState.CurrentStartTimeLocal.ToUniversalTime();
            // Without an end filter, events up to the current UTC time are kept.
            System.DateTime endTime = EventPluginState.EndDateTimeFilter ?? System.DateTime.UtcNow;
            _logger.TraceInformation("SortOnRefresh() " + Events.Count.ToString() + " start: " + startTime.ToLocalTime().ToString() + " end: " + endTime.ToLocalTime().ToString());
            try
            {
                if (SelectedEventIndex >= 0)
                {
                    // An index past the end throws here; the catch logs it and the rest of the
                    // sort is skipped.
                    selectedItem = Events[SelectedEventIndex];
                }
                if (Events.Count > 0)
                {
                    oldestItem = Events[0];
                }
                if (EventPluginState.SortDirection != null && EventPluginState.SortType != null)
                {
                    if (String.Compare("Ascending", EventPluginState.SortDirection.Name) == 0)
                    {
                        if (String.Compare("Needs Attention", EventPluginState.SortType.Name) != 0)
                        {
                            if (String.Compare("Severity", EventPluginState.SortType.Name) == 0)
                            {
                                // The sorted snapshot is taken before Events.Clear. Only in-window
                                // items are then added back, raising one CollectionChanged per
                                // item.
                                ObservableCollection<SerEventDevice> list = new ObservableCollection<SerEventDevice>(from a in Events orderby a.Severity select a);
                                Events.Clear();
                                for (int i = 0; i < list.Count; ++i)
                                {
                                    System.DateTime t = list[i].EventObj.Time;
                                    if (t >= startTime && t <= endTime)
                                    {
                                        Events.Add(list[i]);
                                    }
                                }
                            }
                            else
                            {
                                ObservableCollection<SerEventDevice> list = new ObservableCollection<SerEventDevice>(from a in Events orderby a.EventObj.Time select a);
                                Events.Clear();
                                for (int i = 0; i < list.Count; ++i)
                                {
                                    System.DateTime t = list[i].EventObj.Time;
                                    if (t >= startTime && t <= endTime)
                                    {
                                        Events.Add(list[i]);
                                    }
                                }
                            }
                        }

                        // The last kept item's time becomes LastEventTime; for a severity sort
                        // that is the highest-severity item, not the newest.
                        if (Events.Count > 0)
                        {
                            EventPluginState.LastEventTime = Convert.ToDateTime(Events[Events.Count - 1].Time);
                        }
                    }
                    else
                    {
                        if (String.Compare("Needs Attention", EventPluginState.SortType.Name) != 0)
                        {
                            if (String.Compare("Severity", EventPluginState.SortType.Name) == 0)
                            {
                                ObservableCollection<SerEventDevice> list = new ObservableCollection<SerEventDevice>(from a in Events orderby a.Severity descending select a);
                                Events.Clear();
                                for (int i = 0; i < list.Count; ++i)
                                {
                                    System.DateTime t = list[i].EventObj.Time;
                                    if (t >= startTime && t <= endTime)
                                    {
                                        Events.Add(list[i]);
                                    }
                                }
                            }
                            else
                            {
                                ObservableCollection<SerEventDevice> list = new ObservableCollection<SerEventDevice>(from a in Events orderby a.EventObj.Time descending select a);
                                Events.Clear();
                                for (int i = 0; i < list.Count; ++i)
                                {
                                    System.DateTime t = list[i].EventObj.Time;
                                    if (t >= startTime && t <= endTime)
                                    {
                                        Events.Add(list[i]);
                                    }
                                }
                            }
                        }
                        if (Events.Count > 0)
                        {
                            EventPluginState.LastEventTime = Convert.ToDateTime(Events[0].Time);
                        }
                    }
                }
                // If the selected item was trimmed away, SelectedEventIndex keeps its old number.
                if (selectedItem != null)
                {
                    int index = Events.IndexOf(selectedItem);
                    if (index >= 0)
                    {
                        SelectedEventIndex = index;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.TraceInformation("SortOnRefresh() Exception: " + ex.Message);
            }
            // Auto selection runs when there was no first item before, when the first item's ID
            // changed, or when the selection is not on row 0.
            if (Events.Count == 0)
            {
                EventPluginState.LastEventTime = null;
            }
            else
            {
                SerEventDevice newOldestItem = Events[0];
                if (oldestItem == null || newOldestItem.ID != oldestItem.ID || SelectedEventIndex != 0)
                {
                    AutoSetEventSelection();
                }
            }

        }
        /// <summary>
        /// Tells the host about the ignore flag unless a bulk set is in progress.
        /// </summary>
        public void UpdateCommunicationFilter(bool ignoreIncomingEvents)
        {
            if (!_insideSetAllFilters)
            {
                HostManager.UpdateCurrentFilter(ignoreIncomingEvents);
            }
        }
        /// <summary>
        /// Recomputes UseFilter and refreshes the view, which reruns EventFilter over every event.
        /// A false getFromStart leaves GetFromStart as it was. Nothing happens inside
        /// Filter_SetAllFilters.
        /// </summary>
        public async Task ApplyCurrentFilter(bool getFromStart = true)
        {
            if (!_insideSetAllFilters)
            {
                if (getFromStart)
                {
                    GetFromStart = getFromStart;
                }
                UseFilter = IsFilterSet(EventPluginState);
                _eventView.Refresh();
            }
        }
        /// <summary>
        /// True when any filter differs from its cleared value. The cleared category here is "all
        /// access control events", in any case, which matches Filter_ClearAllFilters. A user named
        /// "All Users" and a situation named "All Events" also count as cleared. For example, a
        /// severity range of 1 to 9 with everything else cleared returns true.
        /// </summary>
        public bool IsFilterSet(PluginState pluginState)
        {
            bool filterSet = false;
            if (pluginState.StartDateTimeFilter != null)
            {
                filterSet = true;
            }
            if (pluginState.EndDateTimeFilter != null)
            {
                filterSet = true;
            }
            if (pluginState.Acknowledged || pluginState.Logged || pluginState.NeedsAttention || pluginState.InProgress)
            {
                filterSet = true;
            }
            if (pluginState.BeginSeverityRange != 1 || pluginState.EndSeverityRange != 10)
            {
                filterSet = true;
            }
            if (pluginState.User != null && !string.IsNullOrEmpty(pluginState.User.Name) && string.Compare(pluginState.User.Name, "All Users") != 0)
            {
                filterSet = true;
            }
            if (pluginState.SitCat != null && !string.IsNullOrEmpty(pluginState.SitCat.Name) && String.Compare(pluginState.SitCat.Name.ToLower(), "all access control events") != 0)
            {
                filterSet = true;
            }
            if (pluginState.Situation != null && !string.IsNullOrEmpty(pluginState.Situation.Name) && string.Compare(pluginState.Situation.Name, "All Events") != 0)
            {
                filterSet = true;
            }
            if (pluginState.UserEventsOnly)
            {
                filterSet = true;
            }
            if (pluginState.MatchCameraText.Length > 0)
            {
                filterSet = true;
            }
            return filterSet;
        }

        public void ClosePlugin()
        {
            HostManager.RequestClose();
        }

        /// <summary>
        /// Builds AccessControlList from the saved list and, on the UI thread, wraps each entry in
        /// AccessControlSystemData. The selection prefers the entry whose IP equals the saved
        /// IPAddress and falls back to the first entry; each assignment triggers the TCP probe in
        /// the selected-system setter. A saved config with no list but an IPAddress is turned into
        /// a one-entry list, and AccessControlSystems is not filled in that branch. The filter
        /// toggles are copied afterwards.
        /// </summary>
        public void UpdateFromConfig()
        {
            if (_acPluginConfig != null && _acPluginConfig.AccessControlConfiguration != null)
            {
                if (_acPluginConfig.AccessControlConfiguration.AccessControlList != null && _acPluginConfig.AccessControlConfiguration.AccessControlList.Count > 0)
                {
                    AccessControlList = new ObservableCollection<AccessControlSystem>(_acPluginConfig.AccessControlConfiguration.AccessControlList);

                    List<AccessControlSystemData> mAccessControlData = new List<AccessControlSystemData>();
                    if (AccessControlSystems.Count > 0)
                    {
                        AccessControlSystems.Clear();
                    }
                    Application.Current.Dispatcher.Invoke(new Action(
                        delegate
                        {
                            foreach (var ac in AccessControlList.Copy())
                            {
                                AccessControlSystems.Add(new AccessControlSystemData(ac));
                            }

                            if (AccessControlSystems.Any())
                            {
                                if (!string.IsNullOrWhiteSpace(_acPluginConfig.AccessControlConfiguration.IPAddress))
                                {
                                    _isSaveNotRequired = true;
                                    SelectedAccessControlSystem = AccessControlSystems.Where(ac => ac.AccessControlSystem.IPAddress == _acPluginConfig.AccessControlConfiguration.IPAddress).FirstOrDefault();
                                }

                                if(SelectedAccessControlSystem == null)
                                {
                                    _isSaveNotRequired = true;
                                    SelectedAccessControlSystem = AccessControlSystems.First(); // selects the first available in the list.
                                    SelectedAccessControlSystem.SelectionText = SelectedAccessControlSystem.Name;
                                }
                                _isSaveNotRequired = false;
                            }

                        }));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(_acPluginConfig.AccessControlConfiguration.IPAddress))
                    {
                        // old config -- convert it
                        AccessControlList = new ObservableCollection<AccessControlSystem>();
                        AccessControlList.Add(new AccessControlSystem()
                        {
                            IPAddress = _acPluginConfig.AccessControlConfiguration.IPAddress,
                            Port = _acPluginConfig.AccessControlConfiguration.Port,
                            UseSSL = _acPluginConfig.AccessControlConfiguration.UseSSL
                        });
                    }
                }
                AutoSelectEvents = _acPluginConfig.AccessControlConfiguration.AutoSelectEvents;
                ACAddManufacturerToFilter = _acPluginConfig.AccessControlConfiguration.FilterOnManufacturer;
                ACAddAccessPointToFilter = _acPluginConfig.AccessControlConfiguration.FilterOnAccessPoints;
                // Setting ACAddUserToFilter before ACSelectUserOnEventSelection decides which one
                // wins when both are saved as true.
                ACAddUserToFilter = _acPluginConfig.AccessControlConfiguration.FilterOnUser;
                ACSelectUserOnEventSelection = _acPluginConfig.AccessControlConfiguration.SelectUserOnEventSelection;
                // "None" is never copied over the current PropertyFilter, so the earlier value, or
                // null, stays in place.
                if (_acPluginConfig.AccessControlConfiguration.PropertyFilter != "None")
                {
                    PropertyFilter = _acPluginConfig.AccessControlConfiguration.PropertyFilter;
                }
            }
        }

        /// <summary>
        /// Adds a new entry or, with EditAccessControl set, edits that entry; IP addresses must
        /// stay unique. In edit mode the uniqueness check ignores the edited entry itself, and the
        /// entry is found by its old IP. If the selected system's IP equals the new IP, its
        /// settings are synced. On success the form is cleared; on a duplicate a message is shown.
        /// An exception ends the method, which returns status as it stood.
        /// </summary>
        public bool AddAccessControl()
        {
            bool status = false;
            try
            {
                if (EditAccessControl != null)
                {
                    if (!AccessControlList.Where(ac => ac != EditAccessControl && ac.IPAddress == AccessControlIP).Any())
                    {
                        var control = AccessControlList.Where(ac => ac.IPAddress == EditAccessControl.IPAddress).FirstOrDefault();
                        control.IPAddress = AccessControlIP;
                        // Convert.ToInt32 rounds a decimal to the nearest integer with halves
                        // going to even, so 20772.5 becomes 20772.
                        control.Port = Convert.ToInt32(AccessControlPort);
                        control.UseSSL = ACUseSSL;
                        control.AutoSelectEvents = AutoSelectEvents;
                        control.ServerName = ServerName;
                        if (SelectedAccessControlSystem != null && SelectedAccessControlSystem.AccessControlSystem.IPAddress == AccessControlIP)
                        {
                            SelectedAccessControlSystem.AccessControlSystem.Port = control.Port;
                            SelectedAccessControlSystem.AccessControlSystem.UseSSL = control.UseSSL;
                            SelectedAccessControlSystem.AccessControlSystem.AutoSelectEvents = control.AutoSelectEvents;
                            SelectedAccessControlSystem.AccessControlSystem.ServerName = control.ServerName;
                        }
                        var list = AccessControlList.ToList();
                        EditAccessControl = null;
                        AccessControlList.Clear();
                        // The old collection is emptied before the new one replaces it.
                        AccessControlList = new ObservableCollection<AccessControlSystem>(list);
                        status = true;
                    }
                }
                else if (!AccessControlList.Where(ap => ap.IPAddress == AccessControlIP).Any())
                {
                    AccessControlList.Add(new AccessControlSystem()
                    {
                        IPAddress = AccessControlIP,
                        Port = Convert.ToInt32(AccessControlPort),
                        UseSSL = ACUseSSL,
                        AutoSelectEvents = AutoSelectEvents,
                        ServerName = ServerName,
                    });
                    status = true;
                }
                if (status)
                {
                    ClearAccessControlSystemEntry();
                } else
                {
                    ConfirmationMessage.Show("Info", "IP Address already exists");
                }
            }
            catch (Exception)
            {
            }

            return status;
        }

        /// <summary>
        /// Starts out true and runs a blocking Connect on a pool thread. A SocketException shows a
        /// message on the UI thread and yields false; any other exception reaches the caller
        /// through the awaited task. The connection is closed straight away, so only reachability
        /// is tested.
        /// </summary>
        public async Task<bool> CheckTCPServerListening(string server, int port)
        {
            bool status = true;
            await Task.Run(() =>
            {
                using (TcpClient tcpClient = new TcpClient())
                {
                    try
                    {
                        tcpClient.Connect(server, port);
                    }
                    catch (SocketException)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(
                        delegate {

                            ConfirmationMessage.Show("Info", "Cannot connect to access control Server!");
                        }));
                        status = false;
                    }
                    tcpClient.Close();
                }
            });

            return status;
        }

        /// <summary>
        /// Resets the entry form after a successful add or edit. SSL is turned off here even though
        /// the field starts as true.
        /// </summary>
        public void ClearAccessControlSystemEntry()
        {
            AccessControlIP = string.Empty;
            ACUseSSL = false;
            AccessControlPort = 0;
            AutoSelectEvents = false;
            ServerName = string.Empty;
        }

        /// <summary>
        /// Writes the selected system, or the first listed one, into the saved configuration
        /// together with the filter toggles, the property filter and the full list, then asks the
        /// host to save. With no system at all, the connection fields are zeroed and the selection
        /// cleared.
        /// </summary>
        public void SaveAccessControlSettings(bool isRefresh = true)
        {
            try
            {
                if (!_savingSettings)
                {
                    _savingSettings = true;
                    if (_acPluginConfig == null)
                    {
                        _acPluginConfig = new AccessControlPluginConfiguration();
                    }
                    var selectedSystem = SelectedAccessControlSystem != null ? SelectedAccessControlSystem.AccessControlSystem : AccessControlList.FirstOrDefault();
                    if (selectedSystem != null && AccessControlList != null && AccessControlList.Any())
                    {
                        _acPluginConfig.AccessControlConfiguration.IPAddress = selectedSystem.IPAddress;
                        _acPluginConfig.AccessControlConfiguration.Port = selectedSystem.Port;
                        _acPluginConfig.AccessControlConfiguration.UseSSL = selectedSystem.UseSSL;
                        _acPluginConfig.AccessControlConfiguration.AutoSelectEvents = selectedSystem.AutoSelectEvents;
                    }
                    else
                    {
                        _acPluginConfig.AccessControlConfiguration.IPAddress = string.Empty;
                        _acPluginConfig.AccessControlConfiguration.Port = 0;
                        _acPluginConfig.AccessControlConfiguration.UseSSL = false;
                        _acPluginConfig.AccessControlConfiguration.AutoSelectEvents = false;
                        // Assigning null here only notifies, because the selected-system setter
                        // starts no probe for null.
                        SelectedAccessControlSystem = null;
                    }

                    _acPluginConfig.AccessControlConfiguration.FilterOnManufacturer = ACAddManufacturerToFilter;
                    _acPluginConfig.AccessControlConfiguration.FilterOnAccessPoints = ACAddAccessPointToFilter;
                    _acPluginConfig.AccessControlConfiguration.FilterOnUser = ACAddUserToFilter;                    
                    _acPluginConfig.AccessControlConfiguration.SelectUserOnEventSelection = ACSelectUserOnEventSelection;
                    _acPluginConfig.AccessControlConfiguration.PropertyFilter = PropertyFilter;
                    _acPluginConfig.AccessControlConfiguration.AccessControlList = AccessControlList.ToList();

                    HostManager.SaveConfiguration();
                    // Lowered only after SaveConfiguration returns, so a save requested from
                    // inside it is ignored.
                    _savingSettings = false;
                }
            }
            catch(Exception ex)
            {
                _logger.TraceError("Unable to save access control settings: " + ex.Message);
                _savingSettings = false;
            }
        }

        /// <summary>
        /// Decides on the UI thread whether to reload the configuration from the host. A reload is
        /// needed when the selected IP is no longer listed, or a wrapper's IP has vanished from the
        /// list. It is also needed when both a wrapper's port and its AutoSelectEvents differ from
        /// the listed entry, when the counts differ, or when nothing is selected.
        /// </summary>
        private async void UpdateUI(UpdateUIMessage message)
        {
            Application.Current.Dispatcher.Invoke(new Action(
                    delegate
                    {
                        var requiredToReload = false;
                        if (SelectedAccessControlSystem != null && !string.IsNullOrWhiteSpace(SelectedAccessControlSystem.AccessControlSystem.IPAddress))
                        {
                            if (!AccessControlList.Where(ac => ac.IPAddress == SelectedAccessControlSystem.AccessControlSystem.IPAddress).Any())
                            {
                                
                                requiredToReload = true;
                            }
                            else
                            {
                                _accessControlDataRefreshNotRequired = true;
                            }
                        }

                        foreach (var item in AccessControlSystems)
                        {
                            var listedSystem = AccessControlList.Where(ac => ac.IPAddress == item.AccessControlSystem.IPAddress).FirstOrDefault();
                            if (listedSystem == null || ((listedSystem != null) && (item.AccessControlSystem.Port != listedSystem.Port && item.AccessControlSystem.AutoSelectEvents != listedSystem.AutoSelectEvents)))
                            {
                                requiredToReload = true;
                            }
                        }

                        if (!requiredToReload)
                        {
                            if (AccessControlSystems.Count != AccessControlList.Count)
                            {
                                requiredToReload = true;
                            }
                        }

                        if (!requiredToReload && SelectedAccessControlSystem == null)
                        {
                            requiredToReload = true;
                        }

                        if (requiredToReload)
                        {
                            // Loaded is cleared before the host reload, so a later change back to
                            // true can run AccessControlConfig_PropertyChanged again.
                            AccessControlPluginConfig.Loaded = false;
                            HostManager.LoadConfigurationFromCore();
                            _accessControlDataRefreshNotRequired = false;
                        }
                    }));
               
        }

        /// <summary>
        /// Clears the displayed access-control data and then asks the host to start background
        /// loading again.
        /// </summary>
        private void RefreshAccessControlSystemData()
        {
            ClearAccessControlData();
            LoadAccessControlSettings();
        }

        private void ClearAccessControlData()
        {
                AccessControlManufacturer = string.Empty;
                AccessControlUserImage = null;
                AccessControlPoints.Clear();
                AccessControlUsers.Clear();
        }
        public void LoadAccessControlSettings()
        {
            HostManager.StartACBackgroundLoading();
        }
        public void UpdateSelectedAccessUserImage()
        {
            HostManager.UpdateACUserImage();
        }
        /// <summary>
        /// Serializes the whole EventPluginState to XML using its runtime type. A failure is logged
        /// and an empty string returned.
        /// </summary>
        public string GetPluginState()
        {
            _logger.TraceInformation("GetPluginState() called");
            string retVal = string.Empty;
            try
            {
                XmlSerializer serializer = new XmlSerializer(EventPluginState.GetType());
                using (var stringWriter = new System.IO.StringWriter())
                {
                    serializer.Serialize(stringWriter, EventPluginState);
                    retVal = stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                _logger.TraceError("Unable to serialize plugin state:\n" + ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Throws on malformed XML; ApplyPluginState catches the exception and logs the input.
        /// </summary>
        private PluginState DeserializePluginState(string serializedData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PluginState));
            using (System.IO.TextReader reader = new System.IO.StringReader(serializedData))
            {
                return (PluginState)serializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// Runs on the UI thread. If Users or SitCats are still empty, the XML is kept and the
        /// apply is deferred to SitCatSelectionChanged. Otherwise the state is restored through
        /// Filter_SetAllFilters, and the ignore flag is set afterwards so the host is told. The
        /// saved system is then selected when it differs from the current one and is listed.
        /// </summary>
        public void ApplyPluginState(string serializedData)
        {
            Application.Current.Dispatcher.Invoke(new Action(
                    delegate
                    {
                        try
                        {
                            _serializedDataToApplyLater = serializedData;
                            if (Users == null || Users.Count == 0 || SitCats == null || SitCats.Count == 0)
                            {
                                // this will get hit after cBx.PreviewMouseLeftButtonDown while Users and SitCats
                                // are being rebuilt, then we apply the state after the user chooses a category.
                                // Set NeedToApplyStateLate to avoid this similar problem above.
                                _needToApplyStateLater = true;
                                return;
                            }
                            _needToApplyStateLater = false; // later happened before we even got here
                            PluginState ps = DeserializePluginState(serializedData);

                            // when these were originally programmed we didn't keep this in memory,
                            // hence the reason for non-defauls.  We really should have a single
                            // set of defaults and make this work.  However, when the user filter
                            // was created it seems they were not doing that.  Complicating matters
                            // a saved start time would need to be past given those initilizations.
                            if (ps.StartDateTimeFilter == null)
                            {
                                // A saved state without a start gets one 15 minutes before now, so
                                // restoring never produces an open-start range.
                                ps.StartDateTimeFilter = System.DateTime.Now - new System.TimeSpan(0, 15, 0);
                            }

                            Filter_SetAllFilters(ps.StartDateTimeFilter, ps.EndDateTimeFilter, ps.Acknowledged, ps.Logged, ps.NeedsAttention, ps.InProgress, ps.BeginSeverityRange,
                                            ps.EndSeverityRange, ps.UserEventsOnly, ps.User, ps.SitCat, ps.Situation, ps.SortType, ps.SortDirection, ps.MatchCameraText);
                            IgnoreIncomingEvents = ps.IgnoreIncomingEvents;
                            // select AC system
                            EventPluginState.AccessControlSystemIPAddress = ps.AccessControlSystemIPAddress;
                            if(SelectedAccessControlSystem != null && !string.IsNullOrWhiteSpace(ps.AccessControlSystemIPAddress))
                            {
                                if(SelectedAccessControlSystem.AccessControlSystem.IPAddress != ps.AccessControlSystemIPAddress)
                                {
                                    // Matches on EventPluginState.AccessControlSystemIPAddress,
                                    // which was just set to the saved IP.
                                    var prevSelectedSystem = AccessControlSystems.Where(ac => ac.AccessControlSystem.IPAddress == EventPluginState.AccessControlSystemIPAddress).FirstOrDefault();
                                    if (prevSelectedSystem != null)
                                    {
                                        SelectedAccessControlSystem = prevSelectedSystem;
                                    }
                                   
                                }
                            }
                        }
                        catch (Exception)
                        {
                            _logger.TraceError("Unable to deserialize plugin's state:" + serializedData);
                        }
                    }));

        }
        #endregion
    }
}
