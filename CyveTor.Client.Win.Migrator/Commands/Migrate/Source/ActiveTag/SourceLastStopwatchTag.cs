/*
 * Holds the last stopwatch tags and notes from the old database.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastStopwatchTag
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
