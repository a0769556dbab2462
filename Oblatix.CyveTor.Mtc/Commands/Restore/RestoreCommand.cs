/*
 * Restores the core database from a backup file while the application is stopped, keeping the
 * current databases aside so a failure can put them back. Execute validates arguments and paths,
 * optionally waits for listed processes to exit, moves the current core and, if present, reports
 * database to temporary paths, then copies the backup in or, for a .sdf backup, runs an external
 * migrator that may need a password. Errors in the restore step move the saved files back and
 * rethrow to the outer handler, which logs them; only full success returns the optional shell
 * command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Mtc.Password;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Tracker.Migration;

namespace Oblatix.CyveTor.Mtc.Commands.Restore
{
  public class RestoreCommand : ICommand
  {
    private readonly ApplicationSettings _applicationSettings;
    private readonly SynchronizationContext _currentSynchronizationContext;
    public string Info
    {
      get { return "Restores CyveTor database from backup"; }
    }

    public bool CanCancel
    {
      get { return false; }
    }

    public RestoreCommand(ApplicationSettings applicationSettings, SynchronizationContext currentSynchronizationContext)
    {
      _applicationSettings = applicationSettings;
      _currentSynchronizationContext = currentSynchronizationContext;
    }

    public void Help()
    {
      Output.WriteLine(Info);
      Output.WriteLine("Warning: CyveTor must not be running during restore");
      Output.WriteLine();
      Output.WriteLine("Usage: mtc restore <backup file path> [/d:<db directory>] [/t:<temp directory>] [/c:<shell command>]");
      Output.WriteLine("                                      [/ca:<shell command args>] [/w:<process id list>]");
      Output.WriteLine();
      Output.WriteLine("  <backup file path>       Backup file path");
      Output.WriteLine("  /d:<db directory>        Database directory");
      Output.WriteLine("                           If not set, default database directory will be used");
      Output.WriteLine("  /t:<temp directory>      Directory for temporary files");
      Output.WriteLine("                           If not set, database directory will be used");
      Output.WriteLine("  /w:<process id list>     Comma-separated id list of processes to wait");
      Output.WriteLine("  /c:<shell command>       Shell command to execute after restore");
      Output.WriteLine("  /ca:<shell command args> Shell command arguments");
      Output.WriteLine("");
      Output.WriteLine("Example:  mtc restore c:\\backup\\CyveTorCore.db");
    }

    public CommandResult Execute(string[] args)
    {
      var arguments = new RestoreCommandArguments(args);
      if (!string.IsNullOrEmpty(arguments.Error))
      {
        Output.WriteLine(arguments.Error);
        return new CommandResult();
      }
      // Without /d: the local settings folder is used, and without /t: the temporary copies sit
      // next to the databases.
      var databaseDirectory = arguments.DatabaseDirectory ?? _applicationSettings.LocalSettingsFolder;
      var temporaryDirectory = arguments.TemporaryDirectory ?? databaseDirectory;
      try
      {
        if (!File.Exists(arguments.BackupFilePath))
        {
          throw new FileNotFoundException("Backup file does not exist");
        }
        if (!Directory.Exists(databaseDirectory))
        {
          throw new DirectoryNotFoundException("Database directory does not exist");
        }

        var databasePath = Path.Combine(databaseDirectory, "CyveTorCore.db");
        var reportsDatabasePath = Path.Combine(databaseDirectory, "CyveTorReports.db");
        // Both temporary names are chosen up front in the temp directory with a .Restore marker,
        // before anything is moved.
        var temporaryDatabasePath = PathGenerator.GetNextFreeFilePath(Path.Combine(temporaryDirectory, "CyveTorCore.db"), ".Restore");
        var temporaryReportsDatabasePath = PathGenerator.GetNextFreeFilePath(Path.Combine(temporaryDirectory, "CyveTorReports.db"), ".Restore");

        Output.WriteLine("Waiting for CyveTor to stop...");
        // Polls once a second with no cancellation or timeout; without /w: there is nothing to
        // wait for.
        if (arguments.ProcessIds != null)
        {
          while (Process.GetProcesses().Select(p => p.Id).Any(id => arguments.ProcessIds.Contains(id)))
          {
            Thread.Sleep(1000);
          }
        }

        // The core database must exist and move successfully, otherwise nothing has been moved and
        // the command stops; the reports database is optional, but if it exists and cannot be
        // moved, the core file is moved back so both stay in place.
        if (MoveDatabaseFile(databasePath, temporaryDatabasePath, "core"))
        {
          if (File.Exists(reportsDatabasePath) && !MoveDatabaseFile(reportsDatabasePath, temporaryReportsDatabasePath, "reports"))
          {
            File.Move(temporaryDatabasePath, databasePath);
            Output.WriteLine("Error restoring reports database.");
            return new CommandResult();
          }
        }
        else
        {
          Output.WriteLine("Error restoring core database.");
          return new CommandResult();
        }

        try
        {
          Output.WriteLine(string.Format("Restoring core database from '{0}' to '{1}'", arguments.BackupFilePath, databasePath));
          // Only a .sdf extension, compared case-sensitively, goes through the migrator; any other
          // backup is copied straight onto the core path freed by the move above.
          if (Path.GetExtension(arguments.BackupFilePath) == ".sdf")
          {
            Output.WriteLine("Migrating...");
            if (!File.Exists(arguments.BackupFilePath))
              throw new ArgumentException("Backup file not found.");
            string password = null;
            int result;
            // Retries the migrator while it reports a password mismatch: the first retry uses the
            // stored password if one is set, otherwise and afterwards the user is asked, and
            // cancelling the dialog breaks out so the mismatch code reaches the error check below.
            do
            {
              result = Migrate(databaseDirectory, temporaryDirectory, arguments, password);
              if (result == (int)MigratorExitCodes.PasswordNoMatch)
              {
                if (password == null && !string.IsNullOrEmpty(_applicationSettings.LocalSettings.Password))
                {
                  password = _applicationSettings.LocalSettings.Password;
                }
                else
                {
                  bool? passwordDialogResult = null;
                  // Send runs the dialog synchronously through the captured context, so this
                  // thread waits and the lambda's writes to password and passwordDialogResult are
                  // visible afterwards.
                  _currentSynchronizationContext.Send(o =>
                                                      {
                                                        var passwordView = new PasswordView();
                                                        passwordDialogResult = passwordView.ShowDialog();
                                                        if (passwordDialogResult ?? false)
                                                        {
                                                          password = passwordView.txtPassword.Password;
                                                        }
                                                      }, null);
                  if (!(passwordDialogResult ?? false))
                    break;
                }
              }
            }
            while (result == (int)MigratorExitCodes.PasswordNoMatch);

            if (result != (int)MigratorExitCodes.Success)
              throw new InvalidOperationException(String.Format("Migrator error. [{0}]", result));

            // The password that let migration succeed, which may be none, replaces the stored one
            // only when they differ, so settings are saved at most once.
            if (_applicationSettings.LocalSettings.Password != password)
            {
              _applicationSettings.LocalSettings.Password = password;
              _applicationSettings.LocalSettings.Save();
            }

            Output.WriteLine("Migration successfull.");
          }
          else
          {
            File.Copy(arguments.BackupFilePath, databasePath);
          }
          Output.WriteLine("Core database restored successfully!");
        }
        catch (Exception)
        {
          // Restore back original file, in place of any core database the copy or migration made
          File.Delete(databasePath);
          File.Move(temporaryDatabasePath, databasePath);
          // The reports file is put back only if it was moved aside, judged by whether its
          // temporary copy exists.
          if (File.Exists(temporaryReportsDatabasePath))
          {
            File.Move(temporaryReportsDatabasePath, reportsDatabasePath);
          }
          Output.WriteLine("Current databases moved back to original location.");
          // Rethrowing hands the error to the outer handler for logging, so no shell command is
          // returned after a failed restore.
          throw;
        }

        return new CommandResult(arguments.ShellCommand == null ? null : new ProcessStartInfo(arguments.ShellCommand, arguments.ShellCommandArguments), true);
      }
      catch (Exception ex)
      {
        // Every failure, including missing files and migrator errors, ends here and returns an
        // empty result instead of propagating.
        ApplicationLog.WriteError(ex);
        Output.WriteLine(string.Format("Error restoring database: {0}\nSee log for more details:\n{1}", ex.Message, ApplicationLog.FilePath));
      }
      return new CommandResult();
    }

    /// <summary>
    /// Builds the migrator command line with every path and the optional password quoted, runs the
    /// migrator from its own folder under the application directory, logs each output line, and
    /// blocks on the task to return its result, which the caller compares with MigratorExitCodes.
    /// </summary>
    private static int Migrate(string databaseDirectory, string temporaryDirectory, RestoreCommandArguments arguments, string password)
    {
      string migratorArgs = String.Format("migrate -d {0} -l {1} -t {2} ", QuoteArgument(databaseDirectory), QuoteArgument(Path.GetDirectoryName(ApplicationLog.FilePath)), QuoteArgument(temporaryDirectory)) + String.Format("-s {0}", QuoteArgument(arguments.BackupFilePath));
      if (!String.IsNullOrEmpty(password))
      {
        migratorArgs = String.Format("{0} -pwd {1}", migratorArgs, QuoteArgument(password));
      }
      return ConsoleAppRunner.RunAsync(
        si =>
        {
          var migratorDir = Path.Combine(Paths.ApplicationDir, "Migrator");
          si.FileName = Path.Combine(migratorDir, "CyveTorClientMigrator.exe");
          si.Arguments = migratorArgs;
          si.WorkingDirectory = migratorDir;
        },
        line =>
        {
          ApplicationLog.WriteInfo(line ?? "Unknown.");
        },
        CancellationToken.None).Result;
    }

    /// <summary>
    /// Quotes one argument for Windows command-line parsing: backslashes before a quote are doubled
    /// and the quote escaped, and trailing backslashes are doubled so they cannot escape the
    /// closing quote; for example a"b becomes "a\"b" and C:\tmp\ becomes "C:\tmp\\", while null
    /// gives an empty quoted argument.
    /// </summary>
    private static string QuoteArgument(string value)
    {
      var escaped = Regex.Replace(value ?? "", @"(\\*)""", "$1$1\\\"");
      escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
      return "\"" + escaped + "\"";
    }

    private static bool MoveDatabaseFile(string databasePath, string temporaryDatabasePath, string databaseType)
    {
      // Three attempts five seconds apart give a running instance time to release the file; after
      // the last failure it returns false.
      const int attemptsNum = 3;
      // A missing source file counts as a failure, not as nothing to move.
      if (File.Exists(databasePath))
      {
        for (var i = 0; i < attemptsNum; i++)
        {
          Output.WriteLine(string.Format("Moving current {0} database to temporary location.", databaseType));
          try
          {
            File.Move(databasePath, temporaryDatabasePath);
            return true;
          }
          catch (IOException ex)
          {
            // With three attempts, failures on tries 0 and 1 leave 2 and 1 attempts, and a failure
            // on try 2 leaves 0 and returns false without sleeping.
            var attemptsLeft = attemptsNum - i - 1;
            ApplicationLog.WriteError(ex);
            if (attemptsLeft == 0) return false;
            Output.WriteLine(string.Format("Unable to move {0} database. Please make sure CyveTor is not running.\nRetrying in 5 seconds. {1} {2} left.", databaseType, attemptsLeft, attemptsLeft == 1 ? "attempt" : "attempts"));
            Thread.Sleep(5000);
          }
        }
      }
      return false;
    }
  }
}
