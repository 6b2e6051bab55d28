// Stand-in for the host program's plug-in interfaces (Dranetia.Phoenix.PluginHostInterfaces). It holds only
// the members the plug-in implements or calls; the real host program hands in its own implementations.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Dranetia.Phoenix.PluginHostInterfaces
{
    /// <summary>
    /// The host a plug-in runs in. Host services are asked for through GetService.
    /// </summary>
    public interface IHost
    {
        void ReportFatalError(string userMessage, string fullExceptionText);
        int HostProcessId { get; }
        object GetService(Type serviceType);
        void RequestClose();
    }

    /// <summary>
    /// The base of every plug-in the host loads.
    /// </summary>
    public abstract class PluginBase
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Version { get; }
        public abstract string PluginID { get; }
        public abstract bool IsOverlay { get; }
        public abstract string GetPluginKey();
        public abstract FrameworkElement CreateControl();
        public abstract void Shutdown();
    }

    /// <summary>
    /// Plug-in state the host saves and restores.
    /// </summary>
    public interface IOCCPlugin1
    {
        string GetPluginState();
        void SetPluginState(string pluginState);
    }

    /// <summary>
    /// Reserved plug-in callbacks.
    /// </summary>
    public interface IOCCPluginReserved
    {
        void Login(string credentials);
        void Logout();
        void OnCameraOnScreeen(string cameraId, bool onScreen);
        void OnThumbnailPreferenceNotification(bool show);
        bool RequiresCredentials { get; }
        void ReservedSetDataSource(string dataSourceID, string number);
    }

    /// <summary>
    /// Joystick notifications to a plug-in.
    /// </summary>
    public interface IOCCPluginJoystick
    {
        void OnJoystickNotification(int X, int Y, int Z, int U);
    }

    /// <summary>
    /// General host calls.
    /// </summary>
    public interface IOCCHost1
    {
        void RequestFullScreen();
        void ReturnFromFullScreen();
        void InitiateStreams(List<string> cameraList);
        void RegisterForThumbnailPreference(bool send);
        void RegisterForOnScreenNotifications(bool send);
        void StoreCredentials(string credentials);
    }

    /// <summary>
    /// Host joystick calls.
    /// </summary>
    public interface IOCCHostJoystick
    {
        void RegisterForJoystickNotifications(bool send);
        void SetJoystickLimits(int xMin, int xMax, int yMin, int yMax, int zMin, int zMax, int uMin, int uMax);
        void EscJoystick();
    }

    /// <summary>
    /// The VMS sign-in the host holds: its token and base URI.
    /// </summary>
    public interface IOCCHostSerenity
    {
        string GetAuthToken();
        string GetBaseURI();
    }

    /// <summary>
    /// Lets a plug-in drag content to the host.
    /// </summary>
    public interface IOCCHostRegisterForDragDrop
    {
        void RegisterForDragDrop(bool send);
    }

    /// <summary>
    /// Opens content (e.g. cameras) in the host.
    /// </summary>
    public interface IOCCHostGeneral
    {
        void LaunchContentList(List<LaunchContent> contentList);
    }

    /// <summary>
    /// Content the host can open.
    /// </summary>
    public class LaunchContent
    {
    }

    /// <summary>
    /// A data source (camera) to open, playing from a time, optionally looping.
    /// </summary>
    public class LaunchDataSource : LaunchContent
    {
        public string DataSourceId { get; set; }
        public DateTime? StartTimeUtc { get; set; }
        public bool IsPlaying { get; set; }
        public TimeSpan? LoopDuration { get; set; }
    }

    /// <summary>
    /// A system the host is connected to.
    /// </summary>
    public class SystemInfo
    {
    }

    /// <summary>
    /// Asks the host for one of its services.
    /// </summary>
    public static class ServiceProviderUtil
    {
        public static T GetService<T>(IHost host) where T : class
        {
            return host?.GetService(typeof(T)) as T;
        }
    }
}
