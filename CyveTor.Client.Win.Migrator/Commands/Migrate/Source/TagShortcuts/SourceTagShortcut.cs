/*
 * Holds a tag shortcut row: key, name and Sequence, with a GroupId held as a string rather than an
 * int.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public class SourceTagShortcut
    {
        public int Id { get; set; }
        public string ShortcutKey { get; set; }
        public string Name { get; set; }
        public string GroupId { get; set; }
        public int Sequence { get; set; }
    }
}
