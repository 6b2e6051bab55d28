// Stand-in for the access control server: the data it serves, loaded from a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dranetia.AccessControlIPC.ACSTypes;
using Newtonsoft.Json;

namespace AccessControlServer
{
    /// <summary>
    /// The stored system, users, icons, alarms and access points. Lists are served PageSize at a time.
    /// </summary>
    public class AcsData
    {
        public int PageSize { get; set; } = 2;
        public ACSSystem System { get; set; }
        public List<ACSUser> Users { get; set; } = new List<ACSUser>();
        /// <summary>
        /// Images served by GetUserImage for users that carry none themselves.
        /// </summary>
        public Dictionary<string, byte[]> UserImages { get; set; } = new Dictionary<string, byte[]>();
        public List<ACSIcon> Icons { get; set; } = new List<ACSIcon>();
        public List<ACSAlarm> Alarms { get; set; } = new List<ACSAlarm>();
        public List<ACSAccessPoint> AccessPoints { get; set; } = new List<ACSAccessPoint>();

        public static AcsData Load(string path)
        {
            return JsonConvert.DeserializeObject<AcsData>(File.ReadAllText(path));
        }

        /// <summary>
        /// The given page (from 1) of a list, and the page count.
        /// </summary>
        public List<T> Page<T>(List<T> items, int page, out int pages)
        {
            pages = Math.Max(1, (items.Count + PageSize - 1) / PageSize);
            return items.Skip((page - 1) * PageSize).Take(PageSize).ToList();
        }
    }
}
