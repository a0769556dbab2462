/*
 * Holds a statistics row for one GroupId: a Duration, folder, timeline and DayOfStudyKey, with
 * Uids kept as one string.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbTopStatistics
    {
        public int Id { get; set; }
        public int GroupId { get; set; }
        public string Uids { get; set; }
        public int Duration { get; set; }
        public int FolderId { get; set; }
        public int TimelineId { get; set; }
        public int DayOfStudyKey { get; set; }
    }
}
