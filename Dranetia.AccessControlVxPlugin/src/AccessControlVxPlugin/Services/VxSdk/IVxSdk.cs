using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Dranetia.AccessControlVxPlugin.Services.VxSdk.Types;
using VxSdkNet;

namespace Dranetia.AccessControlVxPlugin.Services.VxSdk
{
    /// <summary>
    /// The VMS calls the plug-in makes, wrapped around the VMS SDK.
    /// </summary>
    public interface IVxSdk
    {
        bool IsConnected { get; }

        Task Login(VxEndpoint endpoint);

        Task<bool> SubscribeToEventsByType(Action<VxEvent> handler, IEnumerable<VxSituation> situations);

        Task<IEnumerable<VxEvent>> GetEvents(Dictionary<Filters.Value, string> filter);

        Task<IEnumerable<VxObject>> GetObjects();

        Task<bool> SaveObject(VxNewDataObject newVxObject);

        Task<VxSituation> GetSituation(string type);

        Task<IEnumerable<VxSituation>> GetSituations();

        Task<IEnumerable<VxUser>> GetUsers();

        Task<VxDataSource> GetDataSourceById(string id);
    }

    /// <summary>
    /// The snapshot call, kept out of IVxSdk so that the interface names no WPF type and the VMS calls
    /// load where WPF does not.
    /// </summary>
    public static class VxSdkSnapshot
    {
        public static Task<BitmapSource> GetSnapShot(this IVxSdk sdk, VxClip clip)
        {
            return ((VxSdk)sdk).GetSnapShot(clip);
        }
    }
}
