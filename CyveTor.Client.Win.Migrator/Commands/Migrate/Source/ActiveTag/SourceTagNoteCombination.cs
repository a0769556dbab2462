/*
 * Holds the tags and notes of a pomodoro work or break tag.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag
{
    public class SourceTagNoteCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
