/*
 * Wraps an SDK Clip so callers get its time span and a snapshot address. VxSdk.GetSnapShot passes
 * the clip's own start and end to GetSnapshotEndpoint, then fetches the returned URL over HTTP.
 */
using System;
using VxSdkNet;


namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxClip
    {
        private Clip _clip;

        public DateTime StartTime
        {
            get
            {
                return _clip.StartTime;
            }
        }
       
        public DateTime EndTime
        {
            get
            {
                return _clip.EndTime;
            }
        }

        public VxClip(Clip clip)
        {
            _clip = clip;
        }

        /// <summary>
        /// Returns an empty string when no clip is wrapped. Otherwise the SDK builds the address
        /// from a filter whose Offset is fixed at 10.
        /// </summary>
        public string GetSnapshotEndpoint(DateTime startTimeUTC, DateTime endTimeUTC)
        {
            string endPoint = string.Empty;

            if (_clip != null)
            {
                var filter = new SnapshotFilter
                {
                    StartTime = startTimeUTC,
                    EndTime = endTimeUTC,
                    Offset = 10
                };

                endPoint = _clip.GetSnapshotEndpoint(filter);
            }

            return endPoint;
        }
    }
}
