/*
 * At startup, runs one batch of CREATE TABLE IF NOT EXISTS statements on a connection from the
 * storage service, so existing tables and their rows are left as they are and running it again
 * changes nothing. The work is synchronous, and the returned task is already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage.Timelines;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Creates the core database's tables when they are missing.
    /// </summary>
    public class DatabaseInitializationService : IStartupService
    {
        /// <summary>
        /// Document rows are keyed by type and id, so the plain INSERT in
        /// DocumentDatabase.CreateAsync fails on an id repeated within one type.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS Timeline (TimelineId INTEGER PRIMARY KEY, SchemaName TEXT NOT NULL, DisplayName TEXT);
CREATE TABLE IF NOT EXISTS Entity (TimelineId INTEGER NOT NULL, EntityType TEXT NOT NULL, EntityId INTEGER NOT NULL, [Values] TEXT NOT NULL, PRIMARY KEY (TimelineId, EntityType, EntityId));
CREATE TABLE IF NOT EXISTS Document (DocumentType TEXT NOT NULL, Id TEXT NOT NULL, Body TEXT NOT NULL, UpdatedUtcTime TEXT, Timestamp TEXT, PRIMARY KEY (DocumentType, Id));";

        private readonly StorageConfigurationService _storage;

        public DatabaseInitializationService(StorageConfigurationService storage)
        {
            _storage = storage;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            using (var connection = _storage.OpenConnection())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = Schema;
                command.ExecuteNonQuery();
            }
            return Task.FromResult(0);
        }
    }
}
