using System;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.TimeZoneInfos;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.TimeZoneTransitions;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceTimeSheet
    {
        public string DateTimeWithTimeZoneTimeZoneDisplayName { get; set; }
        public string Subject { get; set; }
        public string Folder { get; set; }
        public string Type { get; set; }
        public DateTime DateTimeStart { get; set; }
        public DateTime DateTimeEnd { get; set; }
        public int LocalDayOfYearId { get; set; }
        public DateTime DateTimeStartWithTimeZone_DateTime { get; set; }
        /// <summary>
        /// Offsets are in ticks of 100 ns: 36,000,000,000 is +01:00, and -18,000,000,000 is -00:30.
        /// </summary>
        public long DateTimeStartWithTimeZone_OffsetInTicks { get; set; }
        public DateTime DateTimeEndWithTimeZone_DateTime { get; set; }
        public long DateTimeEndWithTimeZone_OffsetInTicks { get; set; }
        public DateTime DateTimeLocalStart { get; set; }
        public long DateTimeLocalStart_OffsetInTicks { get; set; }
        public DateTime DateTimeLocalEnd { get; set; }
        public long DateTimeLocalEnd_OffsetInTicks { get; set; }
        public DateTime DateTimeUtcStart { get; set; }
        public DateTime DateTimeUtcEnd { get; set; }
        public int? PlaceholderType { get; set; }
        public bool CanBeDeleted { get; set; }
        /// <summary>
        /// IsEndTimeUnknown may be null, while CanBeDeleted may not.
        /// </summary>
        public bool? IsEndTimeUnknown { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// TimeZoneInfos and TimeZoneTransitions are child rows whose TimesheetId matches Id.
        /// </summary>
        public SourceTimeZoneInfo[] TimeZoneInfos { get; set; }
        public SourceTimeZoneTransition[] TimeZoneTransitions { get; set; }
        public string[] TagSourceInstanceUids { get; set; }
    }
}
