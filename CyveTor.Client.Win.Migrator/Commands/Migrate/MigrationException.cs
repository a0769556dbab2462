using System;
using Oblatix.CyveTor.Tracker.Migration;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Ends the migration with the given exit code.
    /// </summary>
    public class MigrationException : Exception
    {
        public MigrationException(MigratorExitCodes exitCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ExitCode = exitCode;
        }

        public MigratorExitCodes ExitCode { get; private set; }
    }
}
