/*
 * Locates the reports database file, CyveTorReports.db, in the given folder or the local settings
 * folder, keyed with the local settings password.
 */
using Oblatix.CyveTor.Common;

namespace Shared.Storage.SQLite.Reporting.ActivityReport
{
    public class SQLiteActivityReportDatabaseProvider : SQLiteDatabaseFileProvider
    {
        public const string DatabaseFileName = "CyveTorReports.db";

        public SQLiteActivityReportDatabaseProvider(ApplicationSettings applicationSettings)
            : base(applicationSettings, DatabaseFileName)
        {
        }
    }
}
