using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.TimeZoneTransitions
{
    public class SourceTimeZoneTransition
    {
        public int TimesheetId { get; set; }
        /// <summary>
        /// AbsoluteTicks and DaylightOffsetTicks count ticks, 10,000,000 per second.
        /// </summary>
        public long AbsoluteTicks { get; set; }
        public long DaylightOffsetTicks { get; set; }
        public long DaylightDelta { get; set; }
        public bool IsDaylight { get; set; }
        public DateTime TimeOfDay { get; set; }
    }
}
