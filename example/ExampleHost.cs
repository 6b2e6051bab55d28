// Example host: plays the host program's part for the plug-in, on Windows.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using Dranetia.AccessControlVxPlugin.PluginAPI;
using Dranetia.Phoenix.PluginHostInterfaces;

namespace ExampleHost
{
    /// <summary>
    /// Creates the plug-in with this host, shows its control in a window and hands it the host services.
    /// </summary>
    public class ExampleHost : IHost, IOCCHost1, IOCCHostSerenity, IOCCHostJoystick, IOCCHostRegisterForDragDrop, IOCCHostGeneral
    {
        /// <summary>
        /// WPF windows need a single-threaded apartment, so Main must run on an STA thread before
        /// it creates the Application and the Window.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The Application is created before the plug-in because this constructor sets
            // Application.Current, which RequestClose calls Shutdown on.
            Application application = new Application();
            Plugin plugin = new Plugin(new ExampleHost());
            Window window = new Window { Title = plugin.Name + " " + plugin.Version, Width = 1400, Height = 800 };
            window.Content = plugin.CreateControl();
            // Runs the plug-in's Shutdown when its window closes; Run then blocks until the
            // application shuts down.
            window.Closed += (sender, e) => plugin.Shutdown();
            application.Run(window);
        }

        public object GetService(Type serviceType)
        {
            // Returns this host for any service type it implements, such as
            // typeof(IOCCHostSerenity), and null for any other type, such as typeof(string).
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public int HostProcessId
        {
            get { return Process.GetCurrentProcess().Id; }
        }

        public void ReportFatalError(string userMessage, string fullExceptionText)
        {
            MessageBox.Show(userMessage + Environment.NewLine + fullExceptionText, "Plug-in error");
        }

        public void RequestClose()
        {
            Application.Current.Shutdown();
        }

        public string GetAuthToken()
        {
            // The token and the base URI come from appSettings in the application's configuration
            // file; a missing key gives null.
            return ConfigurationManager.AppSettings["VmsAuthToken"];
        }

        public string GetBaseURI()
        {
            return ConfigurationManager.AppSettings["VmsBaseUri"];
        }

        public void LaunchContentList(List<LaunchContent> contentList)
        {
            // The foreach casts each item to LaunchDataSource, so the list must hold only that
            // kind; any other LaunchContent throws InvalidCastException.
            foreach (LaunchDataSource content in contentList)
            {
                // A null StartTimeUtc prints as empty text.
                Trace.WriteLine("Open camera " + content.DataSourceId + " at " + content.StartTimeUtc);
            }
        }

        public void InitiateStreams(List<string> cameraList)
        {
            Trace.WriteLine("Start streams " + string.Join(", ", cameraList));
        }

        /// <summary>
        /// This and the methods below accept the host calls and do nothing.
        /// </summary>
        public void RegisterForDragDrop(bool send)
        {
        }

        public void RequestFullScreen()
        {
        }

        public void ReturnFromFullScreen()
        {
        }

        public void RegisterForThumbnailPreference(bool send)
        {
        }

        public void RegisterForOnScreenNotifications(bool send)
        {
        }

        public void StoreCredentials(string credentials)
        {
        }

        public void RegisterForJoystickNotifications(bool send)
        {
        }

        public void SetJoystickLimits(int xMin, int xMax, int yMin, int yMax, int zMin, int zMax, int uMin, int uMax)
        {
        }

        public void EscJoystick()
        {
        }
    }
}
