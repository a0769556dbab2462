/*
 * Carries the migrate command's source database path and database password, fixed at construction
 * and read through getter-only properties.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class MigrateConfiguration
    {
        private readonly string _sourceDatabasePath;
        private readonly string _databasePassword;
        /// <summary>
        /// No validation happens here; null or empty values are stored as given.
        /// </summary>
        public MigrateConfiguration(string sourceDatabasePath, string databasePassword)
        {
            _sourceDatabasePath = sourceDatabasePath;
            _databasePassword = databasePassword;
        }

        public string SourceDatabasePath { get { return _sourceDatabasePath; } }
        public string DatabasePassword { get { return _databasePassword; } }
    }
}
