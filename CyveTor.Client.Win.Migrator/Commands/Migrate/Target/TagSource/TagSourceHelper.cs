/*
 * Builds target tag source instance documents and their cache documents from a source database
 * reader. Instance documents are read and passed through per-provider migration, where ServerTags
 * and FreshBooks documents are rewritten by their helpers, others pass through, and null results
 * are dropped. The survivors are then converted and paired with their source document ids. Cache
 * documents are built from a map whose keys are matched to source instance ids and whose values
 * become the new list ids.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.ServerTags;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
    public static class TagSourceHelper
    {
        public static Tuple<int, TagSourceInstanceDocument>[] CreateTagSourceInstanceDocuments(
            SourceDatabaseReader sourceDatabaseReader,
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            // ToArray runs the lazy MigrateDocuments iterator to completion here, so every
            // provider migration happens exactly once.
            SourceTagSourceInstanceDocument[] tagSourceInstanceDocuments = sourceDatabaseReader
                .GetTagSourceInstanceDocuments(cancellationToken).MigrateDocuments(
                    sourceDatabaseReader,
                    migrationInfo,
                    cancellationToken).ToArray();

            // Item1 carries the source DocumentId, letting the caller relate each converted
            // document back to its source row.
            return tagSourceInstanceDocuments.Select(c => new Tuple<int, TagSourceInstanceDocument>(
                c.DocumentId,
                c.Convert())).ToArray();
        }

        public static TagCombinationListDto[] CreateTagSourceInstanceCacheDocuments(
            SourceDatabaseReader sourceDatabaseReader,
            Dictionary<int, int> migratedTagSourceInstanceIdMap,
            CancellationToken cancellationToken)
        {
            // Materialized once so the per-entry lookup below scans memory instead of enumerating
            // the reader's sequence again for every map entry.
            SourceTagSourceInstanceCacheDocument[] sourceCacheDocuments =
                sourceDatabaseReader.IterateSourceTagSourceInstanceCacheDocuments(
                    cancellationToken).ToArray();

            var documents = migratedTagSourceInstanceIdMap.Select(c =>
            {
                // Yields null when no cache document has this instance id; if several match, the
                // first wins.
                SourceTagSourceInstanceCacheDocument cacheDocument =
                    sourceCacheDocuments.FirstOrDefault(cb => cb.TagSourceInstanceId == c.Key);

                return cacheDocument.Convert(c.Value);
            });

            // Drops entries whose cache document was missing, e.g. map {5→12, 7→13} with a cache
            // only for 5 yields one list with id 12.
            return documents.Where(c => c != null).ToArray();
        }

        private static TagSourceInstanceDocument Convert(this SourceTagSourceInstanceDocument document)
        {
            // A null SerializedSettings is replaced by an empty string, which Json.NET
            // deserializes to null, leaving Settings null.
            return new TagSourceInstanceDocument {
                ServiceProviderId = document.ServiceProviderId,
                Name = document.Name,
                StartingTags = document.StartingTags,
                IsApprovedTagSource = document.IsApprovedTagSource,
                Settings = JsonConvert.DeserializeObject<ExpandoObject>(
                    document.SerializedSettings ?? string.Empty, JsonSettings.Default)
            };
        }

        private static TagCombinationListDto Convert(this SourceTagSourceInstanceCacheDocument document, int tagSourceInstanceId)
        {
            // Null arrives when the lookup above found no cache document; the caller filters it
            // out.
            if (document == null)
                return null;

            // The list id is the mapped value, not the source instance id.
            return new TagCombinationListDto {
                TagCombinationListId = tagSourceInstanceId,
                TagCombinations = document.Tags
                    .Select(c => new TagCombinationDto(c.Tags, c.Notes)).ToArray(),
                CacheTimestamp = document.Timestamp,
            };
        }

        private static IEnumerable<SourceTagSourceInstanceDocument> MigrateDocuments(
            this IEnumerable<SourceTagSourceInstanceDocument> documents,
            SourceDatabaseReader sourceDatabaseReader,
            MigrationInfo migrationInfo,
            CancellationToken cancellationToken)
        {
            foreach (SourceTagSourceInstanceDocument document in documents)
            {
                var serviceProviderId = document.ServiceProviderId;

                SourceTagSourceInstanceDocument migratedDocument;

                switch (serviceProviderId)
                {
                    case "ServerTags":
                        migratedDocument = ServerTagsHelper.MigrateDocument(document, migrationInfo);
                        break;
                    case "FreshBooks":
                        migratedDocument = FreshBooksHelper.MigrateDocument(document, sourceDatabaseReader, cancellationToken);
                        break;

                    // Unrecognized providers keep the document unchanged.
                    default:
                        migratedDocument = document;
                        break;
                }

                // A helper returning null removes that document, so the output can be shorter than
                // the input.
                if (migratedDocument != null)
                    yield return migratedDocument;
            }
        }
    }
}
