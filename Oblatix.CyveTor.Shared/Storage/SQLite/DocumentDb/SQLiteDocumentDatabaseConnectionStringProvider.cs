/*
 * Locates the core database file, CyveTorCore.db, in the given folder or the local settings
 * folder, keyed with the local settings password.
 */
using Oblatix.CyveTor.Common;

namespace Shared.Storage.SQLite.DocumentDb
{
    public class SQLiteDocumentDatabaseConnectionStringProvider : SQLiteDatabaseFileProvider
    {
        public const string DatabaseFileName = "CyveTorCore.db";

        public SQLiteDocumentDatabaseConnectionStringProvider(ApplicationSettings applicationSettings)
            : base(applicationSettings, DatabaseFileName)
        {
        }
    }
}
