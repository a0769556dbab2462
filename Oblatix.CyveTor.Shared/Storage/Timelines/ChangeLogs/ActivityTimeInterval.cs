using System;
using System.Collections.Generic;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// When an activity started and ended, each with its offset from UTC.
    /// </summary>
    public class ActivityTimeInterval
    {
        public const string FieldName = "TimeInterval";

        private ActivityTimeInterval(DateTimeOffset start, DateTimeOffset end)
        {
            Start = start;
            End = end;
        }

        public DateTimeOffset Start { get; private set; }
        public DateTimeOffset End { get; private set; }

        /// <summary>
        /// Null when the activity ends before it starts.
        /// </summary>
        public static ActivityTimeInterval CreateValidOrNull(DateTimeOffset start, DateTimeOffset end)
        {
            return end < start ? null : new ActivityTimeInterval(start, end);
        }

        /// <summary>
        /// The interval as the entity's "TimeInterval" value; its times are written in ISO 8601
        /// with their offsets, e.g. {"Start":"2024-03-04T09:00:00+01:00","End":"..."}.
        /// </summary>
        public KeyValuePair<string, object> CreateFieldValue()
        {
            return new KeyValuePair<string, object>(FieldName, this);
        }
    }
}
