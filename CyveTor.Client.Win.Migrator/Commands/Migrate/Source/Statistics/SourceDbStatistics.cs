/*
 * Holds a statistics row of Status, ServerId, Type, Key and State, with no id of its own.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    public class SourceDbStatistics
    {
        public int Status { get; set; }
        public int ServerId { get; set; }
        public int Type { get; set; }
        public string Key { get; set; }
        public string State { get; set; }
    }
}
