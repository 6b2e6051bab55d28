/*
 * A text box that shows Value in the current culture's short date or long time pattern. When focus
 * leaves, it parses the typed text back into Value, but only if the result lies within Minimum and
 * Maximum. Every change to Value, whether from a binding or from the box itself, rewrites Text
 * through the property's change callback.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Dranetia.AccessControlVxPlugin.Components
{
    /// <summary>
    /// A box for a date (Format "ShortDate") or a time (Format "LongTime"), bound two-way through Value and
    /// kept between Minimum and Maximum.
    /// </summary>
    public class SeDateTimeUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?),
            typeof(SeDateTimeUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((SeDateTimeUpDown)d).ShowValue()));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Format { get; set; }
        public DateTime? Minimum { get; set; }
        public DateTime? Maximum { get; set; }

        private string Pattern
        {
            get { return Format == "LongTime" ? "T" : "d"; }
        }

        private void ShowValue()
        {
            Text = Value?.ToString(Pattern, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime typed))
            {
                // In time mode only the typed time of day is kept and laid on Value's date, so
                // typing 14:30:00 over a Value on some day gives that day at 14:30. With no Value,
                // the parsed text is taken whole.
                DateTime value = Format == "LongTime" && Value.HasValue ? Value.Value.Date + typed.TimeOfDay : typed;
                if ((!Minimum.HasValue || value >= Minimum) && (!Maximum.HasValue || value <= Maximum))
                {
                    Value = value;
                }
            }
            // Runs even when parsing failed or the value was out of range, so rejected input
            // reverts to the last Value.
            ShowValue();
        }
    }
}
