/*
 * Adapts an access control system to the select-box and filter-selector item interfaces, so a list
 * control can show it and report changes to it. The display name combines the server name and the
 * address, for example ServerName "Lobby" with IPAddress "X" shows as "Lobby - X". Both the Name
 * setter and the Id setter write the address field, and SelectionText falls back to the display
 * name.
 */
using Dranetia.AccessControlVxPlugin.Model;
using System.ComponentModel;
using SelectBoxControl;
using Dranetia.Phoenix.Common.Components.ComboBoxes;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Wrapper for the AccessControlSystem class for use in the SelectBox tray control.
    /// </summary>
    public class AccessControlSystemData : INotifyPropertyChanged, ISelectBox, IFilterSelectorBoxItem
    {
        private string _selectionText;
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events
        /// <summary>
        /// The parameterless constructor keeps this empty default instance, and the other
        /// constructor replaces it with the system it is given.
        /// </summary>
        AccessControlSystem _acsSystem = new AccessControlSystem();
        public AccessControlSystemData(AccessControlSystem system)
        {
            _acsSystem = system;
        }
        public AccessControlSystemData()
        {
        }
        #region Properties
        public string Name
        {
            get
            {
                return $"{_acsSystem.ServerName} - {_acsSystem.IPAddress}";
            }
            // This setter writes the address, not the server name, so setting Name to "Lobby - X"
            // stores that whole string as IPAddress. Only "Name" is raised, even though Id changes
            // too.
            set
            {
                if (_acsSystem.IPAddress != value)
                {
                    _acsSystem.IPAddress = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                }
            }
        }
        public string Id
        {
            get { return _acsSystem.IPAddress; }
            set
            {
                // This writes the same field as the Name setter but raises only "Id", so a binding
                // on Name is not told to refresh.
                if (_acsSystem.IPAddress != value)
                {
                    _acsSystem.IPAddress = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Id"));
                }
            }
        }
        public string SelectionText
        {
            // The fallback applies only when the field holds exactly an empty string. A field that
            // was never set is null, and null is returned as is.
            get { return _selectionText != string.Empty ? _selectionText : SelectName; }
            set
            {
                if (_selectionText != value)
                {
                    _selectionText = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectionText"));
                }
            }

        }
        #endregion Properties

        public AccessControlSystem AccessControlSystem
        {
            get
            {
                return _acsSystem;
            }
        }
        public string SelectName
        {
            get { return Name; }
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
        public override string ToString()
        {
            return SelectName;
        }
    }
}
