/*
 * Adds nothing to TagNoteCombination; its constructor just forwards the tags and notes to the
 * base.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastStopwatchTag : TagNoteCombination
    {
        public LastStopwatchTag(string[] tags, string notes)
            : base(tags, notes)
        {
            
        }
    }
}
