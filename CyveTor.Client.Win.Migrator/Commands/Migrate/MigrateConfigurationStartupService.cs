/*
 * Builds the MigrateConfiguration from the parsed -s path and the optional -pwd password when the
 * service starts. Configuration stays null until StartAsync has run, and StartAsync finishes at
 * once because it does no I/O.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Makes the MigrateConfiguration from -s and -pwd.
    /// </summary>
    public class MigrateConfigurationStartupService : IStartupService
    {
        private readonly MigrateCommandArguments _arguments;

        public MigrateConfigurationStartupService(MigrateCommandArguments arguments)
        {
            _arguments = arguments;
        }

        public MigrateConfiguration Configuration { get; private set; }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // Password is null when -pwd was not given, since Parse only sets it for that option.
            Configuration = new MigrateConfiguration(_arguments.SourceDatabasePath, _arguments.Password);
            return Task.FromResult(0);
        }
    }
}
