/*
 * Adapts a user record to the select-box and filter-selector item interfaces, so list controls can
 * show it and react to changes. The display name swaps every underscore for a comma and a space,
 * and SelectionText falls back to that name. The two constants hold the prompt text and the text
 * shown when no user is chosen.
 */
using Dranetia.AccessControlIPC.ACSTypes;
using System;
using System.ComponentModel;
using SelectBoxControl;
using Dranetia.Phoenix.Common.Components.ComboBoxes;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// Wrapper for the ACSTypes.ACSUser class which also provides the ISelectBox interface for use in the
    /// SelectBox tray control.
    /// </summary>
    public class AccessUser : INotifyPropertyChanged, ISelectBox, IFilterSelectorBoxItem
    {
        public const string SELECT_A_USER = "Select a user";
        public const string NONE_SELECTED = "All Users";
        private string _selectionText;
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events
        /// <summary>
        /// The constructor that takes a user replaces this default, and the parameterless one keeps
        /// it.
        /// </summary>
        private ACSUser _acsUser = new ACSUser();

        public AccessUser(ACSUser user)
        {
            _acsUser = user;
        }
        public AccessUser()
        {
        }

        #region Properties
        public string Name
        {
            get
            {
                // For example, a stored name of "Smith_John" displays as "Smith, John". Every
                // underscore is replaced, so "A_B_C" becomes "A, B, C".
                return _acsUser.Name.Replace("_", ", ");
            }
            set
            {
                // This compares against the raw stored name, not the displayed one, so a value
                // holding underscores is stored unchanged and only shows with commas on the next
                // read.
                if (_acsUser.Name != value)
                {
                    _acsUser.Name = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Name"));
                }
            }
        }
        public string Id
        {
            get
            {
                return _acsUser.Id;
            }
            set
            {
                if (_acsUser.Id != value)
                {
                    _acsUser.Id = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Id"));
                }
            }
        }
        public string SelectionText
        {
            // The fallback applies only when the field is exactly an empty string. The field
            // starts as null, and null is returned unchanged.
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
