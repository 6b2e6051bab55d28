using System;
using Dranetia.Phoenix.Common.Extensions;
using Dranetia.Phoenix.Common.ViewModel;

namespace Dranetia.AccessControlVxPlugin.Components
{
    /// <summary>
    /// A view-model representing the active values of a date/time chooser.
    /// </summary>
    public class CalendarPanelModel : SeObservableObject
    {
        #region Fields

        private DateTime _datePart;
        private DateTime _timePart;
        private DateTime _displayDate;

        #endregion

        #region Properties

        /// <summary>
        /// The date component of the selection (a <see cref="DateTime"/> value, <see cref="DateTimeKind.Utc"/>, only date-part is significant, +/- 24 hrs).
        /// </summary>
        public DateTime DatePart
        {
            get => _datePart;
            set
            {
                value.ThrowIfNotUtc();
                _datePart = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The time component of the selection (a <see cref="DateTime"/> value, <see cref="DateTimeKind.Utc"/>, only time-part is significant, +/- 24 hrs).
        /// </summary>
        public DateTime TimePart
        {
            get => _timePart;
            set
            {
                value.ThrowIfNotUtc();
                _timePart = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The date/time which the calendar should display (a <see cref="DateTime"/> value, <see cref="DateTimeKind.Utc"/>, only date-part is significant, +/- 24 hrs).
        /// </summary>
        public DateTime DisplayDate
        {
            get => _displayDate;
            set
            {
                value.ThrowIfNotUtc();
                _displayDate = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Represents the <see cref="DatePart"/> and <see cref="TimePart"/> (a UTC <see cref="DateTime"/> value).
        /// </summary>
        public DateTime Combined
        {
            get
            {
                // Both parts are converted to local time before being split and rejoined, so the
                // date is the local calendar day; e.g. a UTC date that is already the next day
                // locally yields that next day.
                return (DatePart.ToLocalTime().Date + TimePart.ToLocalTime().TimeOfDay).ToUniversalTime();
            }
        }
        #endregion
    }
}
