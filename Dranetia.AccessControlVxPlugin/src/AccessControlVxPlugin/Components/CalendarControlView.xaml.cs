using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Dranetia.Phoenix.Common.Extensions;

namespace Dranetia.AccessControlVxPlugin.Components
{
    public partial class CalendarControlView
    {
        /// <summary>
        /// Raised by Go or Enter after the popup close request; carries the chosen date plus time
        /// converted to UTC.
        /// </summary>
        public event EventHandler<DateTimeEventArgs> SelectDateTime;
        /// <summary>
        /// Raised by Go, Enter, Escape and the close button; the host owns closing the popup.
        /// </summary>
        public event EventHandler CloseCalendarPopup;

        public CalendarControlViewModel ViewModel => DataContext as CalendarControlViewModel;

        /// <summary>
        /// The default is read once when the property is registered, so every instance shares that
        /// one startup time unless a value is set.
        /// </summary>
        public static readonly DependencyProperty DefaultTimestampProperty = DependencyProperty.Register(
            "DefaultTimestamp", typeof (DateTime?), typeof (CalendarControlView), new PropertyMetadata(DateTime.UtcNow));

        public DateTime? DefaultTimestamp
        {
            get => (DateTime?)GetValue(DefaultTimestampProperty);
            set => SetValue(DefaultTimestampProperty, value);
        }

        // For multiple-language abstraction in the plugin
        public static readonly DependencyProperty TitleLabelProperty = DependencyProperty.Register(
            "TitleLabel", typeof (string), typeof(CalendarControlView), new PropertyMetadata("Calendar"));

        public string TitleLabel
        {
            get => (string)GetValue(TitleLabelProperty);
            set => SetValue(TitleLabelProperty, value);
        }

        // For multiple-language abstraction in the plugin
        public static readonly DependencyProperty GoButtonLabelProperty = DependencyProperty.Register(
            "GoButtonLabel", typeof (string), typeof(CalendarControlView), new PropertyMetadata("Go"));

        public string GoButtonLabel
        {
            get => (string)GetValue(GoButtonLabelProperty);
            set => SetValue(GoButtonLabelProperty, value);
        }

        // Use this to decide whether the DateSelector will be visible
        // This does not affect the DateTime; the date is still used when showing the results of this dialog
        public static readonly DependencyProperty DateVisibilityProperty = DependencyProperty.Register(
            "DateVisibility",
            typeof (Visibility),
            typeof (CalendarControlView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility DateVisibility
        {
            get => (Visibility)GetValue(DateVisibilityProperty);
            set => SetValue(DateVisibilityProperty, value);
        }

        // Use this to decide whether the TimeSelector will be visible
        // This does not affect the DateTime; the time is still used when showing the results of this dialog
        public static readonly DependencyProperty TimeVisibilityProperty = DependencyProperty.Register(
            "TimeVisibility",
            typeof(Visibility),
            typeof(CalendarControlView),
            new PropertyMetadata(Visibility.Visible));

        public Visibility TimeVisibility
        {
            get => (Visibility)GetValue(TimeVisibilityProperty);
            set => SetValue(TimeVisibilityProperty, value);
        }

        private readonly DispatcherTimer _dateRangeUpdateTimer;
        private readonly ViewOverCellHelper _viewOverCellHelper;

        public CalendarControlView()
        {
            InitializeComponent();

            Loaded += CalendarControlLoaded;
            Unloaded += CalendarControlUnloaded;

            // Every two seconds the upper limits move forward so "now" stays selectable while the
            // popup is open; it only runs while visible.
            _dateRangeUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _dateRangeUpdateTimer.Tick += (sender, e) =>
            {
                UpdateDateRanges();
            };

            // Runs before any binding, so the view model supplied by the XAML must already exist
            // here or this throws.
            DisplayCurrentDateTime();
            _viewOverCellHelper = new ViewOverCellHelper(this);
        }

        private void CalendarControlLoaded(object sender, RoutedEventArgs e)
        {
            UpdateDateRanges();

            // Check to see if we should default to the current time
            if (ViewModel != null)
            {
                // A timestamp more than five seconds in the future is replaced by the default, so
                // a stale future value never survives loading.
                if (DefaultTimestamp != null && ViewModel.Timestamp > DateTime.Now.AddSeconds(5))
                {
                    ViewModel.Timestamp = DefaultTimestamp.Value;
                }
            }

            // Subscribed on load and removed on unload, so repeated load/unload cycles never stack
            // handlers.
            IsVisibleChanged += CalendarControlIsVisibleChanged;
            // Already visible when loaded, as in an opening popup: no change follows to start the timer.
            if (IsVisible) _dateRangeUpdateTimer.Start();

            if (DateVisibility != Visibility.Visible) FocusOnTimeSelector();
            else FocusOnDateSelector();

            // If user presses [Esc] or [Enter] we need to respond accordingly
            dateSelector.KeyUp += CheckForEnterOrEsc;
            timeSelector.KeyUp += CheckForEnterOrEsc;

            // Set up the "Over Cell" forwarding
            _viewOverCellHelper.Setup();
        }

        private void CalendarControlUnloaded(object sender, RoutedEventArgs e)
        {
            IsVisibleChanged -= CalendarControlIsVisibleChanged;
            dateSelector.KeyUp -= CheckForEnterOrEsc;
            timeSelector.KeyUp -= CheckForEnterOrEsc;
            _dateRangeUpdateTimer.Stop();

            _viewOverCellHelper.Cleanup();
        }

        private void CalendarControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                UpdateDateRanges();

                if (DateVisibility != Visibility.Visible) FocusOnTimeSelector();
                else FocusOnDateSelector();

                _dateRangeUpdateTimer.Start();
            }
            else
            {
                _dateRangeUpdateTimer.Stop();
            }
        }

