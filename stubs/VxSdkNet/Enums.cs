// Stand-in for the VMS SDK (VxSdkNet): its result, filter, log level and state enums.
namespace VxSdkNet
{
    /// <summary>
    /// Results of SDK calls.
    /// </summary>
    public static class Results
    {
        public enum Value
        {
            ResultSuccess,
            ResultAlreadyLoggedIn,
            ResultUnauthorized,
            ResultNotFound
        }
    }

    /// <summary>
    /// Keys of an event or clip filter.
    /// </summary>
    public static class Filters
    {
        public enum Value
        {
            AdvancedQuery,
            EventSituationType,
            SituationType,
            TimeFilterStart,
            TimeFilterEnd,
            TimeStart,
            TimeEnd,
            Limit
        }
    }

    /// <summary>
    /// SDK log levels.
    /// </summary>
    public static class LogLevel
    {
        public enum Value
        {
            LogLevelError,
            LogLevelWarning,
            LogLevelInfo
        }
    }

    /// <summary>
    /// Acknowledgement state of an event.
    /// </summary>
    public enum AckState
    {
        None,
        AckNeeded,
        Acked,
        AutoAcked,
        NoAckNeeded,
        Silenced
    }

    /// <summary>
    /// What a data source streams.
    /// </summary>
    public enum StreamType
    {
        Unknown,
        Video,
        Audio
    }

    /// <summary>
    /// SDK-wide settings.
    /// </summary>
    public static class VxGlobal
    {
        public static LogLevel.Value Level { get; private set; }

        public static void SetLogLevel(LogLevel.Value level)
        {
            Level = level;
        }
    }
}
