// Stand-in for SQL Server Compact's SqlCeCommand: runs the text on SQLite after translating the SQL CE
// syntax the old database's queries use (SELECT TOP n, parameter names matched without regard to case).
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex Top = new Regex(@"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
        private static readonly Regex ParameterName = new Regex(@"@\w+");

        private readonly SqliteCommand _command = new SqliteCommand();

        public SqlCeCommand(SqlCeConnection connection)
        {
            DbConnection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// Stored but never read: Prepared always runs CommandText as SQL, so TableDirect, which
        /// SQL Server Compact supports, does not open a table here.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _command.Parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel()
        {
            _command.Cancel();
        }

        public override int ExecuteNonQuery()
        {
            return Prepared().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Prepared().ExecuteScalar();
        }

        /// <summary>
        /// Empty in this stub, where SQL Server Compact compiles the command on the data source.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            // Gives an SqliteParameter, where SQL Server Compact gives an SqlCeParameter.
            return new SqliteParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Prepared().ExecuteReader(behavior);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _command.Dispose();
            base.Dispose(disposing);
        }

        private SqliteCommand Prepared()
        {
            _command.Connection = ((SqlCeConnection)DbConnection).Inner;
            _command.Transaction = (SqliteTransaction)DbTransaction;
            // SQL CE's "SELECT TOP n ..." is SQLite's "SELECT ... LIMIT n".
            var text = CommandText;
            var top = Top.Match(text);
            if (top.Success)
                text = Top.Replace(text, "SELECT", 1).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            // Each parameter takes the spelling the text uses for it.
            foreach (Match match in ParameterName.Matches(text))
            {
                var parameter = _command.Parameters.Cast<SqliteParameter>().FirstOrDefault(p => string.Equals(p.ParameterName.TrimStart('@'), match.Value.Substring(1), StringComparison.OrdinalIgnoreCase));
                if (parameter != null)
                    parameter.ParameterName = match.Value;
            }
            _command.CommandText = text;
            return _command;
        }
    }
}
