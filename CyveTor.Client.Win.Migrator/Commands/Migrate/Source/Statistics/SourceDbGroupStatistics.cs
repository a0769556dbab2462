/*
 * Holds a statistics row of the old database: a Duration with its Category, folder, timeline and
 * DayOfStudyKey.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatistics
    {
        public int Id { get; set; }
        public int Duration { get; set; }
        public string Category { get; set; }
        public int FolderId { get; set; }
        public int TimelineId { get; set; }
        public int DayOfStudyKey { get; set; }
    }
}
