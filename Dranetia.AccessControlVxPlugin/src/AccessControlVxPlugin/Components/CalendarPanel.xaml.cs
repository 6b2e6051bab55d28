/*
 * Keeps a UTC Value between MinValue and MaxValue and mirrors it into a CalendarPanelModel that
 * holds separate date and time parts. Value flows to the model through ValuePropertyChanged and
 * UpdateModelUsingValue. Model edits flow back through ModelPropertyChanged and
 * UpdateValueUsingModel, but only while the control is loaded. Two flags stop the two directions
 * from feeding each other: one mutes model notifications while the model is being written, and one
 * keeps DisplayDate unchanged while a DatePart edit is written back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Dranetia.Phoenix.Common.Extensions;

namespace Dranetia.AccessControlVxPlugin.Components
{
    /// <summary>
    /// Provides a date/time picker control combining a calendar and time picker control.
    /// </summary>
    public partial class CalendarPanel
    {
        #region Fields

        /// <summary>
        /// DateTime(1900, 01, 01) has Unspecified kind, which ToUniversalTime treats as local time,
        /// so the default minimum is local midnight of that day expressed in UTC with Utc kind.
        /// </summary>
        private static readonly DateTime _defaultMinValue = new DateTime(1900, 01, 01).ToUniversalTime();
        private readonly CalendarPanelModel _model = new CalendarPanelModel();
        private bool _updateModelDisplayDate = true;
        private bool _ignoreModelPropertyChanges;

        #endregion

        #region Properties

        public CalendarPanelModel Model => _model;

        /// <summary>
        /// Represents the current value of the control (a UTC DateTime, maximum value <= <see cref="MaxValue"/>, minimum value >= <see cref="MinValue"/>).
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime), typeof(CalendarPanel),
            new FrameworkPropertyMetadata(DateTime.UtcNow, ValuePropertyChanged));

        /// <summary>
        /// Runs for every effective change of Value, including SetValue calls that bypass the CLR
        /// setter, such as bindings. An out-of-range value is replaced through the setter, which
        /// raises this callback again with the clamped value, and only an in-range value reaches
        /// UpdateModelUsingValue. Example: with MaxValue 10:00 UTC, a bound 11:00 becomes 10:00,
        /// and that second pass updates the model.
        /// </summary>
        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is DateTime)
            {
                if (d is CalendarPanel panel)
                {
                    var value = (DateTime)e.NewValue;
                    if (value > panel.MaxValue) panel.Value = panel.MaxValue;
                    else if (value < panel.MinValue) panel.Value = panel.MinValue;
                    else panel.UpdateModelUsingValue();
                }
            }
        }

        public DateTime Value
        {
            get => (DateTime)GetValue(ValueProperty);
            set
            {
                // make sure it is a UTC date...
                var utcValue = value;
                utcValue.ThrowIfNotUtc();

                // make sure it doesn't exceed the max/min date (if specified)...
                if (utcValue > MaxValue) utcValue = MaxValue;
                else if (utcValue < MinValue) utcValue = MinValue;

                // Clamping happens both here and in ValuePropertyChanged, so the CLR setter and
                // direct SetValue calls both end inside the range.
                SetValue(ValueProperty, utcValue);
            }
        }

        /// <summary>
        /// Represents the maximum value of the control (a UTC DateTime).
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(DateTime), typeof(CalendarPanel),
            new FrameworkPropertyMetadata(DateTime.MaxValue.ToUniversalTime(), MaxValuePropertyChanged));

        /// <summary>
        /// Writes Value with SetValue, so ValuePropertyChanged then runs with the new maximum and
        /// pushes it into the model.
        /// </summary>
        private static void MaxValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dateTime = (DateTime)e.NewValue;
            dateTime.ThrowIfNotUtc();
            // A lowered maximum brings the value down with it.
            var panel = (CalendarPanel)d;
            if (panel.Value > dateTime) panel.SetValue(ValueProperty, dateTime);
        }

        public DateTime MaxValue
        {
            get => (DateTime)GetValue(MaxValueProperty);
            set
            {
                value.ThrowIfNotUtc();
                SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Represents the minimum value of the control (a UTC DateTime).
        /// </summary>
        public static readonly DependencyProperty MinValueProperty = 
            DependencyProperty.Register("MinValue", typeof(DateTime), typeof(CalendarPanel),
            new FrameworkPropertyMetadata(_defaultMinValue, MinValuePropertyChanged));

        /// <summary>
        /// As with MaxValue, the adjusted Value reaches the model through ValuePropertyChanged.
        /// </summary>
        private static void MinValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dateTime = (DateTime)e.NewValue;
            dateTime.ThrowIfNotUtc();
            // A raised minimum brings the value up with it.
            var panel = (CalendarPanel)d;
            if (panel.Value < dateTime) panel.SetValue(ValueProperty, dateTime);
        }

        public DateTime MinValue
        {
            get => (DateTime)GetValue(MinValueProperty);
            set
            {
                value.ThrowIfNotUtc();
                SetValue(MinValueProperty, value);
            }
        }
        #endregion

#region Constructor and Overridden
        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarPanel"/> class.
        /// </summary>
        public CalendarPanel()
        {
            InitializeComponent();

            Loaded += CalendarPanelLoaded;
            Unloaded += CalendarPanelUnloaded;
        }

        /// <summary>
        /// Edits to Model made before Loaded or after Unloaded are not copied into Value.
        /// </summary>
        private void CalendarPanelLoaded(object sender, RoutedEventArgs e)
        {
            _model.PropertyChanged += ModelPropertyChanged;
        }

        private void CalendarPanelUnloaded(object sender, RoutedEventArgs e)
        {
            _model.PropertyChanged -= ModelPropertyChanged;
        }
#endregion

#region Private Methods

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_ignoreModelPropertyChanges) return;

            switch (e.PropertyName)
            {
                // With the flag cleared, a clamped result is written back to the model without
                // moving DisplayDate. The finally block restores the flag even if the setter
                // throws.
                case "DatePart":
                    // disable updating the model's display date when updating the value to prevent unnecessary recursion
                    _updateModelDisplayDate = false;
                    try
                    {
                        UpdateValueUsingModel();
                    }
                    finally
                    {
                        _updateModelDisplayDate = true;
                    }
                    break;
                // Takes the same path, but leaves the flag set, so a clamped value also moves
                // DisplayDate.
                case "TimePart":
                    UpdateValueUsingModel();
                    break;
            }
        }

        private void UpdateValueUsingModel()
        {
            Value = _model.Combined;
        }

        private void UpdateModelUsingValue()
        {
            var value = Value;
            // DateTime.Equals compares ticks and ignores Kind. Nothing is done when the model
            // already yields this value, as after an unclamped UpdateValueUsingModel.
            if (!DateTime.Equals(value, Model.Combined))
            {
                // Setting DatePart alone would raise ModelPropertyChanged and write a Combined
                // value built from the new date and the old time. The flag suppresses that until
                // both parts are set. Both parts get the full value because Combined takes only
                // the date of one and the time of the other.
                _ignoreModelPropertyChanges = true;
                try
                {
                    Model.DatePart = value;
                    Model.TimePart = value;
                    UpdateCalendarDisplayDate();
                }
                finally
                {
                    _ignoreModelPropertyChanges = false;
                }
            }
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCalendarDisplayDate();
        }

        private void UpdateCalendarDisplayDate()
        {
            // False only while a DatePart edit is being written back to Value, so DisplayDate
            // keeps its current value then.
            if (_updateModelDisplayDate)
            {
                _model.DisplayDate = Value;
            }
        }
#endregion
    }
}
