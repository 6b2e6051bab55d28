/*
 * Converts time strings that are taken as UTC into formatted local or UTC text, returning a fixed
 * "invalid time value" text when the input is null or does not parse. It also holds a shared
 * padding width.
 */
using GalaSoft.MvvmLight.Messaging;
using Dranetia.AccessControlVxPlugin.Messages;
using Dranetia.AccessControlVxPlugin.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    public class TimeHelper
    {
        /// <summary>
        /// With AssumeUniversal and no AdjustToUniversal, a string without an offset is read as UTC
        /// and returned converted to local time. For example, noon in a UTC+2 zone comes back as
        /// 14:00 local. When parsing fails, TryParse overwrites the initial Now with
        /// DateTime.MinValue and the method returns false.
        /// </summary>
        public static bool UtcStringToDateTime(string utcString, out DateTime dateTime)
        {
            dateTime = DateTime.Now;
            var theStyle = DateTimeStyles.AllowWhiteSpaces |
                                  DateTimeStyles.AssumeUniversal;

            return DateTime.TryParse(utcString, CultureInfo.CurrentCulture, theStyle, out dateTime);
        }

         public static string UtcStringToLocalTimeString(string timeString, string timeFormat)
        {
            var localTime = "invalid time value";
            DateTime time;
            if ((timeString != null) && UtcStringToDateTime(timeString, out time))
            {
                   // The parsed value is already local, so ToLocalTime leaves it unchanged. A
                   // format string that is not valid makes ToString throw.
                   localTime = time.ToLocalTime().ToString(timeFormat);
            }
            return localTime;
        }
        public static string UtcStringToUtcFormattedString(string timeString, string timeFormat)
        {
            var utcTime = "invalid time value";
            DateTime time;
            if ((timeString != null) && UtcStringToDateTime(timeString, out time))
            {
                // This turns the local result of the parse back into UTC. For example, 14:00 local
                // in a UTC+2 zone gives 12:00.
                utcTime = time.ToUniversalTime().ToString(timeFormat);
            }
            return utcTime;
        }
    }
    public class ConverterWidthConstants
    {
        /// <summary>
        /// This is a public static field rather than a constant, so any code can change it at run
        /// time.
        /// </summary>
        public static double WidthPad = 15;
    }
}
