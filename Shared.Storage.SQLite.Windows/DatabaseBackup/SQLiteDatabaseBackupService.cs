/*
 * Copies the document database in a given folder into a backup file. It opens a source and a
 * target connection with the same password, so the copy is keyed like the source. The work is
 * synchronous and the returned task is already complete. Cancellation is checked once, after both
 * files are open and before the copy.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DatabaseBackup;
using Shared.Storage.SQLite.DocumentDb;

namespace Shared.Storage.SQLite.Windows.DatabaseBackup
{
    /// <summary>
    /// Uses SQLite's online backup, so the copy is consistent even while the database is in use.
    /// </summary>
    public class SQLiteDatabaseBackupService : IDatabaseBackupService
    {
        private readonly SQLiteDocumentDatabaseConnectionStringProvider _databaseProvider;

        public SQLiteDatabaseBackupService(SQLiteDocumentDatabaseConnectionStringProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        public Task BackupAsync(string databaseDirectory, string backupFilePath, string password, CancellationToken cancellationToken)
        {
            var databasePath = _databaseProvider.GetDatabasePath(databaseDirectory);
            // A missing database ends here, before either connection is opened, so no backup file
            // is made.
            if (!File.Exists(databasePath))
                throw new FileNotFoundException("Database file does not exist", databasePath);

            using (var source = SQLiteConnectionFactory.Open(databasePath, password))
            using (var target = SQLiteConnectionFactory.Open(backupFilePath, password))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Microsoft.Data.Sqlite's BackupDatabase copies the whole source into the target
                // connection's file.
                source.BackupDatabase(target);
            }
            return Task.CompletedTask;
        }
    }
}
