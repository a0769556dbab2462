using Microsoft.Data.Sqlite;

namespace Shared.Storage.SQLite
{
    /// <summary>
    /// Opens the product's SQLite files, keyed with the password when one is given.
    /// </summary>
    public static class SQLiteConnectionFactory
    {
        private static readonly object InitLock = new object();
        private static bool _initialized;

        /// <summary>
        /// A wrong key shows only when the file is first read, so the schema is read here and a
        /// wrong or missing key throws SqliteException at once.
        /// </summary>
        public static SqliteConnection Open(string databasePath, string password)
        {
            Initialize();
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false }.ToString());
            try
            {
                connection.Open();
                if (!string.IsNullOrEmpty(password))
                    Execute(connection, "PRAGMA key = " + Quote(password));
                Execute(connection, "SELECT count(*) FROM sqlite_master");
                return connection;
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Keys the open database with the password, or removes its key when there is none.
        /// </summary>
        public static void Rekey(SqliteConnection connection, string password)
        {
            Execute(connection, "PRAGMA rekey = " + Quote(password ?? ""));
        }

        /// <summary>
        /// PRAGMA takes no parameters, so the password is written as an SQL string literal.
        /// </summary>
        public static string Quote(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static void Initialize()
        {
            lock (InitLock)
            {
                if (_initialized)
                    return;
                SQLitePCL.Batteries_V2.Init();
                _initialized = true;
            }
        }
    }
}
