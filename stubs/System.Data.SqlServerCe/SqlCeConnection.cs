// Stand-in for SQL Server Compact's SqlCeConnection: the .sdf file is an SQLite file and its
// password is the SQLite key; the connection hands on to Microsoft.Data.Sqlite.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Shared.Storage.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        // SQLite's "file is not a database": what a wrong or missing key gives.
        private const int SqliteNotADatabase = 26;
        // SQL Server Compact's native error for a password that does not match the file.
        public const int PasswordNoMatchNativeError = 25028;

        private static readonly Regex Part = new Regex("\\s*([^=;]+?)\\s*=\\s*(?:\"((?:[^\"]|\"\")*)\"|([^;]*))\\s*(;|$)");

        private SqliteConnection _connection;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }
        public override string Database { get { return string.Empty; } }
        public override string DataSource { get { return GetPart("Data Source"); } }
        public override string ServerVersion { get { return "SQLite"; } }
        public override ConnectionState State { get { return _connection == null ? ConnectionState.Closed : ConnectionState.Open; } }

        internal SqliteConnection Inner { get { return _connection; } }

        public override void Open()
        {
            // SQL Server Compact does not create a missing file on open; SQLite would.
            if (!File.Exists(DataSource))
                throw new SqlCeException("The database file cannot be found: " + DataSource, 0);
            try
            {
                _connection = SQLiteConnectionFactory.Open(DataSource, GetPart("Password"));
            }
            catch (SqliteException e) when (e.SqliteErrorCode == SqliteNotADatabase)
            {
                throw new SqlCeException("The specified password does not match the database password.", PasswordNoMatchNativeError, e);
            }
        }

        public override void Close()
        {
            if (_connection == null)
                return;
            _connection.Dispose();
            _connection = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return _connection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads one part of Data Source="...";Password="..." (quotes doubled inside a quoted value).
        /// </summary>
        private string GetPart(string name)
        {
            foreach (Match match in Part.Matches(ConnectionString ?? string.Empty))
            {
                if (match.Groups[1].Value.Equals(name, StringComparison.OrdinalIgnoreCase))
                    return match.Groups[2].Success ? match.Groups[2].Value.Replace("\"\"", "\"") : match.Groups[3].Value.Trim();
            }
            return null;
        }
    }
}
