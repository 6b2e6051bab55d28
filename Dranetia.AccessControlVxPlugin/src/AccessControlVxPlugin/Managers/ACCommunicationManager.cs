/*
 * Wraps one AccessControlIPCClient that Connect creates and Disconnect disposes, and turns its
 * users, alarms, icons and access points into UI items held in ObservableCollections. The list
 * loaders fetch on a thread-pool thread with Task.Run, then change the collection through the WPF
 * Dispatcher. Icons come from DownloadIconsAsync and are matched to alarms and access points by
 * icon id and state name, so they must be downloaded before loading alarms or access points or
 * those items get no icon. The other Async wrappers run their synchronous call on the caller's
 * thread and wrap the result with Task.FromResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using Dranetia.AccessControlIPC;
using PluginLogger;
using System.Configuration;

using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlIPC.Utility;
using Dranetia.AccessControlVxPlugin.Utilities;

namespace Dranetia.AccessControlVxPlugin.Managers
{
	/// <summary>
	/// This class encapsulate all complexity of communicating with Dranetia.AccessControlIPC.AccessControlIPCClient.
    /// Dispatch UI collection calls on UI thread for thread safety.
	/// </summary>
	public class ACCommunicationManager
	{
		#region ---------Private Variables-------------
		private string _ipAddress = String.Empty;
		private int _port;
		private bool _useSSL;
		/// <summary>
		/// Each fetch replaces this list wholesale; it holds null when the server returned null.
		/// </summary>
		private List<ACSUser> _users;
		private List<ACSAlarm> _alarms;
        /// <summary>
        /// Icon cache read by both GetIcon overloads; empty or null means no item gets an icon.
        /// </summary>
        private List<ACSIcon> _icons;
		private List<ACSAccessPoint> _accessPoints;

		// This will be initialized with Connect() method
		private AccessControlIPCClient _ipcClient;
		/// <summary>
		/// Supplied by the constructor and used by every method, including Disconnect when run from
		/// the finalizer, with no null check.
		/// </summary>
		private PluginLog _logger;
		#endregion

		/// <summary>
		/// Null before a successful Connect and after Disconnect, so callers must check it before
		/// use.
		/// </summary>
		public AccessControlIPCClient Client { get { return _ipcClient; } }

		/// <summary>
		/// Create the manager with the logger to use
		/// </summary>
		/// <param name="logger"></param>
		public ACCommunicationManager(PluginLog logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Disposes the client if the manager is collected while still connected.
		/// </summary>
		~ACCommunicationManager()
		{
			Disconnect();
		}
		/// <summary>
		/// Create the client for the access control server
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="port"></param>
		/// <param name="useSSL"></param>
		public bool Connect(string ipAddress, int port, bool useSSL)
		{
			try
			{
				_logger.TraceInformation("Connect() -> Connecting access control server :" + ipAddress + ":" + port);

				// A setting of "0" forces plain transport whatever the caller asked; a missing key
				// or any other value keeps the caller's useSSL.
				if (ConfigurationManager.AppSettings["SSLEnabled"] == "0")
				{
					useSSL = false;
				}
				_ipAddress = ipAddress;
				_port = port;
				_useSSL = useSSL;
				// Reconnecting disposes the old client first, and Disconnect also drops the cached
				// users, alarms and icons, so icons must be downloaded again after a reconnect.
				if (_ipcClient != null)
				{
					Disconnect();
				}

				_ipcClient = new AccessControlIPCClient(_ipAddress, port, useSSL);
				// A constructor call never yields null in C#, so true only means the constructor
				// did not throw.
				if ( _ipcClient != null )
				{
					_logger.TraceInformation("Connect() -> Connecting access control server :" + ipAddress + ":" + port + "Successful");
					return true;
				}
			}
			catch (Exception ex)
			{
				// Any exception becomes a false return; if it came from the constructor, the old
				// client is already disposed and Client is null.
				_logger.TraceCritical("Error at connectiong to IPC Server" + ex.Message);
			}

			return false;
		}

		public void Disconnect()
		{
			_logger.TraceInformation("Disconnect() -> Disconnecting from access control server");

			// Nulling the field after Dispose makes every later call see "not connected" and
			// return its default instead of using a disposed client.
			if (_ipcClient != null)
			{
				_ipcClient.Dispose();
				_ipcClient = null;
			}

			if (_alarms != null)
			{
				_alarms = null;
			}

			if (_users != null)
			{
				_users = null;
			}

            if (_icons != null)
            {
                _icons = null;
            }
		}

		/// <summary>
		/// Retrieve acs System information
		/// </summary>
		/// <returns>NULL if failed</returns>
		public async Task<ACSSystem> GetSystemAsync()
		{
			_logger.TraceInformation("GetSystemAsync() -> Retrieving system information from ACS Server.");
			// GetSystem has already run synchronously by the time the task exists, so this await
			// completes at once and does not free the calling thread.
			return (await Task.FromResult<ACSSystem>(this.GetSystem()));
		}

		public async Task<string> GetManufacturerAsync()
		{
			_logger.TraceInformation("GetManufacturerAsync() -> Retrieving manufacturer information from ACS Server.");
			ACSSystem sys = (await Task.FromResult<ACSSystem>(this.GetSystem()));
			// Gives an empty string rather than null when there is no client, the server gave no
			// system, or the manufacturer is missing.
			if ( sys != null && sys.Manufacturer != null )
			{
				return sys.Manufacturer;
			}
			return string.Empty;
		}

		public ACSSystem GetSystem()
		{
			// Stays null when no client is connected.
			ACSSystem sys = null;
			if (_ipcClient != null)
			{
				_logger.TraceInformation("GetSystem() -> Successfully retrieved System information from ACS Server.");
                sys = _ipcClient.GetSystem();
			}
			return (sys);
		}

		/// <summary>
		/// Populate ObservableACUsers with updated values
		/// </summary>
		/// <returns>Null</returns>
		public async Task GetUsersAsync(ObservableCollection<AccessUser> ObservableACUsers)
		{
			// Reset before the connection check, so with no client the list is empty and the UI
			// collection is left as it was.
			_users = new List<ACSUser>();
			if (_ipcClient != null)
			{
				_logger.TraceInformation("GetUsersAsync() -> Retrieving user information from ACS Server.");

				// Call on non UI thread
				await Task.Run(() =>
				{
					_users = _ipcClient.GetUserList();
				});

				// Dispatch on UI thread
				await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (_users != null)
					{
						// Index 0 is always a synthetic "All Users" entry with a prompt text, so
						// for 3 server users the collection holds 4 items and real users start at
						// index 1.
						ACSUser allUsers = new ACSUser();
						allUsers.Name = "All Users";
						ObservableACUsers.Clear();
						ObservableACUsers.Add(new AccessUser(allUsers));
                        ObservableACUsers[0].SelectionText = "Select a user";

						foreach(ACSUser user in _users)
						{
							Utilities.AccessUser accessUser = new Utilities.AccessUser(user);
							ObservableACUsers.Add(accessUser);
						}
					}
					else
					{
						// On a null list the collection keeps whatever it held before.
						_logger.TraceCritical("Error: ACCommunicationManager.cs: GetUsers: IPCClient Returned null.");
					}
				}));
			}
		}

		/// <summary>
		/// Get user image from corresponding id
		/// </summary>
		/// <param name="userId"></param>
		/// <returns>NULL if no image for userId</returns>
		public async Task<Image> GetUserImageAsync(string userId)
		{
			_logger.TraceInformation("GetUserImageAsync() -> Retrieving user image information from ACS Server.");
			return (await Task.FromResult<Image>(this.GetUserImage(userId)));
		}

		public Image GetUserImage(string userId)
		{
			_logger.TraceInformation("GetUserImage() -> Retrieving user image from ACS Server.");
			Image userImage = null;
			if (_ipcClient != null)
			{
				// Looks the image up on the user object first; only when that has none is it
				// fetched by id as bytes, converted, and attached to that user object.
				ACSUser user = _ipcClient.GetUser(userId);
				if (user != null)
				{
					userImage = user.GetImage();
					if (userImage == null)
					{
						userImage = ImageConvert.byteArrayToImage(_ipcClient.GetUserImage(userId));
						if (userImage != null)
						{
							user.SetImage(userImage);
						}
					}
				}
			}
			// Null when there is no client, the user is unknown, or no image could be obtained.
			return userImage;
		}

		/// <summary>
		/// Populate ObservableACAlarms with updated Alarms
		/// </summary>
		/// <returns></returns>
		public async  Task GetAlarmsAsync(ObservableCollection<Alarm> ObservableACAlarms)
		{
			_logger.TraceInformation("GetAlarmsAsync() -> Retrieving alarm information from ACS Server.");
			// Unlike the user and access point loaders, this method does not clear the collection,
			// so each call appends every alarm again.
			_alarms = new List<ACSAlarm>();
			if (_ipcClient != null)
			{
				// Call on non UI thread
				await Task.Run(() =>
				{
					_alarms = _ipcClient.GetAlarmList();
				});

				// Dispatch on UI thread
				await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (_alarms != null)
					{
						
							foreach (ACSAlarm alarm in _alarms)
							{
								Utilities.Alarm accessAlarm = new Utilities.Alarm(alarm);	// Create new alarm

								// Picks the icon for the alarm's current state from the downloaded
								// icon cache.
								ACSIcon icon = GetIcon(alarm, alarm.State);
								if(icon != null)
								{
									accessAlarm.SetIcon(icon);
								}
								ObservableACAlarms.Add(accessAlarm);
							}
					}
					else
					{
						_logger.TraceCritical("Error: ACCommunicationManager.cs: GetAlarms: IPCClient Returned null.");
					}
				}));
			}
		}
        /// <summary>
        /// Update state of alarms
        /// </summary>
        /// <returns></returns>
        public async Task RefreshAlarmStatesAsync(ObservableCollection<Alarm> ObservableACAlarms)
        {
	        // Updates existing alarm entries in place instead of rebuilding; alarms absent from
	        // the collection are ignored and entries missing on the server are kept, and icons are
	        // not changed.
	        _alarms = new List<ACSAlarm>();
            if (_ipcClient != null)
            {
				_logger.TraceInformation("RefreshAlarmStatesAsync() -> Refreshing alarm state.");

				// Call on non UI thread
				await Task.Run(() =>
                {
                    _alarms = _ipcClient.GetAlarmList();
                });
	            // There is no Dispatcher here: after the await, the State updates resume on the
	            // caller's context, which is the UI thread only if the method was started from it.
	            if (_alarms != null)
	            {
		            foreach (ACSAlarm alarm in _alarms)
		            {
			            Alarm accessAlarm = null;
			            try
			            {
				            // First throws when no entry has this Id; the empty catch turns that
				            // into null so an unknown alarm is skipped.
				            accessAlarm = ObservableACAlarms.First((x => x.Id == alarm.Id));
			            }
			            catch
			            {
			            }
			            if (accessAlarm != null)
			            {
				            // Assigns only when the state really differs.
				            if (alarm.State != accessAlarm.State)
				            {
					            accessAlarm.State = alarm.State;
				            }
			            }
		            }
	            }
	            else
	            {
		            _logger.TraceCritical("Error: ACCommunicationManager.cs: GetAlarms: IPCClient Returned null.");
	            }
            }
        }
        /// <summary>
        /// Populate _Icons
        /// </summary>
        /// <returns></returns>
        public async Task DownloadIconsAsync()
        {
            // With no client the cache stays empty; if the server returns null it becomes null.
            // Either way GetIcon then finds nothing.
            _icons = new List<ACSIcon>();
			_logger.TraceInformation("DownloadIconsAsync() -> Downloading icons from ACS server");
            if (_ipcClient != null)
            {
                // Call on non UI thread
                await Task.Run(() =>
                {
                    _icons = _ipcClient.GetIconList();
                });
	            if (_icons != null)
	            {
					_logger.TraceInformation(_icons.Count + " Icons downloaded");
	            }
	            else
	            {
		            _logger.TraceCritical("Error: ACCommunicationManager.cs: GetIcons: IPCClient Returned null.");
	            }
            }
        }

        public async Task<ACSIcon> GetIconAsync(ACSAlarm alarm, ACSAlarmState state)
        {
            // Runs GetIcon synchronously on the caller's thread.
            return (await Task.FromResult<ACSIcon>(this.GetIcon(alarm, state)));
        }

        public ACSIcon GetIcon(ACSAlarm alarm, ACSAlarmState state)
        {
			_logger.TraceInformation("GetIcon() -> Retrieving icons..");
			ACSIcon icon = null;
            if (_icons != null)
            {
                // Tries the alarm's supported icon ids in their listed order and stops at the
                // first one with an icon for this state; for ids ["a","b"] where only "b" has one,
                // "b"'s icon is returned.
                foreach (string iconId in alarm.SupportedIconIds)
                {
                    try
                    {
                        // The icon's State string is compared with the enum member name produced
                        // by ToString.
                        icon = _icons.Find(x => x.Id == iconId && x.State == state.ToString());
                    }
                    catch
                    {
                    }
                    if (icon != null)
                        break;
                }
            }
            return (icon);
        }
        /// <summary>
        /// Set Alarm state from id
        /// </summary>
        /// <param name="alarmId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public async Task<bool> SetAlarmStateAsync(string alarmId, ACSAlarmState state)
        {
            return (await Task.FromResult<bool>(this.SetAlarmState(alarmId, state)));
        }

        public bool SetAlarmState(string alarmId, ACSAlarmState state)
        {
			_logger.TraceInformation("SetAlarmState() -> Setting alarm state..");
			bool setAlarm = false;
            if (_ipcClient != null)
            {
                // False means either no client or a refusal from the server; both cases log the
                // same message.
                setAlarm = _ipcClient.SetAlarmState(alarmId, state);
            }

	        if ( !setAlarm )
	        {
		        _logger.TraceInformation("SetAlarmState() -> Setting alarm state failed");
	        }
            return setAlarm;
        }

        public async Task<bool> AckAlarmAsync(string alarmId)
        {
            return (await Task.FromResult<bool>(this.AckAlarm(alarmId)));
        }

        public bool AckAlarm(string alarmId)
        {
	        bool ackAlarm = false;
            if (_ipcClient != null)
            {
                // As with SetAlarmState, a missing client and a server refusal both yield false.
                ackAlarm = _ipcClient.AckAlarm(alarmId);
            }

	        if ( !ackAlarm )
	        {
		        _logger.TraceInformation("AckAlarm() -> Acknowledging alarm failed");
	        }
	        return ackAlarm;
        }

        // Access Condition methods
        public async Task GetAccessPointsAsync(ObservableCollection<AccessPoint> ObservableACAccessPoints)
        {
            // Keeps the fetched list in the field; the UI collection is cleared and fully rebuilt
            // with icons on each successful fetch.
            _accessPoints = new List<ACSAccessPoint>();
            if (_ipcClient != null)
            {
                // Call on non UI thread
                await Task.Run(() =>
                {
                    _accessPoints = _ipcClient.GetAccessPointList();

                });

                // Dispatch on UI thread
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_accessPoints != null)
                    {
                        
                            ObservableACAccessPoints.Clear();
						foreach (ACSAccessPoint accessPoint in _accessPoints)
						{
                                Utilities.AccessPoint accessPointUI = new Utilities.AccessPoint(accessPoint);    // Create new Access condition
                                    // Chooses the icon from the access point's Status, which
                                    // depends on DownloadIconsAsync having run.
                                    ACSIcon icon = GetIcon(accessPoint, accessPoint.Status);
                                    if (icon != null)
                                    {
                                        accessPointUI.SetIcon(icon);
                                    }
                                    ObservableACAccessPoints.Add(accessPointUI);
                            }
                        
                    }
                    else
                    {
                        _logger.TraceCritical("Error: ACCommunicationManager.cs: GetAccessPoint: IPCClient Returned null.");
                    }
                }));
            }
        }

		public ACSIcon GetIcon(ACSAccessPoint accessPoint, ACSAccessPointStatus status)
		{
			ACSIcon icon = null;
            if (_icons != null)
            {
                foreach (string iconId in accessPoint.SupportedIconIds)
                {
                    try
                    {
                        // Same first-match rule as the alarm overload, but the icon State is
                        // compared with the access point status name.
                        icon = _icons.Find(x => x.Id == iconId && x.State == status.ToString());
                    }
                    catch
                    {
                    }
                    if (icon != null)
                        break;
                }
            }
            return (icon);
        }

        /// <summary>
        /// Set access control condition state
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public async Task<bool> SetAccessPointStateAsync(ACSAccessPoint condition)
        {
            return (await Task.FromResult<bool>(this.SetAccessPointState(condition)));
        }

        public bool SetAccessPointState(ACSAccessPoint condition)
        {
	        _logger.TraceInformation("SetAccessPointState() -> Setting access point state");
            bool setState = false;
            if (_ipcClient != null)
            {
	            // Sends the whole access point object, so its current fields carry the requested
	            // state.
	            setState = _ipcClient.SetAccessPointState(condition);
            }

	        if ( !setState )
	        {
		        _logger.TraceInformation("SetAccessPointState() -> Setting access point state failed");
	        }

	        return setState;
        }

        public async Task RefreshAccessPointsAsync(ObservableCollection<AccessPoint> accessControlPointsUI)
        {
            // A local list, so a refresh never changes the _accessPoints field.
            List<ACSAccessPoint> accessPoints = new List<ACSAccessPoint>();
            if (_ipcClient != null)
            {
                // Call on non UI thread
                await Task.Run(() =>
                {
                    accessPoints = _ipcClient.GetAccessPointList();
                });
	            // Dispatch on UI thread
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (accessPoints != null)
                    {
                        bool itemChanged = false;
                        foreach (ACSAccessPoint accessPoint in accessPoints)
                        {
							// Entries match on Id and DeviceType together, so two points sharing
							// an Id but of different device types are treated as distinct.
							var matchingPoints =
                                from ac in accessControlPointsUI
                                    where ac.Id == accessPoint.Id && ac.GetACSAccessPoint().DeviceType == accessPoint.DeviceType
                                        select ac;
                            if (matchingPoints.Any())
                            {
                                if (matchingPoints.Where(ac => ac.Status != accessPoint.Status).Any())
                                {
                                    itemChanged = true;
                                    // Do not break, make sure all values are not different
                                }
                            }
                            else
                            {
                                // Did not find a match, refresh
                                itemChanged = true;
                                // One server point with no UI entry already forces a rebuild, so
                                // the remaining points need no check.
                                break;
                            }
                        }
                        // A point removed on the server shows as a shorter list.
                        if (accessPoints.Count != accessControlPointsUI.Count)
                        {
                            itemChanged = true;
                        }
                        // Without a change the collection is left untouched; otherwise it is
                        // cleared and rebuilt in server order, with icons chosen as in
                        // GetAccessPointsAsync.
                        if (itemChanged)
                        {
                            accessControlPointsUI.Clear();
                            foreach (ACSAccessPoint accessPoint in accessPoints)
                            {
                                Utilities.AccessPoint accessPointUI = new Utilities.AccessPoint(accessPoint);    // Create new Access condition
                                ACSIcon icon = GetIcon(accessPoint, accessPoint.Status);
                                if (icon != null)
                                {
                                    accessPointUI.SetIcon(icon);
                                }
                                accessControlPointsUI.Add(accessPointUI);	
                            }
                        }
                    }
                    else
                    {
                        // On a null list the existing collection is kept unchanged.
                        _logger.TraceCritical("Error: ACCommunicationManager.cs: GetAccessPoint: IPCClient Returned null.");
                    }
                }));
            }
        }
    }
}
