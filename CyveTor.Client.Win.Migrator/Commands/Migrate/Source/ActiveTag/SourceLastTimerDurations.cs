/*
 * Holds the last timer durations as an array of key and duration pairs.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceLastTimerDurations
    {
        public SourceLastDurationKeyValuePair[] DurationList { get; set; }
    }
}
