/*
 * Wraps an SDK DataObject and exposes its client type, data and id read-only. The raw DataObject
 * stays reachable so VxSdk.DeleteObject can hand it back to the SDK. VxNewDataObject copies the
 * wrapper's fields to build a new object.
 */
using VxSdkNet;

namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxObject
    {
        private DataObject _vxObject;

        public string ClientType
        {
            get
            {
                return _vxObject.ClientType;
            }
        }

        public string Data
        {
            get
            {
                return _vxObject.Data;
            }
        }

        public string Id
        {
            get
            {
                return _vxObject.Id;
            }
        }

        public DataObject DataObject
        {
            get
            {
                return _vxObject;
            }
        }

        public VxObject(DataObject vxObject)
        {
            _vxObject = vxObject;
        }
    }
}
