using System;
using Dranetia.Phoenix.Common.ViewModel;

namespace Dranetia.AccessControlVxPlugin.Components
{
    /// <summary>
    /// Holds the popup's selection: Timestamp drives the date, TimeOnly the time, CalendarTarget
    /// the displayed month.
    /// </summary>
    public class CalendarControlViewModel : CommonViewModelBase
    {
        #region Private Members
        private DateTime _timestamp = DateTime.Now;
        private DateTime _timeOnly = DateTime.Now;
        private DateTime _calendarTarget = DateTime.Now;

        private bool _isCurrentTimeButtonKeyboardFocused;
        private bool _isGoButtonKeyboardFocused;
        #endregion

        #region Properties
        /// <summary>
        /// This is the date and time that the calendar is showing
        /// </summary>
        public DateTime Timestamp
        {
            get => _timestamp;

            set
            {
                if (_timestamp != value)
                {
                    _timestamp = value;
                    NotifyPropertyChanged();

                    // Update the target of the calendar-view
                    CalendarTarget = value;
                }
            }
        }

        /// <summary>
        /// This is the time that is selected
        /// </summary>
        public DateTime TimeOnly
        {
            get => _timeOnly;

            set
            {
                // Even though it *looks* like only the time matter, we preserve the Date in the DateTime object
                value = Timestamp.Date.Add(value.TimeOfDay);

                if (_timeOnly != value)
                {
                    _timeOnly = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Used to manage what the calendar time frame of interest is
        /// </summary>
        public DateTime CalendarTarget
        {
            get => _calendarTarget;

            set
            {
                // set CalendarTarget to the start of the day
                // so we don't get into loops setting Timestamp and CalendarTarget
                value = value.Subtract(value.TimeOfDay);

                // Only send changes when the date changes
                if (_calendarTarget != value)
                {
                    _calendarTarget = value;
                    NotifyPropertyChanged();

                    // Update timestamps and stuff when calendar-view target changes
                    Timestamp = value.Add(Timestamp.TimeOfDay);

                    // Uses the field, not the property, to keep the time already held; the setter
                    // then re-dates it to Timestamp.
                    TimeOnly = value.Add(_timeOnly.TimeOfDay);
                }
            }
        }

        /// <summary>
        /// Used to customize the style of the button when hovering over with the keyboard
        /// </summary>
        public bool IsCurrentTimeButtonKeyboardFocused
        {
            get => _isCurrentTimeButtonKeyboardFocused;

            set
            {
                if (_isCurrentTimeButtonKeyboardFocused != value)
                {
                    _isCurrentTimeButtonKeyboardFocused = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Used to customize the style of the button when hovering over with the keyboard
        /// </summary>
        public bool IsGoButtonKeyboardFocused
        {
            get => _isGoButtonKeyboardFocused;

            set
            {
                if (_isGoButtonKeyboardFocused != value)
                {
                    _isGoButtonKeyboardFocused = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
    }
}
