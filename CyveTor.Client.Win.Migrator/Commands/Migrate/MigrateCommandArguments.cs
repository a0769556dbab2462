using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// migrate -d &lt;db dir&gt; -l &lt;log dir&gt; -t &lt;temp dir&gt; -s &lt;old .sdf&gt; [-pwd &lt;password&gt;]
    /// </summary>
    public class MigrateCommandArguments
    {
        public const string Usage = "Usage: CyveTorClientMigrator.exe migrate -d <db dir> -l <log dir> -t <temp dir> -s <old .sdf> [-pwd <password>]";

        public string DatabaseDir { get; private set; }
        public string LogDir { get; private set; }
        public string TempDir { get; private set; }
        public string SourceDatabasePath { get; private set; }
        public string Password { get; private set; }

        /// <summary>
        /// Throws ArgumentException when the command is not migrate, an option is unknown or has
        /// no value, or -d, -l, -t or -s is missing.
        /// </summary>
        public static MigrateCommandArguments Parse(string[] args)
        {
            if (args.Length == 0 || args[0] != "migrate")
                throw new ArgumentException("Unknown command.");
            var arguments = new MigrateCommandArguments();
            for (var i = 1; i < args.Length; i += 2)
            {
                if (i + 1 >= args.Length)
                    throw new ArgumentException("No value for " + args[i] + ".");
                var value = args[i + 1];
                switch (args[i])
                {
                    case "-d": arguments.DatabaseDir = value; break;
                    case "-l": arguments.LogDir = value; break;
                    case "-t": arguments.TempDir = value; break;
                    case "-s": arguments.SourceDatabasePath = value; break;
                    case "-pwd": arguments.Password = value; break;
                    default: throw new ArgumentException("Unknown option " + args[i] + ".");
                }
            }
            if (arguments.DatabaseDir == null || arguments.LogDir == null || arguments.TempDir == null || arguments.SourceDatabasePath == null)
                throw new ArgumentException("-d, -l, -t and -s are required.");
            return arguments;
        }
    }
}
