/*
 * A WPF message box window shows a title, a message and an accept button, plus a reject button
 * only when reject text is given, and records in UserClickedButton which button closed it. With
 * autoClose set, loading the window starts a three-second timer whose tick closes it. Every close
 * path in this class goes through CloseWindow, which runs the close on the UI thread because the
 * timer ticks on a thread-pool thread.
 */
using System;
using System.Windows;
using Timer = System.Timers.Timer;

namespace Dranetia.AccessControlSystem.Installer.ClientBootstrapperUI.Utilities
{
    /// <summary>
    /// Interaction logic for MessageBoxDialog.xaml
    /// </summary>
    public partial class MessageBoxDialog
    {
        #region Private Members
        /// <summary>
        /// Stays None when the window closes by the timer or in any way other than the two buttons.
        /// </summary>
        private ButtonClicked _userClickedButton;
        private Timer _autoCloseTimer;
        #endregion

        #region Properties
        public ButtonClicked UserClickedButton
        {
            get
            {
                return _userClickedButton;
            }
            set
            {
                _userClickedButton = value;
            }
        }
        #endregion

        #region Constructor(s)
        public MessageBoxDialog()
        {
            InitializeComponent();
        }

        public MessageBoxDialog(string messageTitle, string messageContent, string buttonAcceptText, bool autoClose, string buttonRejectText = "")
        {
            InitializeComponent();

            if (autoClose)
            {
                // The timer is created on Loaded, not here, so the three seconds count from when
                // the window loads rather than from construction.
                Loaded += OnCustomMessageBoxLoad;
            }

            txtTitle.Text = messageTitle;
            txtContent.Text = messageContent;
            btnAccept.Content = buttonAcceptText;

            // Null or empty reject text collapses the button, which leaves a single accept button
            // and frees its layout space.
            if (string.IsNullOrEmpty(buttonRejectText))
            {
                btnReject.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnReject.Content = buttonRejectText;
            }
        }
        #endregion

        #region *** Private Methods ***
        private void OnCustomMessageBoxLoad(object sender, RoutedEventArgs e)
        {
            // Interval is in milliseconds, and AutoReset keeps its default of true, so ticks
            // repeat until the handler is unhooked or the timer is disposed.
            _autoCloseTimer = new Timer { Interval = 3000 };
            _autoCloseTimer.Elapsed += AutoCloseTimerElapsed;
            _autoCloseTimer.Start();
            // However the window closes, the timer goes with it.
            Closed += delegate { _autoCloseTimer.Dispose(); };
        }


        private void AutoCloseTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            CloseWindow();
        }

        private void OnButtonAcceptClick(object sender, RoutedEventArgs e)
        {
            UserClickedButton = ButtonClicked.ButtonAccept;
            CloseWindow();
        }

        private void OnButtonRejectClick(object sender, RoutedEventArgs e)
        {
            UserClickedButton = ButtonClicked.ButtonReject;
            CloseWindow();
        }

        private void CloseWindow()
        {

            // Invoke blocks the calling thread until the delegate has run on the window's
            // dispatcher thread.
            Dispatcher.Invoke(new Action(delegate
            {
                // If the timer is running, then unbind 
                if (_autoCloseTimer != null)
                {
                    // Unhooking stops a later tick from calling Close again on a window that is
                    // already closed; the timer is disposed once the window has closed.
                    _autoCloseTimer.Elapsed -= AutoCloseTimerElapsed;
                }

                Close();
            }));
        }


        /// <summary>
        /// None comes first, so it is the value an unset field holds.
        /// </summary>
        public enum ButtonClicked
        {
            None,
            ButtonAccept,
            ButtonReject,
        }
        #endregion
    }
}
