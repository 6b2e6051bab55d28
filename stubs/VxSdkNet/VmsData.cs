// Stand-in for the VMS SDK (VxSdkNet): the in-memory VMS, loaded once from a JSON file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace VxSdkNet
{
    /// <summary>
    /// The VMS the stand-in serves. The file comes from the app setting "VxSdkNetDataFile", else
    /// vms-data.json, relative to the program's folder.
    /// </summary>
    public class VmsData
    {
        private static VmsData _current;

        public string BaseUri { get; set; } = "https://127.0.0.1";
        public List<User> Users { get; set; } = new List<User>();
        public List<Situation> Situations { get; set; } = new List<Situation>();
        public List<DataSource> DataSources { get; set; } = new List<DataSource>();
        public List<Event> Events { get; set; } = new List<Event>();
        public List<DataObject> DataObjects { get; set; } = new List<DataObject>();

        /// <summary>
        /// The VMS of this process, loaded on first use.
        /// </summary>
        public static VmsData Current
        {
            get
            {
                if (_current == null)
                {
                    string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        ConfigurationManager.AppSettings["VxSdkNetDataFile"] ?? "vms-data.json");
                    _current = JsonConvert.DeserializeObject<VmsData>(File.ReadAllText(file));
                }

                return _current;
            }
            set { _current = value; }
        }

        /// <summary>
        /// The time range of a filter: its start and end keys, or the time clauses of its advanced query.
        /// </summary>
        public static void TimeRange(Dictionary<Filters.Value, string> filter, out DateTime start, out DateTime end)
        {
            start = DateTime.MinValue;
            end = DateTime.MaxValue;
            if (filter.TryGetValue(Filters.Value.AdvancedQuery, out string query))
            {
                foreach (Match clause in Regex.Matches(query, @"\(time (gte|gt|lte|lt) '([^']+)'\)"))
                {
                    DateTime time = ParseTime(clause.Groups[2].Value);
                    if (clause.Groups[1].Value.StartsWith("g"))
                    {
                        start = time;
                    }
                    else
                    {
                        end = time;
                    }
                }
            }

            foreach (Filters.Value key in new[] { Filters.Value.TimeFilterStart, Filters.Value.TimeStart })
            {
                if (filter.TryGetValue(key, out string value))
                {
                    start = ParseTime(value);
                }
            }

            foreach (Filters.Value key in new[] { Filters.Value.TimeFilterEnd, Filters.Value.TimeEnd })
            {
                if (filter.TryGetValue(key, out string value))
                {
                    end = ParseTime(value);
                }
            }
        }

        private static DateTime ParseTime(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// The stored events in the filter's time range, oldest first, at most Limit of them.
        /// </summary>
        public List<Event> FindEvents(Dictionary<Filters.Value, string> filter)
        {
            TimeRange(filter, out DateTime start, out DateTime end);
            IEnumerable<Event> events = Events.Where(e => e.Time >= start && e.Time <= end).OrderBy(e => e.Time);
            if (filter.TryGetValue(Filters.Value.Limit, out string limit))
            {
                events = events.Take(int.Parse(limit, CultureInfo.InvariantCulture));
            }

            return events.ToList();
        }
    }
}
