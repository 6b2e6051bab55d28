using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dranetia.AccessControlIPC.Utility;

namespace Dranetia.AccessControlIPC.ACSTypes
{
    /// <summary>
    /// Online state of an access control system.
    /// </summary>
    public enum ACSSystemStatus
    {
        Offline,
        Online
    }

    /// <summary>
    /// State of an access control alarm.
    /// </summary>
    public enum ACSAlarmState
    {
        OFF,
        ON
    }

    /// <summary>
    /// Kind of an access control alarm.
    /// </summary>
    public enum AlarmType
    {
        Input,
        Output
    }

    /// <summary>
    /// Kind of device behind an access point.
    /// </summary>
    public enum AccessPointDevice
    {
        UNKNOWN,
        DOOR
    }

    /// <summary>
    /// Status of an access point. Icons are matched to a status by its name.
    /// </summary>
    public enum ACSAccessPointStatus
    {
        UNKNOWN,
        DOOR_CLOSED,
        DOOR_FORCED,
        DOOR_LOCKED,
        DOOR_OPEN,
        DOOR_PROPPED,
        DOOR_UNLOCKED,
        DOOR_FAULTED,
        ACSAccessPointNormal,
        ACSAccessPointLocked
    }

    /// <summary>
    /// Information about an access control system.
    /// </summary>
    public class ACSSystem
    {
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public ACSSystemStatus Status { get; set; }
    }

    /// <summary>
    /// An alarm of the access control system, with the ids of the icons that can show it.
    /// </summary>
    public class ACSAlarm
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public AlarmType Type { get; set; }
        public ACSAlarmState State { get; set; }
        public bool Controllable { get; set; }
        public bool Acknowledged { get; set; }
        public List<string> SupportedIconIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// A user of the access control system. The image travels as encoded bytes.
    /// </summary>
    public class ACSUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public byte[] Image { get; set; }

        /// <summary>
        /// Decodes the user's image; null when the user carries none.
        /// </summary>
        public Image GetImage()
        {
            return ImageConvert.byteArrayToImage(Image);
        }

        /// <summary>
        /// Stores the image on the user as PNG bytes.
        /// </summary>
        public void SetImage(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                Image = ms.ToArray();
            }
        }
    }

    /// <summary>
    /// An icon for one state (the state's name) of an alarm or access point.
    /// </summary>
    public class ACSIcon
    {
        public string Id { get; set; }
        public string State { get; set; }
        public byte[] Image { get; set; }

        /// <summary>
        /// Decodes the icon's image; null when it has none.
        /// </summary>
        public Image GetImage()
        {
            return ImageConvert.byteArrayToImage(Image);
        }
    }

    /// <summary>
    /// An access point (e.g. a door) of the access control system.
    /// </summary>
    public class ACSAccessPoint
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public AccessPointDevice DeviceType { get; set; }
        public ACSAccessPointStatus Status { get; set; }
        public List<string> SupportedIconIds { get; set; } = new List<string>();
    }
}
