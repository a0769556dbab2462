/*
 * Registers how tag source instance documents are stored in a shared document database, then
 * writes new ones to it. The constructor configures the mapping once, so every later SaveAsync
 * call on this instance uses that configuration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Storage;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public class TagSourceInstanceDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        /// <summary>
        /// Configuring in the constructor means no save can run before the document type is
        /// registered.
        /// </summary>
        public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;

            // Ids are not generated, so callers must set TagSourceInstanceId before saving.
            // Timestamp is derived from the stored value rather than serialized. After a write,
            // the document is rebuilt with the Id converted to an int, UpdatedUtcTime and
            // Timestamp taken from the metadata, and all other fields copied from the input.
            documentDatabase.Configure<TagSourceInstanceDocument>(
                DocumentConfiguration.Create<TagSourceInstanceDocument>()
                                     .SetDocumentType("tag-source-instance")
                                     .SetId(x => x.TagSourceInstanceId, isAutomaticallyGenerated: false)
                                     .SetComputedTimestamp(x => x.Timestamp, x => RandomSequence.Parse(x).Next().Format())
                                     .DoNotSerialize(x => x.Timestamp)
                                     .SetUpdatedUtcTime(x => x.UpdatedUtcTime, isAutomaticallyGenerated: false)
                                     .SetUpdateDocumentMetadata((x, metadata) => new TagSourceInstanceDocument(
                                                                    tagSourceInstanceId: Convert.ToInt32(metadata.Id),
                                                                    serviceProviderId: x.ServiceProviderId,
                                                                    name: x.Name,
                                                                    startingTags: x.StartingTags,
                                                                    isApprovedTagSource: x.IsApprovedTagSource,
                                                                    settings: x.Settings,
                                                                    updatedUtcTime: metadata.UpdatedUtcTime,
                                                                    timestamp: metadata.Timestamp)));
        }

        public async Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken)
        {
            // Returns whatever CreateAsync yields. ConfigureAwait(false) lets the continuation run
            // without the captured context.
            return await documentDatabase.CreateAsync(tagSourceInstance, cancellationToken).ConfigureAwait(false);
        }
    }
}
