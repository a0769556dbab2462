using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
    public static class FreshBooksHelper
    {
        /// <summary>
        /// The FreshBooks projects that the source's connection (its Key) exported time to become
        /// its starting tags, each name once, in the order first exported.
        /// </summary>
        public static SourceTagSourceInstanceDocument MigrateDocument(SourceTagSourceInstanceDocument document, SourceDatabaseReader sourceDatabaseReader, CancellationToken cancellationToken)
        {
            document.StartingTags = sourceDatabaseReader.GetFreshBooksDailyTimeEntryPerProjectDocuments(cancellationToken)
                .Where(d => d.ConnectionId == document.Key)
                .SelectMany(d => d.Projects)
                .Select(p => p.ProjectName)
                .Where(name => name != null)
                .Distinct()
                .ToArray();
            return document;
        }
    }
}
