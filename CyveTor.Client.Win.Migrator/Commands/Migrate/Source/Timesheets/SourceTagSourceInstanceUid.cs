namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    /// <summary>
    /// Belongs to a timesheet through TimesheetId. Uid and Type are strings.
    /// </summary>
    public class SourceTagSourceInstanceUid
    {
        public int TimesheetId { get; set; }
        public string Uid { get; set; }
        public string Type { get; set; }
    }
}
