namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// What the migration knows of the old database as a whole.
    /// </summary>
    public class MigrationInfo
    {
        public MigrationInfo(string databaseId)
        {
            DatabaseId = databaseId;
        }

        /// <summary>
        /// The old database's own id; null when it has none.
        /// </summary>
        public string DatabaseId { get; private set; }
    }
}
