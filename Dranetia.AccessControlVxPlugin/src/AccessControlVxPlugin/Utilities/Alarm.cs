/*
 * Wraps an alarm record for the alarm tray, with setters that raise property change notifications.
 * State can be set directly or from a string. A separate requested state is kept apart from the
 * real state: ToggleState fills it only for a controllable alarm, and only with the opposite of
 * its current ON or OFF state. The icon comes from an optional attached icon. GetACSAlarm hands
 * back the wrapped record itself, so changes made through this wrapper are visible to the caller.
 */
using Dranetia.AccessControlIPC.ACSTypes;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Wrapper for the IPC.Alarm class for use in the Alarm tray control.
    /// </summary>
    public class Alarm : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events
        private ACSIcon _acsIcon;
        /// <summary>
        /// This is kept apart from the alarm's real State, so a toggle records an intent without
        /// changing what the record reports.
        /// </summary>
        private ACSAlarmState _requestedAlarmState;
        private ACSAlarm _acsAlarm = new ACSAlarm();
        public Alarm(AccessControlIPC.ACSTypes.ACSAlarm alarm)
        {
            _acsAlarm = alarm;
        }
        public string Name
        {
            get
            {
                return _acsAlarm.Name;
            }
            set
            {
                if (_acsAlarm.Name != value)
                {
                    _acsAlarm.Name = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public bool Controllable
        {
            get
            {
                return _acsAlarm.Controllable;
            }
            set
            {
                if (_acsAlarm.Controllable != value)
                {
                    _acsAlarm.Controllable = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Controllable"));
                }
            }

        }
        public string Id
        {
            get
            {
                return _acsAlarm.Id;
            }
            set
            {
                if (_acsAlarm.Id != value)
                {
                    _acsAlarm.Id = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Id"));
                }
            }
        }
        public string StateString
        {
            get
            {
                return StateToString();
            }
            set
            {
                // Parsing writes State directly and raises the event whenever it succeeds, even if
                // the parsed value equals the current one. A string that fails to parse leaves
                // State as it was and raises nothing.
                if (StringToState(value))
                {
                    OnPropertyChanged(new PropertyChangedEventArgs("StateString"));
                }
            }
        }
        public ACSAlarmState State
        {
            get
            {
                return _acsAlarm.State;
            }
            set
            {
                if (_acsAlarm.State != value)
                {
                    _acsAlarm.State = value;
                    // The event names StateString, the bound text, so a binding on State itself is
                    // not notified.
                    OnPropertyChanged(new PropertyChangedEventArgs("StateString"));
                }
            }
        }
        public ACSAlarmState RequestedState
        {
            get
            {
                return _requestedAlarmState;
            }
            set
            {
                // The request is dropped silently when the alarm is not controllable or the value
                // equals the current state. For example, asking for ON while the alarm is already
                // ON changes nothing and raises nothing.
                if ((_acsAlarm != null) && (_acsAlarm.Controllable == true))
                {
                    if (value != _acsAlarm.State)
                    {
                        _requestedAlarmState = value;
                        OnPropertyChanged(new PropertyChangedEventArgs("RequestedState"));
                    }
                }
            }
        }
        public string Type
        {
            get
            {
                return _acsAlarm.Type.ToString();
            }
            set
            {
                // The comparison is case-sensitive, but Enum.Parse below ignores case, so a value
                // that differs only in letter case parses to the same member and raises Type
                // again.
                if (_acsAlarm.Type.ToString() != value)
                {
                    try
                    {
                        _acsAlarm.Type = ((AlarmType)Enum.Parse(typeof(AlarmType), value, true));
                        OnPropertyChanged(new PropertyChangedEventArgs("Type"));
                    }
                    catch (Exception e)
                    {
                        // A failed parse leaves Type unchanged; the error is only traced.
                        Trace.WriteLine("Exception converting " + value + " to AlarmType" + e.Message);
                    }
                }
            }
        }
        public System.Drawing.Image IconImage
        {
            get
            {
                if (_acsIcon != null) return _acsIcon.GetImage();
                else return null;
            }
        }
        private string StateToString()
        {
            return _acsAlarm.State.ToString();
        }
        private bool StringToState(string newState)
        {
            try
            {
                // Enum.Parse ignores case here. It also accepts a numeric string, which is stored
                // even when it matches no named member.
                _acsAlarm.State = ((ACSAlarmState)Enum.Parse(typeof(ACSAlarmState), newState, true));
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception converting " + newState + " to AcsAlarmState" + e.Message);
            }
            return false;
        }
        public void SetIcon(ACSIcon icon)
        {
            _acsIcon = icon;
            OnPropertyChanged(new PropertyChangedEventArgs("IconImage"));
        }
        /// <summary>
        /// Only ON and OFF are toggled; any other state leaves the request as it was. Because this
        /// goes through RequestedState, an alarm that is not controllable is left untouched.
        /// </summary>
        public void ToggleState()
        {
            if (_acsAlarm != null)
            {
                if (_acsAlarm.State == ACSAlarmState.ON)
                {
                    RequestedState = ACSAlarmState.OFF;
                }
                else if (_acsAlarm.State == ACSAlarmState.OFF)
                {
                    RequestedState = ACSAlarmState.ON;
                }
            }

        }
        /// <summary>
        /// Get the alarm object after we've manipulated it in the tray.
        /// </summary>
        public ACSAlarm GetACSAlarm()
        {
            // The wrapped instance itself is returned, not a copy, so the caller sees the
            // wrapper's changes and the wrapper sees the caller's changes.
            return _acsAlarm;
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
