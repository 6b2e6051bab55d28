// Stand-in for the host program's UI library (Dranetia.Phoenix.Common): the extension methods the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Dranetia.Phoenix.Common.Extensions
{
    /// <summary>
    /// Small helpers on strings, times, lists and elements.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Throws unless the time is UTC.
        /// </summary>
        public static void ThrowIfNotUtc(this DateTime value)
        {
            if (value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("The time must be UTC.", nameof(value));
            }
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// True for text that is not null, empty or white space.
        /// </summary>
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// A copy of the sequence, safe to enumerate while the original changes.
        /// </summary>
        public static List<T> Copy<T>(this IEnumerable<T> items)
        {
            return items.ToList();
        }

        /// <summary>
        /// Focuses the element once the dispatcher has laid it out.
        /// </summary>
        public static void DispatcherFocus(this UIElement element, Dispatcher dispatcher)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => element.Focus()));
        }
    }
}
