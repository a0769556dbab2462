/*
 * Pairs a tag array with a notes string, both fixed at construction.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class TagNoteCombination
    {
        /// <summary>
        /// Readonly, yet the caller's array is kept, so its elements can still change.
        /// </summary>
        private readonly string[] _tags;
        private readonly string _notes;

        public TagNoteCombination(string[] tags, string notes)
        {
            _tags = tags;
            _notes = notes;
        }
        public string[] Tags
        {
            get { return _tags; }
        }
        public string Notes
        {
            get { return _notes; }
        }
    }
}
