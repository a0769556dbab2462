/*
 * Holds one item of a group list: its date and time, duration, type number and optional server id,
 * along with its used tags and annotations, each of which points back through GroupListItemId.
 */
using System;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListUsedTags;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListItem
{
    public class SourceGroupListItem
    {
        public int Id { get; set; }
        public int GroupListId { get; set; }
        public DateTime DateTime { get; set; }
        public int Duration { get; set; }
        public int Type { get; set; }
        public int? ServerId { get; set; }
        public SourceGroupListUsedTag[] UsedTags { get; set; }
        public SourceGroupListAnnotation[] Annotations { get; set; }
    }
}
