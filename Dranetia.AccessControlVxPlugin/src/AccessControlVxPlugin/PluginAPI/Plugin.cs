/*
 * Connects the access control viewer to its host as a plug-in. The constructor stores the host in
 * the host manager taken from the shared container and hands that manager a reference to this
 * plug-in. The host then reads the metadata and calls CreateControl. CreateControl merges the
 * shared and plug-in resource dictionaries into the application, hooks exception logging, and
 * builds the main view. Once that view has loaded, it either shows the login dialog or starts
 * background loading. GetPluginState and SetPluginState pass a state string to and from the main
 * view model that the host manager holds, and the reserved and joystick methods are empty.
 */
using GalaSoft.MvvmLight.Messaging;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.Plugin;
using Dranetia.AccessControlVxPlugin.ViewModel;
using Dranetia.AccessControlVxPlugin.View;
using Dranetia.Phoenix.PluginHostInterfaces;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Unity;
using PluginLogger;

namespace Dranetia.AccessControlVxPlugin.PluginAPI
{
    public class Plugin : PluginBase, IOCCPlugin1, IOCCPluginReserved, IOCCPluginJoystick
    {
        /// <summary>
        /// Comes from the shared container. CreateControl and Shutdown cast it to
        /// IOCCHostRegisterForDragDrop and IHost, so the resolved object has to implement both of
        /// those as well.
        /// </summary>
        private readonly IPluginHostManager _pluginHostManager;
        private readonly PluginLog _logger;

        public Plugin(IHost host)
            : base()
        {
            Trace.WriteLine("[ACSPLUGIN] Plugin Constructor called");
            // Every exception in the steps below is traced and swallowed, so the host still
            // receives a plug-in object, which may then hold a null manager or a null logger.
            try
            {
                // First we need the pluginHostManager !
                try
                {
                    // This has its own handler so that a failure here is traced and construction
                    // still goes on to resolve the logger.
                    _pluginHostManager = ViewModelLocator.Container.Resolve<IPluginHostManager>();
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("Exception locating pluginHostManager " + exception.Message);
                }
                

                if (null != _pluginHostManager)
                {
                    // Gives the manager a reference back to this plug-in instance.
                    _pluginHostManager.EVPlugin = this;
                }
                else
                {
                    Trace.WriteLine("Could not resolve PluginHostManager");
                }

                // This sits outside the inner try, so a failure here jumps straight to the outer
                // handler and skips the host assignment below.
                _logger = ViewModelLocator.Container.Resolve<PluginLog>();                

                // If the manager could not be resolved, the assignment below throws, and the outer
                // handler only traces the message.
                if (host != null)
                {
                    // NOTE: We don't want to initialize anything because we need this to run quickly.
                    _pluginHostManager.TheHost = host;
                    _logger.TraceInformation("");
                    _logger.TraceInformation(">>> Plugin.Plugin(IHost is valid) - Running as a Plug-in in the Ops Center");
                }                
                else
                {
                    _logger.TraceInformation("");
                    _logger.TraceError(">>> Plugin.Plugin(IHost is null) - Something isn't right. IHost should not be null");
                }
            }
            catch (Exception ex)
            {                
                Trace.WriteLine("[ACSPLUGIN] Exception in Plugin constructor: " + ex.Message);
            }
        }

