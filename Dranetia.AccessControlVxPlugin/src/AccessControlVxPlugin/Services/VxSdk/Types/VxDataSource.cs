/*
 * Wraps an SDK DataSource. It turns a local time range into the SDK's time filter and lists the
 * source's recorded clips as VxClip objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using VxSdkNet;
using static VxSdkNet.Filters;


namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxDataSource
    {
        private readonly DataSource _dataSource;

        public StreamType Type
        {
            get
            {
                return _dataSource.Type;
            }
        }

        public VxDataSource(DataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public async Task<IEnumerable<VxClip>> GetClipsByTimeRange(DateTime start, DateTime end)
        {
            Trace.WriteLine("Get Clips " + start.ToString() + "   " + end.ToString());

            var timeFilter = new Dictionary<Filters.Value, string>();

            // ToUniversalTime treats an Unspecified time as local. A value that is 14:05:09.12 in
            // UTC is written ending in T14:05:09.120Z, where the T and the Z are literals.
            timeFilter.Add(Filters.Value.TimeFilterStart, start.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
            timeFilter.Add(Filters.Value.TimeFilterEnd, end.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));


            // GetClips blocks, so it runs on the thread pool. Select is lazy, so each enumeration
            // of the result creates new VxClip wrappers.
            return (await Task.Run(() => _dataSource.GetClips(timeFilter))).Select(vxc => new VxClip(vxc));
        }
    }
}
