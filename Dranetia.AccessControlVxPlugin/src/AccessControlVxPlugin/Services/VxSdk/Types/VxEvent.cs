/*
 * A read-only wrapper over an SDK Event. Each property reads the wrapped event on every access, so
 * it reflects that object's state when read. VxSdk creates these for queried events and for
 * subscribed ones. Acknowledge and Silence run the blocking SDK calls on the thread pool and
 * reduce the SDK result code to a bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VxSdkNet;
using static VxSdkNet.Results;

namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxEvent
    {
        /// <summary>
        /// Never null-checked. A wrapper built from null throws NullReferenceException on any
        /// property or method.
        /// </summary>
        private Event _vxEvent;

        public AckState AckState
        {
            get
            {
                return _vxEvent.AckState;
            }
        }

        public DateTime AckTime
        {
            get
            {
                return _vxEvent.AckTime;
            }
        }

        public string AckUserName
        {
            get
            {
                return _vxEvent.AckUserName;
            }
        }

        public bool ShouldAudiblyNotify
        {
            get
            {
                return _vxEvent.ShouldAudiblyNotify;
            }
        }

        public string GeneratorDeviceId
        {
            get
            {
                return _vxEvent.GeneratorDeviceId;
            }
        }

        public int Severity
        {
            get
            {
                return _vxEvent.Severity;
            }
        }

        public string SituationType
        {
            get
            {
                return _vxEvent.SituationType;
            }
        }

        public string SourceDeviceId
        {
            get
            {
                return _vxEvent.SourceDeviceId;
            }
        }

        public string SourceDeviceName
        {
            get
            {
                return _vxEvent.SourceDeviceName;
            }
        }

        public string SourceUserName
        {
            get
            {
                return _vxEvent.SourceUserName;
            }
        }

        public int Wakeup
        {
            get
            {
                return _vxEvent.Wakeup;
            }
        }

        public List<KeyValuePair<string, string>> Properties
        {
            get
            {
                return _vxEvent.Properties;
            }
        }

        public string Id
        {
            get
            {
                return _vxEvent.Id;
            }
        }

        public DateTime Time
        {
            get
            {
                return _vxEvent.Time;
            }
        }

        public VxEvent(Event vxEvent)
        {
            _vxEvent = vxEvent;
        }

        /// <summary>
        /// Returns true only for ResultSuccess. Every other result code gives false, so callers
        /// cannot tell different failure codes apart.
        /// </summary>
        public async Task<bool> Acknowledge()
        {
            var success = false;

            if (await Task.Run(() => _vxEvent.Acknowledge()) == Results.Value.ResultSuccess)
            {
                success = true;
            }

            return success;
        }

        /// <summary>
        /// seconds is passed to the SDK unchanged, with no range check here. The result is true for
        /// ResultSuccess and false for any other code.
        /// </summary>
        public async Task<bool> Silence(int seconds)
        {
            var success = false;

            if (await Task.Run(() => _vxEvent.Silence(seconds)) == Results.Value.ResultSuccess)
            {
                success = true;
            }

            return success;
        }
    }
}