        private void SetGlobalResources()
        {
            // ResourceDictionary.Add throws when the key is already present, so "Locator" must not
            // exist in the application resources before this runs.
            Application.Current.Resources.Add("Locator", new ViewModelLocator());
            
            // WPF searches merged dictionaries from the last added to the first, so a later entry
            // wins on any duplicate key. The shared themes repeated at the end of this list
            // therefore take precedence over the plug-in's own styles.
            AddResourceDictionaries(
            // UXG Library
            "/Dranetia.Phoenix.Common;component/Resources/Converters.xaml",
            "/Dranetia.Phoenix.Shared;component/Resources/Converters.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/UXGGlobalStyles.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/Images.xaml",            
            "/Dranetia.Phoenix.Common;component/Resources/HoverImageButtonTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/DateTimePickersTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/UXGControlsRegularTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/UXGControlsHighVisibilityTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/DeprecatedStyles.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/CommonStyles.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/WindowTheme.xaml",            
            "/Dranetia.Phoenix.Common;component/Resources/MenuItem.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/HoverImageToggleButtonTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Playback/Scrubber/View/PlaybackScrubberTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/ProgressSpinnerTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/CellLoadingSpinnerTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Dialogs/DialogWindowContentTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/GlobalScrollBarStyle.xaml",
            "/Dranetia.Phoenix.Common;component/Resources/TabControlTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/Buttons/DropDownButtonTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/CustomTabControl/CustomTabControlStyles.xaml",
            "/Dranetia.Phoenix.Common;component/Components/ComboBoxes/FilterSelectorBoxTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/NumericUpDownTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/UXGWindowTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/ComboBoxes/MultiSelectFilterBoxTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Components/TagSelector/TagSelectorTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/Generic.xaml",

            // Access Control Plugin
            "Resources/Colors.xaml",
            "Resources/Images.xaml",
            "Resources/MoreImages.xaml",
            "Resources/ButtonStyles.xaml",
            "Resources/PopupButtonStyles.xaml",
            "Resources/JumpToCalendarStyles.xaml",
            "Resources/JumpToDateTimeUpDownStyles.xaml",
            "Resources/ComboStyle.xaml",
            "Resources/ComboBoxStyle.xaml",
            "SelectBox/SelectBoxStyle.xaml",
            "Resources/Styles.xaml",
            "/Dranetia.Phoenix.Common;component/Components/ComboBoxes/FilterSelectorBoxTheme.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/Generic.xaml",
            "/Dranetia.Phoenix.Common;component/Themes/UXGApplyRegularTheme.xaml"
            );
        }

        /// <summary>
        /// Each URI becomes its own merged dictionary. For example, "Resources/Colors.xaml" has no
        /// leading slash, so it becomes
        /// "/Dranetia.AccessControlVxPlugin;component/Resources/Colors.xaml", while a path that
        /// starts with "/" is used unchanged.
        /// </summary>
        private void AddResourceDictionaries(params string[] uris)
        {
            foreach (var uri in uris)
            {
                var resources = new ResourceDictionary
                {
                    // The plug-in's own dictionaries are named relative to its assembly, not the host's.
                    Source = new Uri(uri.StartsWith("/") ? uri : "/Dranetia.AccessControlVxPlugin;component/" + uri, UriKind.Relative)
                };
                // These are merged into the application-level resources, so their styles can reach
                // every element in the host application, not only this plug-in's views. Setting
                // Source above loads the XAML right away, so a bad path throws before this line.
                Application.Current.Resources.MergedDictionaries.Add(resources);
            }
        }

        /// <summary>
        /// The resources are merged before MainView is built so that the resource references in the
        /// view can resolve while it is created. Loading is deferred to the Loaded event, which
        /// fires only once the view is in the visual tree.
        /// </summary>
        public override System.Windows.FrameworkElement CreateControl()
        {
            SetGlobalResources();

            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);
            // This handler is attached to Application.Current, which belongs to the host. It
            // therefore sees every unhandled exception on that dispatcher, not only those coming
            // from this plug-in's code.
            Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(CurrentDispatcherUnhandledException);

            MainView mainView = new MainView();

            ((IOCCHostRegisterForDragDrop)_pluginHostManager).RegisterForDragDrop(true);
            
            mainView.Loaded += MainViewLoaded;

            return mainView;			
        }

        /// <summary>
        /// The sender is cast to MainView, so this handler must only be attached to that view. WPF
        /// can raise Loaded again if the view is removed from the tree and added back, and each
        /// time the token check runs again.
        /// </summary>
        public void MainViewLoaded(object sender, RoutedEventArgs e)
        {
            // Without a token from the host the login dialog asks for a user and starts the loading.
            if (string.IsNullOrEmpty(_pluginHostManager.GetAuthToken()))
            {
                ((MainView)sender).loginDialog.Show();
                return;
            }
            _pluginHostManager.StartBackgroundLoading();
        }

