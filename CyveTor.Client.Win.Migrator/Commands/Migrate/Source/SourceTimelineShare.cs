/*
 * Holds one share record of a timeline, tied to it by TimelineId and carrying server uid strings.
 * FetchingFromDateTime is a string, while the other times are nullable DateTime values.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceTimelineShare
    {
        public int Id { get; set; }
        public int TimelineId { get; set; }
        public string ServerUid { get; set; }
        public string ServerClientUid { get; set; }
        public DateTime? SelectEndDateTime { get; set; }
        public DateTime? DownloadStartDateTime { get; set; }
        public string FetchingFromDateTime { get; set; }
        public DateTime? KeepIDsFromDateTime { get; set; }
        public string CurrentServerFetching { get; set; }
    }
}
