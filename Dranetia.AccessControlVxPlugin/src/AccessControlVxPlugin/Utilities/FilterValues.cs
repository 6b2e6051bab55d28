using System;

namespace Dranetia.AccessControlVxPlugin.Utilities
{
    /// <summary>
    /// A time range whose start, end or both may be open.
    /// </summary>
    public class DateTimeRangeNullable
    {
        public DateTimeRangeNullable(DateTime? start, DateTime? end)
        {
            Start = start;
            End = end;
        }

        public DateTime? Start { get; }
        public DateTime? End { get; }

        /// <summary>
        /// A range is valid unless its start comes after its end.
        /// </summary>
        public bool IsValid
        {
            get { return !(Start.HasValue && End.HasValue && Start > End); }
        }

        public override bool Equals(object obj)
        {
            return obj is DateTimeRangeNullable other && other.Start == Start && other.End == End;
        }

        public override int GetHashCode()
        {
            return Start.GetHashCode() ^ End.GetHashCode();
        }
    }

    /// <summary>
    /// The begin and end of the severity range, as the range control shows them.
    /// </summary>
    public class RangeValues
    {
        public RangeValues(string begin, string end)
        {
            Begin = begin;
            End = end;
        }

        public string Begin { get; }
        public string End { get; }
    }

    /// <summary>
    /// One line of the event details panel.
    /// </summary>
    public class SerEventDetail
    {
        public SerEventDetail(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public string Value { get; }
    }

    /// <summary>
    /// The name of a user the VMS reports as added.
    /// </summary>
    public class UserAddedEventArgs : EventArgs
    {
        public UserAddedEventArgs(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// The kind of device an event came from.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        Camera
    }
}
