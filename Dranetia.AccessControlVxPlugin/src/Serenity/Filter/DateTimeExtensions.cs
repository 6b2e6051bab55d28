namespace Dranetia.Serenity.Filter
{
    using System;
    using System.Globalization;

    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time as the query's time filters take it: UTC with milliseconds and a Z, e.g.
        /// "2021-03-07T14:05:09.120Z". The caller passes a UTC time.
        /// </summary>
        public static string ToSerenityUTCString(DateTime utcTime)
        {
            return utcTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }
    }
}
