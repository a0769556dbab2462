/*
 * Groups two tag-and-note combinations, one for work and one for break, storing each reference
 * exactly as passed, null included.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            WorkTag = workTag;
            BreakTag = breakTag;
        }

        public TagNoteCombination WorkTag { get; set; }

        public TagNoteCombination BreakTag { get; set; }
    }
}
