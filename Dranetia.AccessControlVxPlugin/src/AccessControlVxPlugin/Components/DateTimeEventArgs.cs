/*
 * Carries one DateTime to event handlers; it is set by the constructor only.
 */
using System;

namespace Dranetia.AccessControlVxPlugin.Components
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTime DateTime { get; private set; }

        public DateTimeEventArgs(DateTime datetime)
        {
            DateTime = datetime;
        }
    }
}
