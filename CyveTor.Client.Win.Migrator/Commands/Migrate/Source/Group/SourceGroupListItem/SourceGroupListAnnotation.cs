/*
 * Holds one text annotation, tied to a group list item by GroupListItemId, with a Sequence number.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListItem
{
    public class SourceGroupListAnnotation
    {
        public int GroupListItemId { get; set; }
        public string Text { get; set; }
        public int Sequence { get; set; }
    }
}
