/*
 * Holds the tags and notes of one cached tag combination.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagCombination
    {
        public string[] Tags { get; set; }
        public string Notes { get; set; }
    }
}
