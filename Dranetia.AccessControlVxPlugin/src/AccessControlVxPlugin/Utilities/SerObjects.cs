/*
 * Wraps an access-control event from the VxSdk as a bindable view model and adds small selectable
 * helper types for situation categories, situations and sort options. The SerEventDevice
 * constructor copies the event's fields into properties, and each setter raises PropertyChanged
 * when the value changes, so bound views refresh. It also parses the event's "_data" property into
 * a flat dictionary and takes a data source id from the event properties. Video clip lookup
 * through the SDK is deferred to GetDataSourceId and GetDataSourceFrames, and each of them runs
 * once per object under the DatasourceChecked and ClipsChecked flags. Acknowledge and silence
 * calls go straight to the wrapped event, and only acknowledgement updates the local Ack_State.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using SelectBoxControl;
using Dranetia.AccessControlVxPlugin.Services.VxSdk;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using Dranetia.Phoenix.Common.Components.ComboBoxes;
using Dranetia.Phoenix.Common.Extensions;
using VxSdkNet;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Every settable property here compares against its backing field before raising
    /// PropertyChanged, so assigning the same value raises nothing. The exceptions are HasUser,
    /// UserImage and HasUserImage, which raise on every assignment.
    /// </summary>
    public class SerEventDevice : INotifyPropertyChanged
    {
        //Files and Related Content Types
        public const string SOURCE_DEVICE_LINK = "/dranetia/rel/source_device";

        //Private Variable
        private string _userForDisplay = string.Empty;
        /// <summary>
        /// User list supplied at construction and searched by GetCompleteUserName to add first and
        /// last names to the account names shown in Status and SourceUserNameForDisplay; it may be
        /// null, in which case names are shown as stored.
        /// </summary>
        private List<VxUser> _users;
        private IVxSdk _vxSdk;
        private string _eventSourceForDisplay = string.Empty;
        /// <summary>
        /// Starts null, not empty. Several methods only fill it while it is exactly null, so an
        /// empty string here stops any further lookup from the event properties.
        /// </summary>
        private string _dataSourceId;

        private bool _isDragable;
        private bool _devEnabled;
        private string _devVersion = string.Empty;
        private string _devState = string.Empty;
        private string _devSerial = string.Empty;
        private string _devName = string.Empty;
        private string _devModel = string.Empty;
        private string _devIp = string.Empty;
        private string _devId = string.Empty;
        private DeviceType _devDeviceType = DeviceType.Unknown;
        private string _time = string.Empty;
        private int _wakeup;
        private string _sourceUserName = string.Empty;
        private string _sourceDeviceID = string.Empty;
        private string _situationTypeForDisplay = string.Empty;
        private string _situationType = string.Empty;
        /// <summary>
        /// Both severities default to 1 until the constructor copies them from the event.
        /// </summary>
        private int _userSeverity = 1;
        private int _severity = 1;
        private string _ID = string.Empty;
        private string _generatorDeviceID = string.Empty;
        private bool _audibleNotify;
        private string _ackUser = string.Empty;
        private string _ackTime = string.Empty;
        private AckState _ackState = AckState.None;
        private bool _isAckBanner;
        private bool _clipsChecked;
        private bool _datasourceChecked;
        private bool _isNoBanner;
        private bool _isBanner;
        private bool _hasUser;
        private Image _userImage;
        private bool _hasUserImage;
        /// <summary>
        /// Parsed form of the event's "_data" property; null when the event has no such property or
        /// it is empty.
        /// </summary>
        private Dictionary<string, string> _extraDataProperties;

        /// <summary>
        /// Duration passed to the event's Silence call by SuppressAsync; 3600 seconds is one hour.
        /// </summary>
        public const int _defaultSuppressTimeInSeconds = 3600;

        /// <summary>
        /// Stays null until GetDataSourceFrames runs with a clip source available; after that it
        /// holds at most one snapshot.
        /// </summary>
        private List<BitmapSource> FrameList;

        public VxEvent EventObj { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set only when the SDK returns a data source whose Type is StreamType.Video, and read by
        /// GetDataSourceFrames to fetch clips.
        /// </summary>
        private VxDataSource _clipSource;

        /// <summary>
        /// The parameterless form leaves EventObj null, so Properties and anything that reads it
        /// will throw until EventObj is assigned.
        /// </summary>
        public SerEventDevice()
        {
            IsNoBanner = true;
        }

        /// <summary>
        /// Copies the event into properties, sets the banner flags and then works out drag and user
        /// flags from the event properties. Any exception inside the try ends the remaining steps
        /// silently and leaves the object partly filled.
        /// </summary>
        public SerEventDevice(VxEvent eventObj, IVxSdk vxsdk, bool isBanner, bool requiresAck, List<VxUser> users)
        {
            // Assigned outside the try, so the user list is kept even when a later step fails.
            _users = users;

            try
            {
                _vxSdk = vxsdk;
                EventObj = eventObj;

                // Banner flags are mutually exclusive. For example, isBanner true with requiresAck
                // false sets IsNoBanner first and then IsBanner, which clears IsNoBanner; with
                // isBanner false only IsNoBanner stays set.
                IsNoBanner = true;
                if (isBanner)
                {
                    if (requiresAck)
                    {
                        IsAckBanner = true;
                    }
                    else
                    {
                        IsBanner = true;
                    }
                }

                //Setting Values
                Ack_State = eventObj.AckState;
                // AckTime is stored as text; Status later has to parse it back before it can show
                // the acknowledgement time.
                Ack_Time = eventObj.AckTime.ToString();
                Ack_User = eventObj.AckUserName;
                Audible_Notify = eventObj.ShouldAudiblyNotify;
                Generator_Device_ID = eventObj.GeneratorDeviceId;
                ID = eventObj.Id;
                Severity = eventObj.Severity;
                // Inverts the severity scale, so an event severity of 1 gives a UserSeverity of
                // 10, and a severity of 10 gives 1.
                UserSeverity = 11 - eventObj.Severity;
                Situation_Type = eventObj.SituationType;
                SituationTypeForDisplay = SituationTypeToDisplayStringConverter.Convert(eventObj.SituationType);
                Source_Device_ID = eventObj.SourceDeviceId;
                // The ?? keeps the field non-null, because the Dev_Name setter calls CompareTo on
                // the stored value the next time it is set.
                Dev_Name = eventObj.SourceDeviceName ?? string.Empty;
                Source_User_Name = eventObj.SourceUserName;
                // The event time goes through TimeHelper and is formatted with the pattern
                // "M/d/yyyy hh:mm:ss tt", which gives a 12-hour clock with an AM/PM marker.
                Time = TimeHelper.UtcStringToUtcFormattedString(eventObj.Time.ToString(), "M/d/yyyy hh:mm:ss tt");
                Wakeup = eventObj.Wakeup;
                IsDragable = false;


                switch (eventObj.SituationType)
                {
                    case "client/logon":
                        // A missing or empty name leaves the user blank, and the later steps still
                        // run. For example, "admin@local" gives "admin".
                        var sourceUser = Source_User_Name?.Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                        // Produces text such as "admin: Admin Portal"; a blank user gives ": Admin
                        // Portal".
                        EventSourceForDisplay = string.Format("{0}: Admin Portal", sourceUser);
                        break;
                }


                // ParseExtraDataProperty has to run before GetDataSourceIdWithoutValidation,
                // because that method falls back to the parsed extra data when the event
                // properties hold no data_source_id.
                if (this.Properties != null)
                {
                    // The id is looked up without asking the SDK, so IsDragable here only means an
                    // id string was found. GetDataSourceId can later set it back to false if the
                    // source is missing or is not video.
                    _extraDataProperties = ParseExtraDataProperty();
                    if (!string.IsNullOrEmpty(GetDataSourceIdWithoutValidation()))
                    {
                        IsDragable = true;
                    }

                    if (_extraDataProperties != null)
                    {
                        // The match is by substring, so any parsed key containing "user_id"
                        // counts, including keys that carry leading spaces from the split.
                        this.HasUser = _extraDataProperties.Where(p => p.Key.Contains("user_id")).Any();
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Builds the status text from Ack_State and the acknowledging user. Ack_State and Ack_User
        /// raise PropertyChanged for "Status" so that bindings re-read it.
        /// </summary>
        public string Status
        {
            get
            {
                //
                //Acknowledged - Event
                //Needs Attention - Event
                //Logged - Event
                //In - Progress - Event

                string name = this.Ack_User;
                // The check ignores case and keeps only the part before the first '@'. For
                // example, "operator@Local" becomes "operator" before the user list lookup.
                if ((name != null) && name.ToUpper().Contains("@LOCAL"))
                {
                    name = name
                                 .Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries)[0];
                }


                //first get all users name and find exact name
                name = GetCompleteUserName(name);

                // Example for Acked: with a parsable Ack_Time and a resolved name, the result
                // reads "Acknowledged (3:05 PM) by operator", with the time formatted by the "h:mm
                // tt" pattern. If the time does not parse, the result is "Acknowledged by
                // operator".
                switch (this.Ack_State)
                {
                    case AckState.Acked:
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            DateTime tempDt;
                            if (TimeHelper.UtcStringToDateTime(Ack_Time, out tempDt))
                            {
                                var localTime = TimeHelper.UtcStringToLocalTimeString(Ack_Time, "h:mm tt");
                                return "Acknowledged (" + localTime + ") by " + name;
                            }
                            else
                            {
                                return "Acknowledged by " + name;
                            }
                        }
                        else
                        {
                            return "Acknowledged";
                        }
                    case AckState.AckNeeded:
                        return "Needs Attention";
                    // Silenced returns "In-Progress by" plus the name whether or not Ack_Time
                    // parses, and plain "In-Progress" when there is no name.
                    case AckState.Silenced:
                        {
                            if (!string.IsNullOrWhiteSpace(name))
                            {
                                DateTime dt;
                                if (TimeHelper.UtcStringToDateTime(Ack_Time, out dt))
                                {
                                    var localTime = TimeHelper.UtcStringToLocalTimeString(Ack_Time, "h:mm tt");
                                    return "In-Progress by " + name;
                                }
                                else
                                {
                                    return "In-Progress by " + name;
                                }
                            }
                            else
                            {
                                return "In-Progress";
                            }
                        }
                    case AckState.None:
                        return "Logged";
                    default:
                        return "Logged";
                }
            }
        }



        public bool IsBanner
        {
            get
            {
                return _isBanner;
            }
            set
            {
                if (_isBanner != value)
                {
                    // Setting this flag to true clears the other two banner flags.
                    if (value)
                    {
                        IsAckBanner = false;
                        IsNoBanner = false;
                    }
                    _isBanner = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsBanner"));
                }
            }
        }

        /// <summary>
        /// When set to true it clears IsAckBanner and IsBanner through their setters. Setting any
        /// banner flag to false leaves the others alone, so all three can be false at once. The
        /// nested setters receive false, so they do not call back into this one.
        /// </summary>
        public bool IsNoBanner
        {
            get
            {
                return _isNoBanner;
            }
            set
            {
                if (_isNoBanner != value)
                {
                    if (value)
                    {
                        IsAckBanner = false;
                        IsBanner = false;
                    }
                    _isNoBanner = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsNoBanner"));
                }
            }
        }

        public bool DatasourceChecked
        {
            get
            {
                return _datasourceChecked;
            }
            set
            {
                if (_datasourceChecked != value)
                {
                    _datasourceChecked = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("DatasourceChecked"));
                }
            }
        }

        public bool ClipsChecked
        {
            get
            {
                return _clipsChecked;
            }
            set
            {
                if (_clipsChecked != value)
                {
                    _clipsChecked = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ClipsChecked"));
                }
            }
        }

        /// <summary>
        /// When set to true it clears IsBanner and IsNoBanner before storing its own value, so the
        /// flags for the other two banner modes never stay true alongside it.
        /// </summary>
        public bool IsAckBanner
        {
            get
            {
                return _isAckBanner;
            }
            set
            {
                if (_isAckBanner != value)
                {
                    if (value)
                    {
                        IsBanner = false;
                        IsNoBanner = false;

                    }
                    _isAckBanner = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsAckBanner"));
                }
            }
        }


        /// <summary>
        /// Status and HasOptions are derived from this value, so changing it also raises change
        /// notifications for both of them.
        /// </summary>
        public AckState Ack_State
        {
            get
            {
                return _ackState;
            }
            set
            {
                if (_ackState != value)
                {
                    _ackState = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Ack_State"));
                    // These notifications keep derived bindings in step; removing them would leave
                    // the status text and the option controls stale after an acknowledgement.
                    OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                    OnPropertyChanged(new PropertyChangedEventArgs("HasOptions"));
                }
            }
        }
        public string Ack_Time
        {
            get { return _ackTime; }
            set
            {
                if (_ackTime.CompareTo(value) != 0)
                {
                    _ackTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Ack_Time"));
                }
            }
        }
        public string Ack_User
        {
            get
            {
                return _ackUser;
            }
            set
            {
                // A null stored value always counts as a change, so the setter can move away from
                // null without calling CompareTo on null.
                if (_ackUser == null || _ackUser.CompareTo(value) != 0)
                {
                    _ackUser = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Ack_User"));
                    OnPropertyChanged(new PropertyChangedEventArgs("Status"));
                }
            }
        }

        public bool Audible_Notify
        {
            get
            {
                return _audibleNotify;
            }
            set
            {
                if (_audibleNotify != value)
                {
                    _audibleNotify = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Audible_Notify"));
                }
            }
        }

        public string Generator_Device_ID
        {
            get { return _generatorDeviceID; }
            set
            {
                if (_generatorDeviceID.CompareTo(value) != 0)
                {
                    _generatorDeviceID = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Generator_Device_ID"));
                }
            }
        }

        public string ID
        {
            get { return _ID; }
            set
            {
                if (_ID.CompareTo(value) != 0)
                {
                    _ID = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ID"));
                }
            }
        }

        /// <summary>
        /// Reads straight through to EventObj, so it throws when EventObj is null. The callers in
        /// this class either check EventObj first or catch the exception.
        /// </summary>
        public List<KeyValuePair<string, string>> Properties
        {
            get
            {
                return EventObj.Properties;
            }
        }

        /// <summary>
        /// Read-only view of the parsed "_data" dictionary; null when parsing found no "_data"
        /// value.
        /// </summary>
        public Dictionary<string, string> ExtraDataProperties
        {
            get
            {
                return _extraDataProperties;
            }
        }

        public int Severity
        {
            get
            {
                return _severity;
            }
            set
            {
                if (_severity != value)
                {
                    _severity = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Severity"));
                }
            }
        }

        public int UserSeverity
        {
            get
            {
                return _userSeverity;
            }
            set
            {
                if (_userSeverity != value)
                {
                    _userSeverity = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("UserSeverity"));
                }
            }
        }

        public string Situation_Type
        {
            get { return _situationType; }
            set
            {
                if (_situationType.CompareTo(value) != 0)
                {
                    _situationType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Situation_Type"));
                }
            }
        }

        public string SituationTypeForDisplay
        {
            get { return _situationTypeForDisplay; }
            set
            {
                if (_situationTypeForDisplay.CompareTo(value) != 0)
                {
                    _situationTypeForDisplay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SituationTypeForDisplay"));
                }
            }
        }
        public string Source_Device_ID
        {
            get { return _sourceDeviceID; }
            set
            {
                if (_sourceDeviceID.CompareTo(value) != 0)
                {
                    _sourceDeviceID = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Source_Device_ID"));
                }
            }
        }
        /// <summary>
        /// Changing the raw name also raises SourceUserNameForDisplay, because that property is
        /// computed from this field.
        /// </summary>
        public string Source_User_Name
        {
            get { return _sourceUserName; }
            set
            {
                var source = value;
                if (_sourceUserName.CompareTo(source) != 0)
                {
                    _sourceUserName = source;
                    OnPropertyChanged(new PropertyChangedEventArgs("Source_User_Name"));
                    OnPropertyChanged(new PropertyChangedEventArgs("SourceUserNameForDisplay"));
                }
            }
        }

        public string SourceUserNameForDisplay
        {
            get
            {
                string userName = _sourceUserName;
                if ((userName != null) && userName.ToUpper().Contains("@LOCAL"))
                {
                    userName = userName
                                 .Split(new[] { '@' }, StringSplitOptions.RemoveEmptyEntries)[0];
                }


                //first get all users name and find exact name
                userName = GetCompleteUserName(userName);

                return userName;
            }
        }

        public string Time
        {
            get { return _time; }
            set
            {
                if (_time.CompareTo(value) != 0)
                {
                    _time = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Time"));
                }

            }
        }
        public int Wakeup
        {
            get { return _wakeup; }
            set
            {
                if (_wakeup != value)
                {
                    _wakeup = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Wakeup"));
                }

            }
        }


        public DeviceType Dev_DeviceType
        {
            get
            {
                return _devDeviceType;
            }
            set
            {
                if (_devDeviceType != value)
                {
                    _devDeviceType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_DeviceType"));
                }
            }
        }


        public bool Dev_Enabled
        {
            get
            {
                return _devEnabled;
            }
            set
            {
                if (_devEnabled != value)
                {
                    _devEnabled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Enabled"));
                }
            }
        }

        public string Dev_Id
        {
            get
            {
                return _devId;
            }
            set
            {
                if (_devId.CompareTo(value) != 0)
                {
                    _devId = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Id"));
                }

            }
        }

        public string Dev_Ip
        {
            get { return _devIp; }
            set
            {
                if (_devIp.CompareTo(value) != 0)
                {
                    _devIp = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Ip"));
                }
            }
        }

        public string Dev_Model
        {
            get
            {
                return _devModel;
            }
            set
            {
                if (_devModel.CompareTo(value) != 0)
                {
                    _devModel = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Model"));
                }
            }
        }

        public string Dev_Name
        {
            get
            {
                return _devName;
            }
            set
            {
                if (_devName.CompareTo(value) != 0)
                {
                    _devName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Name"));
                }
            }
        }

        public string Dev_Serial
        {
            get
            {
                return _devSerial;
            }
            set
            {
                if (_devSerial.CompareTo(value) != 0)
                {
                    _devSerial = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Serial"));
                }
            }
        }

        public string Dev_State
        {
            get
            {
                return _devState;
            }
            set
            {
                if (_devState.CompareTo(value) != 0)
                {
                    _devState = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_State"));
                }
            }
        }

        public string Dev_Version
        {
            get { return _devVersion; }
            set
            {
                if (_devVersion.CompareTo(value) != 0)
                {
                    _devVersion = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Dev_Version"));
                }
            }
        }

        public bool IsDragable
        {
            get { return _isDragable; }
            set
            {
                if (_isDragable != value)
                {
                    _isDragable = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("IsDragable"));
                }

            }
        }

        /// <summary>
        /// True only for AckNeeded and Silenced, the two states where an acknowledge or silence
        /// action still applies. Ack_State raises its change notification.
        /// </summary>
        public bool HasOptions
        {
            get
            {
                if ((Ack_State == AckState.AckNeeded) || (Ack_State == AckState.Silenced))
                {
                    return true;
                }

                return false;
            }
        }

        public string EventSourceForDisplay
        {
            get
            {
                return _eventSourceForDisplay;
            }
            set
            {
                if (_eventSourceForDisplay != null && _eventSourceForDisplay.CompareTo(value) != 0)
                {
                    _eventSourceForDisplay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("EventSourceForDisplay"));
                }
            }
        }

        public string UserForDisplay
        {
            get
            {
                return _userForDisplay;
            }
            set
            {
                if (_userForDisplay.CompareTo(value) != 0)
                {
                    _userForDisplay = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("UserForDisplay"));
                }
            }
        }

        /// <summary>
        /// Set by the constructor when the parsed extra data has a key containing "user_id".
        /// </summary>
        public bool HasUser
        {
            get
            {
                return _hasUser;
            }
            set
            {
                _hasUser = value;
                OnPropertyChanged(new PropertyChangedEventArgs("HasUser"));
            }
        }

        public Image UserImage
        {
            get
            {
                return _userImage;
            }
            set
            {
                _userImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserImage"));
            }
        }

        public bool HasUserImage
        {
            get
            {
                return _hasUserImage;
            }
            set
            {
                _hasUserImage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("HasUserImage"));
            }
        }

        /// <summary>
        /// Resolves the data source id and checks it with the SDK once. DatasourceChecked is set
        /// first, so later calls skip the lookup and return the cached id. The caller gets null
        /// whenever no video source was confirmed on the first path.
        /// </summary>
        public async Task<string> GetDataSourceId()
        {
            if (DatasourceChecked == false)
            {
                DatasourceChecked = true;
                if (string.IsNullOrEmpty(_dataSourceId))
                {
                    if (EventObj != null)
                    {
                        try
                        {
                            // Runs only while the id is exactly null. The list comes from the
                            // parsed extra data, plus any id already held.
                            if (_dataSourceId == null && this.Properties != null)
                            {
                                //Doing this out of sequence as getting IDs returns properly cached sources

                                var dataSourceIdList = GetDataSourceIdListWithoutValidation();
                                if (dataSourceIdList.Any() && _vxSdk != null)
                                {
                                    // Only the first candidate is tried. For example, a value of
                                    // "\"abc\"" is reduced to abc before the SDK lookup.
                                    var idString = dataSourceIdList.ElementAt(0);
                                    idString = idString.Replace("\"", "");
                                    VxDataSource tempSource = await _vxSdk.GetDataSourceById(idString);
                                    if (tempSource != null)
                                    {
                                        // The id is kept only for a video source, so _dataSourceId
                                        // stays null for other stream types and the final check
                                        // below turns dragging off.
                                        if (tempSource.Type == StreamType.Video)
                                        {
                                            _clipSource = tempSource;
                                            _dataSourceId = idString;
                                        }
                                        else
                                        {
                                            IsDragable = false;
                                        }
                                    }
                                    else
                                    {
                                        IsDragable = false;
                                    }
                                }
                                else
                                {
                                    IsDragable = false;
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
                else
                {
                    // Here an id already exists, usually one found by the constructor, so only the
                    // clip source is fetched. This branch is outside the try, so an SDK exception
                    // reaches the caller. A non-video source clears IsDragable but keeps the id.
                    if (_clipSource == null && _vxSdk != null)
                    {
                        VxDataSource tempSource = await _vxSdk.GetDataSourceById(_dataSourceId);
                        if (tempSource != null)
                        {
                            if (tempSource.Type == StreamType.Video)
                            {
                                _clipSource = tempSource;
                            }
                            else
                            {
                                IsDragable = false;
                            }
                        }
                        else
                        {
                            IsDragable = false;
                        }
                    }
                }
            }


            // Any route that ends without an id, including a swallowed exception, leaves the event
            // not draggable.
            if (_dataSourceId == null && IsDragable == true)
            {
                IsDragable = false;
            }
            return _dataSourceId;
        }
        /// <summary>
        /// Returns at most one snapshot, taken from the first clip that overlaps a window centred
        /// on the event time. It calls GetDataSourceId first when needed, because that call is what
        /// sets _clipSource.
        /// </summary>
        public async Task<List<BitmapSource>> GetDataSourceFrames(TimeSpan timeBetweenFrames, int evenNumberOfFrames)
        {
            if (DatasourceChecked == false)
            {
                await this.GetDataSourceId();
            }

            // The clip fetch runs once per object. Later calls return the same FrameList, which
            // stays null if no clip source existed on the first call.
            if (ClipsChecked == false)
            {
                ClipsChecked = true;
                if (_clipSource != null)
                {
                    try
                    {
                        // Created before the SDK calls, so a failure after this point returns an
                        // empty list instead of null.
                        FrameList = new List<BitmapSource>();
                        DateTime eventTime;

                        if (EventObj != null)
                        {
                            if (
                                TimeHelper.UtcStringToDateTime(EventObj.Time.ToString(), out eventTime))
                            {
                                var timeChange = TimeSpan.FromMilliseconds(0);
                                // Adds the interval evenNumberOfFrames / 2 times using integer
                                // division. For example, 4 frames at 2 seconds gives 4 seconds on
                                // each side, an 8-second window; 5 frames also gives 2 steps, and
                                // 0 or 1 frame gives an empty window at the event time.
                                for (var i = 0; i < evenNumberOfFrames / 2; i++)
                                {
                                    timeChange = timeChange.Add(timeBetweenFrames);
                                }

                                var firstHalfStartTime = eventTime.Subtract(timeChange);
                                var secondHalfEndTime = eventTime.Add(timeChange);


                                //ToUniversalTime quick fix for device 
                                firstHalfStartTime = firstHalfStartTime.ToUniversalTime();
                                secondHalfEndTime = secondHalfEndTime.ToUniversalTime();

                                // Both ends are converted to universal time before being sent to
                                // the SDK.
                                var clips = await _clipSource.GetClipsByTimeRange(firstHalfStartTime,
                                    secondHalfEndTime);
                                if (clips != null && clips.Any())
                                {
                                    // Only the first clip returned is used for the snapshot; a
                                    // null snapshot adds nothing.
                                    VxClip firstClip = clips.First();
                                    var snapShot = await _vxSdk.GetSnapShot(firstClip);
                                    if (snapShot != null)
                                    {
                                        FrameList.Add(snapShot);
                                    }
                                }
                            }


                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return FrameList;
        }
        /// <summary>
        /// Finds a data source id from the event data alone, without asking the SDK. It searches
        /// Properties only while the id is null, and otherwise returns the cached value, which may
        /// be empty.
        /// </summary>
        public string GetDataSourceIdWithoutValidation()
        {
            if (string.IsNullOrEmpty(_dataSourceId))
            {
                try
                {
                    if (_dataSourceId == null)
                    {
                        if (this.Properties != null)
                        {
                            foreach (var prop in this.Properties)
                            {
                                // The key matches by substring, and every match overwrites the
                                // last, so the last matching property wins. Quotes and backslashes
                                // are stripped from it. Nothing is taken when _vxSdk is null.
                                if (prop.Key.Contains("data_source_id") && _vxSdk != null)
                                {
                                    _dataSourceId = prop.Value;
                                    _dataSourceId = _dataSourceId.Replace("\"", "");
                                    _dataSourceId = _dataSourceId.Replace("\\", "");
                                }
                            }

                            //data_source_ids take precedence over extra_data data_source_id
                            if (String.IsNullOrEmpty(_dataSourceId))
                            {
                                //data_source_ids dont get filled correctly.
                                if (ExtraDataProperties != null)
                                {
                                    // Extra-data values are used as stored; ParseExtraDataProperty
                                    // already removed quotes and backslashes from the whole
                                    // "_data" string. Here too the last match wins.
                                    foreach (var prop in ExtraDataProperties)
                                    {
                                        if (prop.Key.Contains("data_source_id") && _vxSdk != null)
                                        {
                                            _dataSourceId = prop.Value;
                                        }
                                    }
                                }
                            }


                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return _dataSourceId;
        }

        /// <summary>
        /// Lists candidate ids without checking them against the SDK: the cached id first when it
        /// is non-empty, then each distinct extra-data value whose key contains "data_source_id".
        /// Properties is not read here. The result may be empty but is never null.
        /// </summary>
        public List<string> GetDataSourceIdListWithoutValidation()
        {
            var dataSourceIdList = new List<string>();

            if (!string.IsNullOrEmpty(_dataSourceId))
            {
                dataSourceIdList.Add(_dataSourceId);
            }

            try
            {
                //data_source_ids dont get filled correctly.
                if (ExtraDataProperties != null)
                {
                    foreach (var prop in ExtraDataProperties)
                    {
                        // Candidates are collected only when an SDK instance exists, which matches
                        // the rule in GetDataSourceIdWithoutValidation.
                        if (prop.Key.Contains("data_source_id") && _vxSdk != null)
                        {
                            //Add to tempDataSourceList if not already in list
                            var tempDataSource = prop.Value;
                            if (!dataSourceIdList.Contains(tempDataSource))
                            {
                                dataSourceIdList.Add(tempDataSource);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return dataSourceIdList;
        }

        /// <summary>
        /// Replaces the cached id without resetting DatasourceChecked or _clipSource. After
        /// GetDataSourceId has run, later calls return the new id but do not look up a clip source
        /// for it.
        /// </summary>
        public void SetDataSourceId(string value)
        {
            _dataSourceId = value;
        }

        /// <summary>
        /// Ack_State changes only after the SDK call completes. If Acknowledge throws, the local
        /// state stays as it was, and a change to Acked also raises Status and HasOptions.
        /// </summary>
        public async Task AcknowledgeAsync()
        {
            if (this.EventObj != null)
            {
                await this.EventObj.Acknowledge();
                this.Ack_State = AckState.Acked;
            }
        }

        /// <summary>
        /// The null check covers the case where nothing has subscribed, because the event field is
        /// then null.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Silences the event on the server for _defaultSuppressTimeInSeconds. Ack_State is not
        /// changed locally, so the new state shows only once it is copied in again from an event.
        /// </summary>
        public async Task SuppressAsync()
        {
            if (this.EventObj != null)
            {
                await this.EventObj.Silence(_defaultSuppressTimeInSeconds);
            }
        }

        /// <summary>
        /// Passes zero as the silence duration; as with SuppressAsync, the local state is left
        /// alone.
        /// </summary>
        public async Task UnSuppressAsync()
        {
            if (this.EventObj != null)
            {
                await this.EventObj.Silence(0);
            }
        }

        /// <summary>
        /// Returns the input unchanged unless an entry in the user list has exactly the same Name,
        /// using the case-sensitive string.Compare. When several entries match, the last one sets
        /// the result.
        /// </summary>
        public string GetCompleteUserName(string userName)
        {
            string finalUserName = userName;
            if (userName != null && _users != null)
            {
                foreach (VxUser user in _users)
                {
                    // Example: an account with both names set gives "Name (First Last)", with only
                    // a first name gives "Name (First)", and with neither gives just "Name".
                    if (string.Compare(user.Name, userName) == 0)
                    {
                        if (!string.IsNullOrEmpty(user.FirstName) && !string.IsNullOrEmpty(user.LastName))
                            finalUserName = user.Name + " (" + user.FirstName + " " + user.LastName + ")";
                        else if (!string.IsNullOrEmpty(user.FirstName))
                            finalUserName = user.Name + " (" + user.FirstName + ")";
                        else if (!string.IsNullOrEmpty(user.LastName))
                            finalUserName = user.Name + " (" + user.LastName + ")";
                        else
                            finalUserName = user.Name;
                    }
                }
            }

            return finalUserName;
        }

        /// <summary>
        /// Unlike the data source lookups, this matches the key exactly. A null or empty key,
        /// missing Properties or any exception gives an empty string.
        /// </summary>
        public string GetProperty(string propertyKey)
        {
            string propertyValue = string.Empty;
            try
            {
                if (this.Properties != null && !string.IsNullOrEmpty(propertyKey))
                {
                    // FirstOrDefault returns a default pair, with a null key, when nothing matches;
                    // a missing key then keeps the empty string.
                    KeyValuePair<string, string>? propertyPair = Properties.FirstOrDefault(x => x.Key == propertyKey);
                    if (propertyPair.Value.Key != null)
                    {
                        propertyValue = propertyPair.Value.Value;
                    }
                }
            }
            catch { }

            return propertyValue;
        }

        /// <summary>
        /// A missing key makes the dictionary indexer throw, and the catch turns that into an empty
        /// string, as it does for a null dictionary.
        /// </summary>
        public string GetExtraDataProperty(string propertyKey)
        {
            string propertyValue = string.Empty;
            try
            {
                if (ExtraDataProperties != null)
                {
                    propertyValue = ExtraDataProperties[propertyKey];
                }
            }
            catch { }

            return propertyValue;
        }

        /// <summary>
        /// Reads "_data" as a flat JSON-like object without a JSON parser. It strips every quote,
        /// backslash and brace, splits on commas, then splits each piece on colons.
        /// </summary>
        private Dictionary<string, string> ParseExtraDataProperty()
        {
            Dictionary<string, string> jsonDictionary = null;
            try
            {
                // Uses an exact key match, so only a property named exactly "_data" is parsed.
                string extraDataProp = GetProperty("_data");
                if (!string.IsNullOrEmpty(extraDataProp))
                {
                    jsonDictionary = new Dictionary<string, string>();
                    // Nested objects collapse into one level and a comma inside a value splits it.
                    // Keys keep any surrounding spaces, which is why callers here match keys with
                    // Contains. Example: {"user_id":"12","time":"10:30"} gives user_id → 12 and
                    // time → 10:30.
                    var jsonCommaFragments = extraDataProp.Replace("\"", "").Replace("\\", "").Replace("{", "").Replace("}", "").Split(',');

                    foreach (var commaFragment in jsonCommaFragments)
                    {
                        // A fragment without a colon is dropped. With two or more colons, the
                        // first part is the key and the rest is joined back with ":".
                        var jsonColonFragments = commaFragment.Split(':');
                        if (jsonColonFragments.Length > 1)
                        {
                            var jsonDictionaryvalue = jsonColonFragments[1];
                            if (jsonColonFragments.Length > 2)
                            {
                                for (int i = 2; i < jsonColonFragments.Length; i++)
                                {
                                    jsonDictionaryvalue = jsonDictionaryvalue + ":" + jsonColonFragments[i];
                                }
                            }

                            // A repeated key makes Add throw; the catch then returns the
                            // dictionary holding only the entries added before it.
                            jsonDictionary.Add(jsonColonFragments[0], jsonDictionaryvalue);
                        }
                    }
                }
            }
            catch { }
            // Null when "_data" is missing or empty; otherwise a dictionary, which may be empty or
            // partly filled.
            return jsonDictionary;
        }
    }

    /// <summary>
    /// A situation category shown in a select box. Its display name comes from the first segment of
    /// a situation type string.
    /// </summary>
    public class SerSitCat : ISelectBox, IFilterSelectorBoxItem
    {

        public SerSitCat()
        {

        }

        /// <summary>
        /// Excluded from XML serialization, so only the name and selection text are stored.
        /// </summary>
        [XmlIgnore]
        public List<SerSituation> Situations { get; set; }

        public string Name { get; set; }

        public string SelectName
        {
            get { return Name; }
        }

        private string _selectionText = null;
        /// <summary>
        /// Falls back to SelectName, which is the category name, when no separate selection text is
        /// set.
        /// </summary>
        public string SelectionText
        {
            get
            {
                if (this._selectionText.HasValue())
                {
                    return this._selectionText;
                }
                return this.SelectName;
            }
            set { this._selectionText = value; }
        }

        /// <summary>
        /// Takes the first '/'-separated segment and capitalises its first character. For example,
        /// "client/logon" gives "Client", a one-character segment is left as it is, and a string
        /// with no segments gives "Unknown". A null argument throws.
        /// </summary>
        public static string GetSitCatName(string sitType)
        {
            var split = sitType.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (split == null || split.Count() == 0)
            {
                return "Unknown";
            }

            string processed = split[0];
            if (processed.Length > 1)
            {
                processed = split[0][0].ToString().ToUpper() + split[0].Substring(1);
            }
            return processed;
        }

        public override string ToString()
        {
            return this.SelectName;
        }
    }

    /// <summary>
    /// A single situation type shown in a select box, with its display name built by GetSitName.
    /// </summary>
    public class SerSituation : ISelectBox, IFilterSelectorBoxItem
    {

        public SerSituation()
        {

        }

        /// <summary>
        /// The name is derived at once from the situation's Type, so a null situation throws here.
        /// </summary>
        public SerSituation(VxSituation situationObj)
        {
            SituationObj = situationObj;
            this.Name = GetSitName(SituationObj.Type);
        }

        [XmlIgnore]
        public VxSituation SituationObj { get; set; }

        public string Name { get; set; }

        public string SelectName
        {
            get { return Name; }
        }

        private string _selectionText = null;
        public string SelectionText
        {
            get
            {
                if (this._selectionText.HasValue())
                {
                    return this._selectionText;
                }
                return this.SelectName;
            }
            set { this._selectionText = value; }
        }

        /// <summary>
        /// Turns the second (and third, if present) '/'-separated segments into words. Further
        /// segments are ignored, and fewer than two segments give "Unknown".
        /// </summary>
        public static string GetSitName(string sitType)
        {
            var split = sitType.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (split == null || split.Count() <= 1)
            {
                return "Unknown";
            }

            string processed = string.Empty;
            // Example: "system/door_open/extra" takes "door_open/extra", then the split on '_'
            // yields "door" and "open/extra", and the result is "Door Open/extra ".
            if (split.Count() > 2)
            {
                processed = string.Format("{0}/{1}", split[1], split[2]);
            }
            else
            {
                processed = split[1];
            }

            split = processed.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

            processed = "";
            // Every piece, including the last, is followed by a space. Pieces of one character are
            // not capitalised, so "client/logon" gives "Logon ".
            foreach (var piece in split)
            {
                if (piece.Length > 1)
                {
                    processed += piece[0].ToString().ToUpper() + piece.Substring(1) + " ";
                }
                else
                {
                    processed += piece + " ";
                }
            }

            return processed;
        }

        public override string ToString()
        {
            return this.SelectName;
        }
    }

    /// <summary>
    /// Holds a sort direction name, limited to "Ascending" or "Descending" when built from a
    /// string.
    /// </summary>
    public class SerSortDirection
    {
        public SerSortDirection()
        {

        }

        public SerSortDirection(string name)
        {
            // The match is case-sensitive, so "ascending" or a null name becomes "Unknown".
            if (string.Compare("Ascending", name) == 0 || string.Compare("Descending", name) == 0)
            {
                Name = name;
            }
            else
            {
                Name = "Unknown";
            }
        }

        public string Name { get; set; }
    }

    /// <summary>
    /// Holds a sort key name, limited to "Time", "Severity" or "Needs Attention" when built from a
    /// string.
    /// </summary>
    public class SerSortType
    {
        public SerSortType()
        {

        }

        public SerSortType(string name)
        {
            // The match is exact and case-sensitive, and anything else, including null, becomes
            // "Unknown".
            if (string.Compare("Time", name) == 0 || string.Compare("Severity", name) == 0 || string.Compare("Needs Attention", name) == 0)
            {
                Name = name;
            }
            else
            {
                Name = "Unknown";
            }
        }

        public string Name { get; set; }
    }
}
