/*
 * Plain data for a new SDK data object; VxSdk.SaveObject copies these three fields into a
 * NewDataObject.
 */
namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxNewDataObject
    {
        public string ClientType { get; set; }
        public string Data { get; set; }
        public bool IsPrivate { get; set; }

        public VxNewDataObject()
        {

        }

        /// <summary>
        /// Copies ClientType and Data from an existing object and always marks the copy private,
        /// whatever the source was.
        /// </summary>
        public VxNewDataObject(VxObject vxObject)
        {
            ClientType = vxObject.ClientType;
            Data = vxObject.Data;
            IsPrivate = true;
        }

    }
}
