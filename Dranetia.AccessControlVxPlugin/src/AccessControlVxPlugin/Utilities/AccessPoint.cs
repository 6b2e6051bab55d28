/*
 * Wraps an access point record for the access point tray, raising property change notifications
 * when its name, id, status or device type is set. The status is turned into display text by a
 * fixed switch, and the icon image comes from an optional icon that is attached later through
 * SetIcon. GetACSAccessPoint hands back a new record built from the wrapped values.
 */
using Dranetia.AccessControlIPC.ACSTypes;
using System;
using System.ComponentModel;
using System.Drawing;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Wrapper for the IPC.AccessPoint class for use in the AccessPoint tray control.
    /// </summary>
    public class AccessPoint : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events
        private ACSIcon _acsIcon;
        /// <summary>
        /// The constructor replaces this default instance with the record it receives, so the
        /// wrapper and the caller share that record.
        /// </summary>
        private ACSAccessPoint _acsAccessPoint = new ACSAccessPoint();
        public AccessPoint(AccessControlIPC.ACSTypes.ACSAccessPoint accessPoint)
        {
            _acsAccessPoint = accessPoint;
        }
        public string Name
        {
            get
            {
                return _acsAccessPoint.Name;
            }
            set
            {
                if (_acsAccessPoint.Name != value)
                {
                    _acsAccessPoint.Name = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                }
            }
        }
        public string Id
        {
            get
            {
                return _acsAccessPoint.Id;
            }
            set
            {
                if (_acsAccessPoint.Id != value)
                {
                    _acsAccessPoint.Id = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Id"));
                }
            }
        }
        /// <summary>
        /// This is computed on every read, so it has no field of its own; the Status setter raises
        /// its name to refresh bindings.
        /// </summary>
        public string StatusString
        {
            get
            {
                return StatusToString();
            }
        }
        public ACSAccessPointStatus Status
        {
            get
            {
                return _acsAccessPoint.Status;
            }
            set
            {
                if (_acsAccessPoint.Status != value)
                {
                    _acsAccessPoint.Status = value;
                    // The event names StatusString, not Status, because the display binds to the
                    // text; a binding on Status itself is not notified.
                    OnPropertyChanged(new PropertyChangedEventArgs("StatusString"));
                }
            }
        }
        public AccessPointDevice Type
        {
            get
            {
                return _acsAccessPoint.DeviceType;
            }
            set
            {
                if (_acsAccessPoint.DeviceType != value)
                {
                    _acsAccessPoint.DeviceType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Type"));
                }
            }
        }
        /// <summary>
        /// This returns null until SetIcon has been given an icon, and each read calls GetImage
        /// again.
        /// </summary>
        public System.Drawing.Image IconImage
        {
            get
            {
                if (_acsIcon != null) return _acsIcon.GetImage();
                else return null;
            }
        }
        /// <summary>
        /// Every named status maps to fixed English text, and UNKNOWN maps to "UnKnown" with that
        /// capital K. Any other value, such as a number cast to the enum, falls to the default case
        /// and yields an empty string.
        /// </summary>
        private string StatusToString()
        {
            string statusText = string.Empty;
            switch (_acsAccessPoint.Status)
            {
                case ACSAccessPointStatus.DOOR_CLOSED:
                    statusText = "Door Closed";
                    break;
                case ACSAccessPointStatus.DOOR_FORCED:
                    statusText = "Door Forced";
                    break;
                case ACSAccessPointStatus.DOOR_LOCKED:
                    statusText = "Door Locked";
                    break;
                case ACSAccessPointStatus.DOOR_OPEN:
                    statusText = "Door Open";
                    break;
                case ACSAccessPointStatus.DOOR_PROPPED:
                    statusText = "Door Propped";
                    break;
                case ACSAccessPointStatus.DOOR_UNLOCKED:
                    statusText = "Door Unlocked";
                    break;
                case ACSAccessPointStatus.DOOR_FAULTED:
                    statusText = "Door Faulted";
                    break;
                case ACSAccessPointStatus.UNKNOWN:
                    statusText = "UnKnown";
                    break;
                default:
                    break;
            }
            return statusText;

        }
        /// <summary>
        /// Passing null clears the icon, and IconImage then returns null. The event is raised even
        /// when the same icon is set again.
        /// </summary>
        public void SetIcon(ACSIcon icon)
        {
            _acsIcon = icon;
            OnPropertyChanged(new PropertyChangedEventArgs("IconImage"));
        }
        public void ToggleState()
        {
        }
        /// <summary>
        /// Get the access point object after we've manipulated it in the tray.
        /// </summary>
        /// <returns></returns>
        public ACSAccessPoint GetACSAccessPoint()
        {
            // Returns a copy of the wrapped instance, so a change made to it leaves the point on
            // screen as it is until the refresh reads the new state.
            return new ACSAccessPoint
            {
                Id = _acsAccessPoint.Id,
                Name = _acsAccessPoint.Name,
                DeviceType = _acsAccessPoint.DeviceType,
                Status = _acsAccessPoint.Status,
                SupportedIconIds = _acsAccessPoint.SupportedIconIds
            };
        }
        #region INotifyPropertyChanged Members

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
