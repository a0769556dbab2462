namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.TimeZoneInfos
{
    public class SourceTimeZoneInfo
    {
        public int TimesheetId { get; set; }
        /// <summary>
        /// Ticks of 100 ns: a base offset of -5 hours is -180,000,000,000.
        /// </summary>
        public long BaseUtcOffsetTicks { get; set; }
        public string DisplayName { get; set; }
        public string StandardDisplayName { get; set; }
        public string DaylightDisplayName { get; set; }
        public bool SupportsDaylightSavingTime { get; set; }
    }
}
