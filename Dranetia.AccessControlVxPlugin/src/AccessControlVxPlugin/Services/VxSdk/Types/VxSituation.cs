/*
 * A read-only wrapper over an SDK Situation. VxSdk matches these against its cached situations by
 * Type alone, so when subscribing, wrappers with equal Type select the same situation.
 */
using VxSdkNet;

namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxSituation
    {
        private Situation _situation;

        public string Type
        {
            get
            {
                return _situation.Type;
            }
        }
        public bool ShouldNotify
        {
            get
            {
                return _situation.ShouldNotify;
            }
        }
        public int AutoAcknowledge
        {
            get
            {
                return _situation.AutoAcknowledge;
            }
        }

        public VxSituation(Situation situation)
        {
            _situation = situation;
        }
    }
}
