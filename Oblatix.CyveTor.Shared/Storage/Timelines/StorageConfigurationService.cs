/*
 * A startup service that makes sure the folder for the core database exists, then opens
 * connections to that database with the configured path and password. StartAsync runs
 * synchronously and returns a finished task. OpenConnection does not create the folder itself, so
 * it relies on StartAsync having run first.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Oblatix.CyveTor.Shared.StartupServices;
using Shared.Storage.SQLite;

namespace Shared.Storage.Timelines
{
    /// <summary>
    /// Makes the core database's folder ready and opens the database for the services after it.
    /// </summary>
    public class StorageConfigurationService : IStartupService
    {
        private readonly StorageConfiguration _configuration;

        public StorageConfigurationService(StorageConfiguration configuration)
        {
            _configuration = configuration;
        }

        public StorageConfiguration Configuration
        {
            get { return _configuration; }
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // GetFullPath comes first so that a bare file name still resolves to a folder.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_configuration.DatabasePath)));
            return Task.FromResult(0);
        }

        public SqliteConnection OpenConnection()
        {
            return SQLiteConnectionFactory.Open(_configuration.DatabasePath, _configuration.Password);
        }
    }
}
