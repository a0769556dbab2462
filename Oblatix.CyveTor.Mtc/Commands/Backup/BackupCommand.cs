/*
 * Runs the backup command by parsing the arguments, printing the first parse error if there is
 * one, and otherwise passing the options straight to BackupService.Backup. ApplicationSettings
 * supplies the instance name used to resolve the backup path and an optional local password, which
 * may be null. Messages reported during the backup are echoed to Output, and failures are logged
 * and printed rather than thrown. Every path returns a new default CommandResult.
 */
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Tracker.Backup;
using System;

namespace Oblatix.CyveTor.Mtc.Commands.Backup
{
    /// <summary>
    /// Backs up the tracking database directly through BackupService, without connecting to the
    /// tracker.
    /// </summary>
    public class BackupCommand : ICommand
    {
        private readonly ApplicationSettings _applicationSettings;
        private readonly BackupService _backupService;

        public string Info { get { return "Creates CyveTor database backup"; } }

        public bool CanCancel { get { return false; } }

        public BackupCommand(ApplicationSettings applicationSettings, BackupService backupService)
        {
            _applicationSettings = applicationSettings;
            _backupService = backupService;
        }

        public void Help()
        {
            Output.WriteLine(this.Info);
            Output.WriteLine();
            Output.WriteLine("Usage: mtc backup <backup directory> [/d:<db directory>]");
            Output.WriteLine("                                     [/f:<file name> | /n:<name>]");
            Output.WriteLine("                                     [/o | /k:<keep backup count>]");
            Output.WriteLine();
            Output.WriteLine("  <backup directory> Backup directory");
            Output.WriteLine("  /d:<db directory>  Database directory");
            Output.WriteLine("                     If not set, default database directory will be used");
            Output.WriteLine("  /f:<name>          Backup file name");
            Output.WriteLine("  /n:<name>          Backup name");
            Output.WriteLine("                     File name will be generated using current date");
            Output.WriteLine("  /o                 Overwrite existing backup");
            Output.WriteLine("  /k:<keep count>    Number of backups to keep - older backups will be deleted");
            Output.WriteLine("");
            Output.WriteLine("Example:  mtc backup c:\\backup");
        }

        /// <summary>
        /// Parsing stops at the first invalid option. In that case nothing is backed up and only
        /// the error text is printed.
        /// </summary>
        public CommandResult Execute(string[] args)
        {
            var arguments = new BackupCommandArguments(args);
            if (!string.IsNullOrEmpty(arguments.Error))
            {
                Output.WriteLine(arguments.Error);
                return new CommandResult();
            }

            // The name passed on falls back from the file name to the backup name, then to
            // "CyveTorCore". A timestamp is passed only when no file name was given. For example,
            // /n:daily passes "daily" with the current time, while /f:daily.bak passes "daily.bak"
            // with a null time.
            try
            {
                // Directory variables in the backup path are resolved against this instance's
                // name.
                _backupService.Backup(DirectoryVariablesResolver.ResolveDirectoryVariables(arguments.BackupDirectory,
                    _applicationSettings.InstanceName),
                    arguments.BackupFileName ?? arguments.BackupName ?? "CyveTorCore",
                    arguments.BackupFileName == null ? Shared.Clock.DateTimeNow() : default(DateTime?),
                    arguments.OverwriteOld, arguments.NoOfBackupsToKeep, _applicationSettings.LocalSettings?.Password, arguments.DatabaseDirectory,
                    format =>
                    {
                        // Each message the backup reports through this callback is printed as soon
                        // as it arrives.
                        Output.WriteLine(format);
                    });
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                // Errors are logged and printed, and the command still returns a normal result.
                Output.WriteLine("Error backing up database: {0}", e.Message);
                Output.WriteLine("See log for more details: {0}", ApplicationLog.FilePath);
            }

            return new CommandResult();
        }
    }
}
