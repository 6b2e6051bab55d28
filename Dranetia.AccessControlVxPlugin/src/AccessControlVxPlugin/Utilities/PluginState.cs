using System;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// The event filters and view settings that the host saves and restores as XML.
    /// </summary>
    public class PluginState
    {
        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public PluginState()
        {
        }

        /// <summary>
        /// A state with the given filters. IgnoreIncomingEvents is the opposite of receiveIncomingEvents.
        /// </summary>
        public PluginState(DateTime? startDateTimeFilter, DateTime? endDateTimeFilter, bool acknowledged, bool logged,
            bool needsAttention, bool inProgress, int beginSeverityRange, int endSeverityRange, bool userEventsOnly,
            ESerUser user, SerSitCat sitCat, SerSituation situation, SerSortType sortType, SerSortDirection sortDirection,
            bool receiveIncomingEvents, int eventListMaxSize, string matchCameraText)
        {
            StartDateTimeFilter = startDateTimeFilter;
            EndDateTimeFilter = endDateTimeFilter;
            Acknowledged = acknowledged;
            Logged = logged;
            NeedsAttention = needsAttention;
            InProgress = inProgress;
            BeginSeverityRange = beginSeverityRange;
            EndSeverityRange = endSeverityRange;
            UserEventsOnly = userEventsOnly;
            User = user;
            SitCat = sitCat;
            Situation = situation;
            SortType = sortType;
            SortDirection = sortDirection;
            IgnoreIncomingEvents = !receiveIncomingEvents;
            EventListMaxSize = eventListMaxSize;
            MatchCameraText = matchCameraText;
        }

        public DateTime? StartDateTimeFilter { get; set; }
        public DateTime? EndDateTimeFilter { get; set; }
        public bool Acknowledged { get; set; }
        public bool Logged { get; set; }
        public bool NeedsAttention { get; set; }
        public bool InProgress { get; set; }
        public int BeginSeverityRange { get; set; } = 1;
        public int EndSeverityRange { get; set; } = 10;
        public bool UserEventsOnly { get; set; }
        public ESerUser User { get; set; }
        public SerSitCat SitCat { get; set; }
        public SerSituation Situation { get; set; }
        public SerSortType SortType { get; set; }
        public SerSortDirection SortDirection { get; set; }
        public bool IgnoreIncomingEvents { get; set; }
        public int EventListMaxSize { get; set; }
        public string MatchCameraText { get; set; } = string.Empty;

        /// <summary>
        /// Minutes of events shown back from the end of the window.
        /// </summary>
        public int TimeWindowSize { get; set; } = 15;

        /// <summary>
        /// The window's start in local time, worked out by the view model.
        /// </summary>
        public DateTime CurrentStartTimeLocal { get; set; }

        public DateTime? LastEventTime { get; set; }
        public string AccessControlSystemIPAddress { get; set; }
    }
}
