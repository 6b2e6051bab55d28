using System.Collections.Generic;
using Dranetia.AccessControlIPC.ACSTypes;

namespace Dranetia.AccessControlIPC.Commands
{
    /// <summary>
    /// Asks for the system information.
    /// </summary>
    public class ACSGetSystemInfo
    {
        public const string CommandName = "GetSystemInfo";
        public string Type { get { return CommandName; } }
    }

    /// <summary>
    /// Sets the system status.
    /// </summary>
    public class ACSSetSystemStatus
    {
        public const string CommandName = "SetSystemStatus";
        public string Type { get { return CommandName; } }
        public ACSSystemStatus Status { get; set; }
    }

    /// <summary>
    /// Asks for one page of the alarm list.
    /// </summary>
    public class ACSGetAlarmList
    {
        public const string CommandName = "GetAlarmList";
        public string Type { get { return CommandName; } }
        public int Page { get; set; }
    }

    /// <summary>
    /// Asks for one alarm.
    /// </summary>
    public class ACSGetAlarm
    {
        public const string CommandName = "GetAlarm";
        public string Type { get { return CommandName; } }
        public string Id { get; set; }
    }

    /// <summary>
    /// Acknowledges an alarm.
    /// </summary>
    public class ACSAckAlarm
    {
        public const string CommandName = "AckAlarm";
        public string Type { get { return CommandName; } }
        public string Id { get; set; }
    }

    /// <summary>
    /// Sets the state of an alarm.
    /// </summary>
    public class ACSSetAlarmState
    {
        public const string CommandName = "SetAlarmState";
        public string Type { get { return CommandName; } }
        public string Id { get; set; }
        public ACSAlarmState State { get; set; }
    }

    /// <summary>
    /// Asks for one page of the user list.
    /// </summary>
    public class ACSGetUserList
    {
        public const string CommandName = "GetUserList";
        public string Type { get { return CommandName; } }
        public int Page { get; set; }
    }

    /// <summary>
    /// Asks for one user.
    /// </summary>
    public class ACSGetUser
    {
        public const string CommandName = "GetUser";
        public string Type { get { return CommandName; } }
        public string Id { get; set; }
    }

    /// <summary>
    /// Asks for a user's image.
    /// </summary>
    public class ACSGetUserImage
    {
        public const string CommandName = "GetUserImage";
        public string Type { get { return CommandName; } }
        public string Id { get; set; }
    }

    /// <summary>
    /// Asks for one page of the icon list.
    /// </summary>
    public class ACSGetIconList
    {
        public const string CommandName = "GetIconList";
        public string Type { get { return CommandName; } }
        public int Page { get; set; }
    }

    /// <summary>
    /// Asks for one icon.
    /// </summary>
    public class ACSGetIcon
    {
        public const string CommandName = "GetIcon";
        public string Type { get { return CommandName; } }
        public string Id { get; set; }
    }

    /// <summary>
    /// Asks for one page of the access point list.
    /// </summary>
    public class ACSGetAccessPointList
    {
        public const string CommandName = "GetAccessPointList";
        public string Type { get { return CommandName; } }
        public int Page { get; set; }
    }

    /// <summary>
    /// Sets an access point's status.
    /// </summary>
    public class ACSSetAccessPointCondition
    {
        public const string CommandName = "SetAccessPointCondition";
        public string Type { get { return CommandName; } }
        public ACSAccessPoint Condition { get; set; }
    }

    /// <summary>
    /// Success or failure of a command, with a message.
    /// </summary>
    public class ACSGenericResponse
    {
        public const string CommandName = "GenericResponse";
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The system information.
    /// </summary>
    public class ACSGetSystemInfoResponse
    {
        public const string CommandName = "GetSystemInfoResponse";
        public ACSSystem System { get; set; }
    }

    /// <summary>
    /// One page of alarms and the page count.
    /// </summary>
    public class ACSGetAlarmListResponse
    {
        public const string CommandName = "GetAlarmListResponse";
        public List<ACSAlarm> Alarms { get; set; }
        public int Pages { get; set; }
    }

    /// <summary>
    /// One alarm.
    /// </summary>
    public class ACSGetAlarmResponse
    {
        public const string CommandName = "GetAlarmResponse";
        public ACSAlarm Alarm { get; set; }
    }

    /// <summary>
    /// One page of users and the page count.
    /// </summary>
    public class ACSGetUserListResponse
    {
        public const string CommandName = "GetUserListResponse";
        public List<ACSUser> Users { get; set; }
        public int Pages { get; set; }
    }

    /// <summary>
    /// One user.
    /// </summary>
    public class ACSGetUserResponse
    {
        public const string CommandName = "GetUserResponse";
        public ACSUser User { get; set; }
    }

    /// <summary>
    /// A user's image bytes.
    /// </summary>
    public class ACSGetUserImageResponse
    {
        public const string CommandName = "GetUserImageResponse";
        public byte[] UserImage { get; set; }
    }

    /// <summary>
    /// One page of icons and the page count.
    /// </summary>
    public class ACSGetIconListResponse
    {
        public const string CommandName = "GetIconListResponse";
        public List<ACSIcon> Icons { get; set; }
        public int Pages { get; set; }
    }

    /// <summary>
    /// One icon.
    /// </summary>
    public class ACSGetIconResponse
    {
        public const string CommandName = "GetIconResponse";
        public ACSIcon Icon { get; set; }
    }

    /// <summary>
    /// One page of access points and the page count.
    /// </summary>
    public class ACSGetAccessPointListResponse
    {
        public const string CommandName = "GetAccessPointListResponse";
        public List<ACSAccessPoint> AccessPoints { get; set; }
        public int Pages { get; set; }
    }
}
