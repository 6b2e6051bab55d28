/*
 * Holds fixed display text for the selector prompts and their "all" choices, the sort option
 * labels, the property filter labels and dialog button text, as well as the property key names and
 * an auto-close duration.
 */
namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// With no access modifier, this top-level class is internal to the plug-in assembly.
    /// </summary>
    class Constants
    {
        public const string SituationTypeSelectText = "Select an event type";
        public const string NoneSelectedText = "All Events";
        public const string ACSEventsSelectedText = "All Access Control Events";

        public const string SortAscending = "Ascending";
        public const string SortDescending = "Descending";
        public const string SortByTime = "Time";
        public const string SortBySeverity = "Severity";
        public const string SortByNeedsAttention = "Needs Attention";

        public const string UnknownText = "Unknown";
        /// <summary>
        /// These match the text of the prompt and "All Users" constants in AccessUser but are
        /// declared separately, so changing one pair leaves the other unchanged.
        /// </summary>
        public const string UserSelectText = "Select a user";
        public const string UserNoneSelectText = "All Users";
        public const string PropertyFilterVerbose = "None";
        public const string PropertyFilterNoIds = "Remove IDs";
        public const string PropertyFilterMinimal = "Minimal";
        public const string SelectAPropertyFilterText = "Select a property display filter";
        // Set the default to ACS Events
        public const string DefaultEvent = "All Access Control Events";

        /// <summary>
        /// These are plain snake_case key strings, so they must match the property names exactly as
        /// written.
        /// </summary>
        public const string SerenityPropertyTextDataSource = "data_source_id";
        public const string SerenityPropertyTextAccessPointId = "access_point_id";
        public const string SerenityPropertyTextUserId = "user_id";
        public const string SerenityPropertyTextAlarmId = "alarm_id";
        public const string SerenityPropertyTextDeviceId = "device_id";
        public const string SerenityPropertyTextData = "_data";

        public const string SelectCategory = "Select a category";
        public const string NoneSelectedCategory = "All Categories";

        /// <summary>
        /// 3000 milliseconds is three seconds.
        /// </summary>
        public const double AutoCloseMsgDurationInMs = 3000;

        public const string AccessControlSelectText = "Select a access control";
        /// <summary>
        /// This holds the same text as AccessControlSelectText.
        /// </summary>
        public const string AccessControlNoneSelectText = "Select a access control";

        public const string DialogButtonDefaultYesText = "Yes";
        public const string DialogButtonNoText = "No";


        // SetUp view specific
        public const string SSLSettingName = "SSLEnabled";
    }
}
