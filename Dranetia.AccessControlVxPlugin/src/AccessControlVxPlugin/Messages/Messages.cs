using Dranetia.AccessControlIPC.ACSTypes;
using Dranetia.AccessControlVxPlugin.Utilities;

namespace Dranetia.AccessControlVxPlugin.Messages
{
    /// <summary>
    /// Asks for the access control alarm named by the event's alarm_id to be acknowledged.
    /// </summary>
    public class AccessControlEventAcknowledgeMessage
    {
        public SerEventDevice EventDevice { get; set; }
    }

    /// <summary>
    /// Asks for an access point to be set to the status it carries.
    /// </summary>
    public class AccessPointStateChangeMessage
    {
        public ACSAccessPoint AccessPoint { get; set; }
    }

    /// <summary>
    /// Asks for the access control user's photo to be put on the event.
    /// </summary>
    public class UserImageMessage
    {
        public string UserId { get; set; }
        public SerEventDevice EventObject { get; set; }
    }

    /// <summary>
    /// Tells the view model that the saved configuration changed.
    /// </summary>
    public class UpdateUIMessage
    {
    }

    /// <summary>
    /// Asks the view model to select an event automatically.
    /// </summary>
    public class AutoSelectEventMessage
    {
    }
}
