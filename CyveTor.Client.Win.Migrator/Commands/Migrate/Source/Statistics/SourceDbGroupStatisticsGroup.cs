/*
 * Holds a row of only an Id and a DayOfStudyKey.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbGroupStatisticsGroup
    {
        public int Id { get; set; }
        public int DayOfStudyKey { get; set; }
    }
}
