/*
 * Gives the document database, the reports database or both, in one folder, a new key. Each chosen
 * database is opened with the password its own provider holds and then rekeyed. The document
 * database goes first. Cancellation is checked only between the two, so a cancel at that point
 * leaves the first database rekeyed and the second unchanged. Everything runs synchronously and
 * the returned task is already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DatabaseEncryption;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Reporting.ActivityReport;

namespace Shared.Storage.SQLite.Windows.DatabaseEncryption
{
    public class SQLiteDatabaseEncryptionService : IDatabaseEncryptionService
    {
        private readonly SQLiteDocumentDatabaseConnectionStringProvider _documentDatabaseProvider;
        private readonly SQLiteActivityReportDatabaseProvider _activityReportDatabaseProvider;

        public SQLiteDatabaseEncryptionService(SQLiteDocumentDatabaseConnectionStringProvider documentDatabaseProvider,
            SQLiteActivityReportDatabaseProvider activityReportDatabaseProvider)
        {
            _documentDatabaseProvider = documentDatabaseProvider;
            _activityReportDatabaseProvider = activityReportDatabaseProvider;
        }

        public Task EncryptAsync(string databaseDirectory, string newPassword, bool encryptDatabase, bool encryptReportsDatabase, CancellationToken cancellationToken)
        {
            if (encryptDatabase)
                Rekey(_documentDatabaseProvider, databaseDirectory, newPassword);

            cancellationToken.ThrowIfCancellationRequested();

            if (encryptReportsDatabase)
                Rekey(_activityReportDatabaseProvider, databaseDirectory, newPassword);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the shared SQLiteDatabaseFileProvider type so one routine serves both providers.
        /// The connection is disposed right after the rekey.
        /// </summary>
        private static void Rekey(SQLiteDatabaseFileProvider databaseProvider, string databaseDirectory, string newPassword)
        {
            using (var connection = SQLiteConnectionFactory.Open(databaseProvider.GetDatabasePath(databaseDirectory), databaseProvider.Password))
            {
                SQLiteConnectionFactory.Rekey(connection, newPassword);
            }
        }
    }
}
