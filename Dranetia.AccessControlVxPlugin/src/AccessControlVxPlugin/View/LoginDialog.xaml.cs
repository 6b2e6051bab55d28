/*
 * Shows a sign-in box for the plugin host. On OK it builds a base URL from NetworkSettings, stores
 * it with the typed credentials on the shared IPluginHostManager, and starts background loading.
 * The sign-in counts as accepted only when the shared IVxSdk then reports a connection. Cancel
 * hides the box and starts loading without storing credentials. A lock and the _loggingIn flag
 * guard against overlapping OK clicks, and _loggedIn decides whether the box is hidden.
 */
using Unity;
using Dranetia.AccessControlVxPlugin.Managers;
using Dranetia.AccessControlVxPlugin.Services.VxSdk;
using Dranetia.AccessControlVxPlugin.Utilities;
using Dranetia.AccessControlVxPlugin.ViewModel;
using PluginLogger;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dranetia.AccessControlVxPlugin.View
{
    public partial class LoginDialog : UserControl
    {
        private PluginLog _logger;
        private IPluginHostManager _pluginHostManager;
        /// <summary>
        /// Lock object shared by OK clicks on this dialog instance.
        /// </summary>
        private object loginLock = new object();
        private bool _loggingIn;
        private bool _loggedIn;
        /// <summary>
        /// Static, so the count of OK clicks runs across all dialog instances in the process; it is
        /// only logged, together with the process id.
        /// </summary>
        private static int _loginCalls;

        public LoginDialog()
        {
            InitializeComponent();

            _pluginHostManager = ViewModelLocator.Container.Resolve<IPluginHostManager>();

            _logger = ViewModelLocator.Container.Resolve<PluginLog>();
            _logger.TraceInformation($"LoginDialog Initialized");
        }

        public void Show()
        {
            LoginBox.Visibility = Visibility.Visible;
        }

        private void Hide()
        {
            LoginBox.Visibility = Visibility.Hidden;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Make sure only one thread logs in at a time.
            lock (loginLock)
            {
                int id = Process.GetCurrentProcess().Id;
                _logger.TraceInformation($"LoginDialog OkButton_Click {_loginCalls}  {id}");
                _loginCalls++;
                // A click that arrives while _loggingIn is set returns without starting another
                // attempt; the counter has already been incremented and logged.
                if (_loggingIn)
                    return;
                _loggingIn = true; // Make sure no other attempts to login.
                try
                {
                    this.Cursor = Cursors.Wait;

                    // Address, port and the SSL choice come from NetworkSettings; only the user
                    // name and password come from the box.
                    var settings = new NetworkSettings();
                    AttemptLogin(settings.CoreAddress,
                        usernameTextBox.Text,
                        passwordTextBox.Password,
                        settings.CorePort,
                        settings.CoreUseSSL);
                }
                catch (Exception ex)
                {
                    _logger.TraceInformation(ex.Message);
                }
                finally
                {
                    // _loggedIn is set only after a sign-in that the VMS accepted, so the box stays
                    // open after a refused one.
                    if (_loggedIn)
                        Hide();
                    _loggingIn = false; // other login attempts allowed.
                }
            }
        }
        
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts loading with whatever BaseURIStore, UserName and PassWord the host manager
            // already holds.
            Hide();
            _pluginHostManager.StartBackgroundLoading();
        }

        /// <summary>
        /// Stores the address and credentials on the host manager and starts the loading, which
        /// signs in first. The box hides only when the VMS accepted the sign-in.
        /// </summary>
        private async Task AttemptLogin(string address, string username, string password, int port, bool useSSL)
        {
            _logger.TraceInformation($"AttemptLogin {address}  {username}");
            Exception ex = null;

            try
            {
                // The scheme is https when useSSL is set and http otherwise, followed by the
                // address and the port joined by a colon.
                var urlString = "";
                if (useSSL)
                {
                    urlString = string.Format("https://{0}:{1}", address, port);
                }
                else
                {
                    urlString = string.Format("http://{0}:{1}", address, port);
                }

                _pluginHostManager.BaseURIStore = urlString;
                _pluginHostManager.UserName = username;
                _pluginHostManager.PassWord = password;

                await _pluginHostManager.StartBackgroundLoading();
                // Loading finishing is not proof of sign-in; the shared SDK's IsConnected decides.
                // A refusal is thrown so it takes the same error path as any other failure.
                if (!ViewModelLocator.Container.Resolve<IVxSdk>().IsConnected)
                {
                    throw new UnauthorizedAccessException("The VMS refused the user name or password.");
                }
                _logger.TraceInformation($"Login successful.");
                _loggedIn = true;
                // Hide runs through the application dispatcher so the visibility change happens on
                // the UI thread.
                Application.Current.Dispatcher.Invoke(Hide);
            }
            catch (Exception exc)
            {
                ex = exc;
            }

            // Any failure is logged. Then, on the UI thread, the wait cursor is cleared, a generic
            // message is shown and focus returns to the password box for a retry.
            if (ex != null)
            {
                _logger.TraceError("Error Logging In: " + ex.Message);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Cursor = null;
                    MessageBox.Show("Unable to validate username and password.", "Error");
                    passwordTextBox.Focus();
                });
            }
        }
    }
}
