/*
 * Streams JSON documents out of two source database tables, tag source instance cache documents
 * and server documents, one row at a time. Each method opens its own connection inside a profiling
 * scope, deserializes the first column with the shared JSON settings and then sets the id from the
 * second column. Being iterators, they open nothing until enumeration starts, and the connection
 * stays open until the caller finishes or disposes the enumerator.
 */
using System.Collections.Generic;
using System.Threading;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Database;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Profiling;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        public IEnumerable<SourceTagSourceInstanceCacheDocument> IterateSourceTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (Profiler.Task("SourceDatabaseReader.GetSourceTagSourceInstanceCacheDocuments"))
            using (var connection = CreateOpenedConnection(cancellationToken))
            {
                // Cancellation is checked once before the query runs, not again for each row.
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var values in connection.EnumerateValues(@"
SELECT SerializedDocument,    TagSourceInstanceId      
FROM TagSourceInstanceCacheDocument;
"))
                {
                    var document = JsonConvert.DeserializeObject<SourceTagSourceInstanceCacheDocument>(values[0].ToString(), JsonSettings.Default);
                    // The table column's id replaces whatever id the JSON held.
                    document.TagSourceInstanceId = values[1].AsInt32();
                    yield return document;
                }
            }
        }

        public IEnumerable<SourceServerDocument> IterateSourceServerDocuments(CancellationToken cancellationToken)
        {
            using (Profiler.Task("SourceDatabaseReader.GetSourceServerDocuments"))
            using (var connection = CreateOpenedConnection(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var values in connection.EnumerateValues(@"
SELECT SerializedDocument,    ServerId      
FROM ServerDocument;
"))
                {
                    var document = JsonConvert.DeserializeObject<SourceServerDocument>(values[0].ToString(), JsonSettings.Default);
                    // The column's id wins over the JSON, as above.
                    document.ServerId = values[1].AsInt32();
                    yield return document;
                }
            }
        }
    }
}
