// Stand-in for the VMS SDK (VxSdkNet): the VMS objects the plug-in reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace VxSdkNet
{
    /// <summary>
    /// A kind of event and how it is notified.
    /// </summary>
    public class Situation
    {
        public string Type { get; set; }
        public bool ShouldNotify { get; set; }
        public int AutoAcknowledge { get; set; }
    }

    /// <summary>
    /// A VMS user. Password is the stand-in's own sign-in data.
    /// </summary>
    public class User
    {
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A recorded stretch of a data source.
    /// </summary>
    public class Clip
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        [JsonIgnore]
        public string DataSourceId { get; set; }

        /// <summary>
        /// The address of the snapshot taken in the filter's range.
        /// </summary>
        public string GetSnapshotEndpoint(SnapshotFilter filter)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/datasources/{1}/snapshot?start={2:yyyy-MM-ddTHH:mm:ss.fffZ}&end={3:yyyy-MM-ddTHH:mm:ss.fffZ}&offset={4}",
                VmsData.Current.BaseUri, DataSourceId, filter.StartTime, filter.EndTime, filter.Offset);
        }
    }

    /// <summary>
    /// The range of a snapshot request.
    /// </summary>
    public class SnapshotFilter
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Offset { get; set; }
    }

    /// <summary>
    /// A camera or other source.
    /// </summary>
    public class DataSource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public StreamType Type { get; set; }
        public List<Clip> Clips { get; set; } = new List<Clip>();

        /// <summary>
        /// The clips that overlap the filter's time range.
        /// </summary>
        public List<Clip> GetClips(Dictionary<Filters.Value, string> filter)
        {
            VmsData.TimeRange(filter, out DateTime start, out DateTime end);
            List<Clip> clips = Clips.FindAll(c => c.EndTime >= start && c.StartTime <= end);
            clips.ForEach(c => c.DataSourceId = Id);
            return clips;
        }
    }

    /// <summary>
    /// A stored client data object.
    /// </summary>
    public class DataObject
    {
        public string Id { get; set; }
        public string ClientType { get; set; }
        public string Data { get; set; }
        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// A data object to add.
    /// </summary>
    public class NewDataObject
    {
        public string ClientType { get; set; }
        public string Data { get; set; }
        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// A VMS event. Acknowledge and Silence change it in the VMS.
    /// </summary>
    public class Event
    {
        public string Id { get; set; }
        public DateTime Time { get; set; }
        public string SituationType { get; set; }
        public int Severity { get; set; }
        public AckState AckState { get; set; }
        public DateTime AckTime { get; set; }
        public string AckUserName { get; set; }
        public bool ShouldAudiblyNotify { get; set; }
        public string GeneratorDeviceId { get; set; }
        public string SourceDeviceId { get; set; }
        public string SourceDeviceName { get; set; }
        public string SourceUserName { get; set; }
        public int Wakeup { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; } = new List<KeyValuePair<string, string>>();
        [JsonIgnore]
        public string SignedInUser { get; set; }

        /// <summary>
        /// Lets the data file place an event relative to the time the VMS is loaded.
        /// </summary>
        public double MinutesAgo
        {
            set { Time = DateTime.UtcNow.AddMinutes(-value); }
        }

        public Results.Value Acknowledge()
        {
            lock (VmsData.Current)
            {
                AckState = AckState.Acked;
                AckTime = DateTime.UtcNow;
                AckUserName = SignedInUser;
            }
            return Results.Value.ResultSuccess;
        }

        /// <summary>
        /// Silences the event for the given seconds; zero ends the silence.
        /// </summary>
        public Results.Value Silence(int seconds)
        {
            lock (VmsData.Current)
            {
                AckState = seconds > 0 ? AckState.Silenced : AckState.AckNeeded;
            }
            return Results.Value.ResultSuccess;
        }
    }
}
