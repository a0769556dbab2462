using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    /// <summary>
    /// The cached tags of one tag source instance: a row of refs.TagSourceInstanceCacheDocuments,
    /// or a serialized document of TagSourceInstanceCacheDocument with its instance id.
    /// </summary>
    public class SourceTagSourceInstanceCacheDocument
    {
        public string Type { get; set; }
        public string SerializeType { get; set; }
        public string ServerId { get; set; }
        public DateTime? CreationDatetime { get; set; }
        public string Data { get; set; }
        public string Result { get; set; }

        public int TagSourceInstanceId { get; set; }
        public SourceTagCombination[] Tags { get; set; }
        public string Timestamp { get; set; }
    }
}
