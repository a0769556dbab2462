/*
 * Holds one tag used by a group list item: the tag id, the tag source name and a Sequence number.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListUsedTags
{
    public class SourceGroupListUsedTag
    {
        public int GroupListItemId { get; set; }
        public int TagId { get; set; }
        public string TagSource { get; set; }
        public int Sequence { get; set; }
    }
}