        /// <summary>
        /// Key presses are marked handled so the up-down controls don't also act on Enter or
        /// Escape.
        /// </summary>
        private void CheckForEnterOrEsc(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Return)
            {
                keyEventArgs.Handled = true;
                GoButtonClick(this, keyEventArgs);
            }
            else if (keyEventArgs.Key == Key.Escape)
            {
                keyEventArgs.Handled = true;
                CloseParentPopup();
            }
        }

        private void CurrentTimeButtonClick(object sender, RoutedEventArgs e)
        {
            DisplayCurrentDateTime();
        }

        /// <summary>
        /// The close request goes out first, then the result; with no SelectDateTime subscriber the
        /// popup just closes.
        /// </summary>
        private void GoButtonClick(object sender, RoutedEventArgs e)
        {
            CloseParentPopup();

            if (SelectDateTime != null)
            {
                // The date comes from Timestamp and the time from TimeOnly, both local; e.g. 3 Mar
                // plus 14:05:00 becomes 3 Mar 14:05 local, then UTC.
                var dateTime = ViewModel.Timestamp.Date.Add(ViewModel.TimeOnly.TimeOfDay).ToUniversalTime();

                SelectDateTime(this, new DateTimeEventArgs(dateTime));
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            CloseParentPopup();
        }

        private void CloseParentPopup()
        {
            if (CloseCalendarPopup != null)
            {
                CloseCalendarPopup(this, new EventArgs());
            }
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Calls the base handler explicitly because this method is wired as an event handler,
            // not an override.
            base.OnPreviewMouseUp(e);

            // Make sure that the mouse events don't get captured by the CalendarItem control
            // which will cause the mouse to "glitch" on the next invocation of click on the date selector
            if (Mouse.Captured is CalendarItem)
            {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// The calendar ends at today but the up-down controls end at the current instant, so the
        /// time cannot pass now on today's date.
        /// </summary>
        private void UpdateDateRanges()
        {
            var minDate = new DateTime(2000, 1, 1);
            var maxDate = DateTime.Now;
            var today = DateTime.Today;

            calendar.DisplayDateStart = minDate;
            calendar.DisplayDateEnd = today;
            dateSelector.Minimum = minDate;
            dateSelector.Maximum = maxDate;
            timeSelector.Minimum = minDate;
            timeSelector.Maximum = maxDate;
        }

        /// <summary>
        /// Limits are refreshed before assigning so the current time is never outside the allowed
        /// range; one reading feeds both fields so date and time match.
        /// </summary>
        private void DisplayCurrentDateTime()
        {
            // need to preserve current reference time when this is created (especially when Go is clicked)
            var timestamp = DateTime.Now;
            UpdateDateRanges();
            ViewModel.Timestamp = timestamp;
            ViewModel.TimeOnly = timestamp;
        }

        private void FocusOnDateSelector()
        {
            // Focus is queued on the dispatcher and also tried directly, since the control may not
            // be visible or focusable yet.
            dateSelector.DispatcherFocus(Dispatcher);
            // Attempt to show the UpDown control in focus
            if (dateSelector.IsVisible && dateSelector.Focusable)
            {
                Keyboard.Focus(dateSelector);
            }
        }

        private void FocusOnTimeSelector()
        {
            // Give the time selector UpDown focus
            timeSelector.DispatcherFocus(Dispatcher);
            if (timeSelector.IsVisible && timeSelector.Focusable)
            {
                Keyboard.Focus(timeSelector);
            }
        }

        private void CurrentTimeButtonIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel.IsCurrentTimeButtonKeyboardFocused = (bool)e.NewValue;
        }

        private void GoButtonIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ViewModel.IsGoButtonKeyboardFocused = (bool)e.NewValue;
        }
    }
}
