/*
 * Runs the migrate command as a console program. It parses the arguments, points the log at the
 * log dir, then puts the arguments, storage settings and configuration into an Autofac container
 * and runs the migrate startup services on it, blocking until they finish. Any failure is logged
 * and turned into an exit code, and the partly built database file is removed.
 */
using System;
using System.IO;
using System.Threading;
using Autofac;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Tracker.Migration;
using Shared.Storage.Timelines;

namespace CyveTor.Client.Win.Migrator
{
    /// <summary>
    /// CyveTorClientMigrator.exe migrate -d &lt;db dir&gt; -l &lt;log dir&gt; -t &lt;temp dir&gt; -s &lt;old .sdf&gt; [-pwd &lt;password&gt;]:
    /// builds the new database under the temp dir and, when all succeeded, moves it to
    /// &lt;db dir&gt;/CyveTorCore.db. Exits with a MigratorExitCodes value.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            MigrateCommandArguments arguments;
            try
            {
                // Parse throws ArgumentException on bad input. The log path is not set yet, so the
                // message and usage go only to the console.
                arguments = MigrateCommandArguments.Parse(args);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(MigrateCommandArguments.Usage);
                return (int)MigratorExitCodes.Error;
            }

            ApplicationLog.FilePath = Path.Combine(arguments.LogDir, "CyveTorClientMigrator.log");
            Log("Migrating {0} into {1}.", arguments.SourceDatabasePath, arguments.DatabaseDir);

            // A free name, as the temp dir may be the db dir.
            var buildPath = PathGenerator.GetNextFreeFilePath(Path.Combine(arguments.TempDir, MigrateStartupService.CoreDatabaseFileName), ".migrating");
            var builder = new ContainerBuilder();
            builder.RegisterInstance(arguments);
            // Storage writes to buildPath rather than the final database path, so the cleanup
            // below can remove a failed build.
            builder.RegisterInstance(new StorageConfiguration(buildPath, arguments.Password));
            builder.Register(c => c.Resolve<MigrateConfigurationStartupService>().Configuration);
            var registry = new StartupServiceRegistry(builder);
            registry.AddMigrateCommandStartupServices();

            // Starts as Error, so a failure that is not a MigrationException keeps this code.
            var exitCode = MigratorExitCodes.Error;
            try
            {
                using (var container = builder.Build())
                {
                    // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                    // AggregateException, so the MigrationException catch below still matches.
                    registry.RunAsync(container, CancellationToken.None).GetAwaiter().GetResult();
                }
                exitCode = MigratorExitCodes.Success;
                Log("Migration finished.");
            }
            catch (MigrationException e)
            {
                // A MigrationException carries its own exit code, so the process reports that
                // specific failure.
                exitCode = e.ExitCode;
                Log("Migration failed: {0}", e.Message);
                ApplicationLog.WriteError(e);
            }
            catch (Exception e)
            {
                Log("Migration failed: {0}", e.Message);
                ApplicationLog.WriteError(e);
            }

            // The File.Exists check covers failures that happen before the build file is created.
            if (exitCode != MigratorExitCodes.Success && File.Exists(buildPath))
                File.Delete(buildPath);
            return (int)exitCode;
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine(format, args);
            ApplicationLog.WriteInfo(format, args);
        }
    }
}
