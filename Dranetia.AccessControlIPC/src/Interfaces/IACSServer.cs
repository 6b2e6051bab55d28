/*
 * Declares the calls an access control server answers. Each takes plain ids or values and returns
 * an ACSTypes object, a bool or raw image bytes. The list calls take no page number, unlike the
 * list commands, which carry one.
 */
using System.Collections.Generic;
using Dranetia.AccessControlIPC.ACSTypes;

namespace Dranetia.AccessControlIPC.Interfaces
{
    /// <summary>
    /// The calls an access control server answers.
    /// </summary>
    public interface IACSServer
    {
        ACSSystem GetSystem();
        bool SetSystemStatus(ACSSystemStatus status);
        List<ACSAlarm> GetAlarmList();
        ACSAlarm GetAlarm(string Id);
        bool AckAlarm(string alarmId);
        bool SetAlarmState(string alarmId, ACSAlarmState state);
        List<ACSUser> GetUserList();
        ACSUser GetUser(string Id);
        byte[] GetUserImage(string userId);
        List<ACSIcon> GetIconList();
        ACSIcon GetIcon(string Id);
        List<ACSAccessPoint> GetAccessPointList();
        /// <summary>
        /// Takes the whole access point rather than an id and a status.
        /// </summary>
        bool SetAccessPointState(ACSAccessPoint condition);
    }
}
