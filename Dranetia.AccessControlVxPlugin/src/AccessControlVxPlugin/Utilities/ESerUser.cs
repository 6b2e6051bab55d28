/*
 * Adapts a VxUser for selection boxes. The constructor composes a display Name and a UPN.
 * SelectName and ToString return Name, and SelectionText returns it unless an override was set.
 */
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using Dranetia.Phoenix.Common.Components.ComboBoxes;
using Dranetia.Phoenix.Common.Extensions;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    public class ESerUser : SelectBoxControl.ISelectBox, IFilterSelectorBoxItem
    {
        public string Name { get; set; }
        public string UPN { get; set; }
        private string _selectionText;

        private VxUser UserObj { get; set; }
        public string SelectName
        {
            get
            {
                return Name;
            }
        }

        public string SelectionText
        {
            get
            {
                // The stored override wins only when HasValue reports a value for it; otherwise
                // the display Name is shown.
                return !_selectionText.HasValue() ? SelectName : _selectionText;
            }

            set
            {
                _selectionText = value;
            }
        }

        /// <summary>
        /// Leaves Name, UPN and UserObj null, so callers set Name themselves.
        /// </summary>
        public ESerUser()
        {

        }

        public ESerUser(VxUser userObj)
        {
            UserObj = userObj;

            // Each non-empty part of the real name is appended in brackets. Name "op1", FirstName
            // "A" and LastName "B" give "op1 (A B)"; with only LastName the result is "op1 (B)",
            // and with neither it is just "op1".
            if (!string.IsNullOrEmpty(userObj.FirstName) && !string.IsNullOrEmpty(userObj.LastName))
            {
                Name = userObj.Name + " (" + userObj.FirstName + " " + userObj.LastName + ")";
            }
            else if (!string.IsNullOrEmpty(userObj.FirstName))
            {
                Name = userObj.Name + " (" + userObj.FirstName + ")";
            }
            else if (!string.IsNullOrEmpty(userObj.LastName))
            {
                Name = userObj.Name + " (" + userObj.LastName + ")";
            }
            else
            {
                Name = userObj.Name;
            }

            // Always joined with "@", even when Domain is empty, so a user without a domain gives
            // "op1@".
            UPN = userObj.Name + "@" + userObj.Domain;
        }

        public override string ToString()
        {
            return SelectName;
        }

    }
}