        public override string Description
        {			
            get 
            {
                Trace.WriteLine("[ACSPLUGIN] Description read from plugin: VideoXpert Access Control System Viewer Plug-in.");
                return "VideoXpert Access Control System Viewer Plug-in.";			
            }
        }

        public override string GetPluginKey()
        {
            Trace.WriteLine("[ACSPLUGIN] PluginKey read from plugin");
            
            return "YOUR_PLUGIN_KEY";            
        }
        
        public override bool IsOverlay
        {
            get { return false; }
        }

        public override string Name
        {
            get { return "Access Control System Viewer"; }
        }

        public override string PluginID
        {
            get 
            {
                Trace.WriteLine("[ACSPLUGIN] PluginID read from plugin: 0");
                return PluginConstants.PluginId; 
            }
        }        

        /// <summary>
        /// Closing is delegated to the host manager through its IHost interface; nothing in this
        /// class is torn down here.
        /// </summary>
        public override void Shutdown()
        {
            ((IHost)_pluginHostManager).RequestClose();
        }

        public override string Version
        {
            get { return PluginConstants.PluginVersion; }
        }

        /// <summary>
        /// Only the message and one stack trace are logged. When an inner exception exists, its
        /// stack trace replaces the outer one, since the outer trace often shows only where the
        /// exception was rethrown.
        /// </summary>
        private void CurrentDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Prevent default unhandled exception processing
            e.Handled = true;
            _logger.TraceInformation("AccessControlVxPluginUnhandledException caught :" + e.Exception.Message);
            string stackTrace = e.Exception.StackTrace;
            if(null != e.Exception.InnerException)
            {
                stackTrace = e.Exception.InnerException.StackTrace;
            }
            _logger.TraceInformation("AccessControlVxPluginUnhandledException StackTrace :" + stackTrace);
        }

        /// <summary>
        /// An exception reaching this event cannot be marked handled, so this only records the
        /// message and stack trace before the process ends.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            _logger.TraceInformation("AccessControlVxPluginUnhandledException caught : " + ex.Message);
            _logger.TraceInformation("AccessControlVxPluginUnhandledException StackTrace : " + ex.StackTrace);
        }

        // IOCCPlugin1 implementation
        public string GetPluginState()
        {
            _logger.TraceInformation("GetPluginState() called");
           
            // Returns an empty string when either the manager or its main view model is missing,
            // so the host always gets a non-null state.
            return _pluginHostManager?.TheMainViewModel != null
                ? _pluginHostManager.TheMainViewModel.GetPluginState()
                : string.Empty;            
        }

        public void SetPluginState(string pluginState)
        {
            _logger.TraceInformation("SetPluginState() called");
            
            // The view model is created lazily when the host restores state before the view
            // exists, so the state can still be applied.
            if (_pluginHostManager.TheMainViewModel == null)
            {
                _pluginHostManager.TheMainViewModel = ViewModelLocator.Container.Resolve<MainViewModel>();
            }

            // The else branch covers a container that hands back no view model; the state is then
            // dropped and only an error is logged.
            if (_pluginHostManager?.TheMainViewModel != null)
            {
                _pluginHostManager.TheMainViewModel.ApplyPluginState(pluginState);               
            }
            else
            {
                _logger.TraceError("Error: Problem Setting Plugin State. Skipping...");
            }           
        }

        // IOCCPluginReserved
        // Dranetia Specific API
        public void Login(string credentials)
        {

        }

        public void Logout()
        {

        }

        public void OnCameraOnScreeen(string cameraId, bool onScreen)
        {
        }

        public void OnThumbnailPreferenceNotification(bool show)
        {
        }

        /// <summary>
        /// Tells the host that this plug-in takes no credentials, which fits the empty Login and
        /// Logout above.
        /// </summary>
        public bool RequiresCredentials
        {
            get { return false; }
        }

        public void OnJoystickNotification(int X, int Y, int Z, int U)
        {
            // just ignore
        }

        public void ReservedSetDataSource(string dataSourceID, string number)
        {
        }
    }
}
