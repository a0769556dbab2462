/*
 * Holds the recent searches of the old database; the type carries no fields.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch
{
    public class SourceRecentSearches
    {
    }
}
