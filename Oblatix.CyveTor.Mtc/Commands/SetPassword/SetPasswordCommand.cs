/*
 * Sets or removes the database password from the command line. It parses the switches, resolves
 * the database and temporary directories, optionally waits for listed processes to exit, then
 * copies the core and reports databases aside before asking the encryption service to rewrite
 * them. On success the new password is stored in local settings and any shell command is handed
 * back to the caller. If encryption fails, the copies are written back over the databases. Once
 * the try is entered, the finally block deletes the copies whether the command succeeds or fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using Shared.Storage.DatabaseEncryption;

namespace Oblatix.CyveTor.Mtc.Commands.SetPassword
{
  /// <summary>
  /// Sets or removes the database password, keeping copies of the current files so they can be
  /// copied back if encryption fails.
  /// </summary>
  public class SetPasswordCommand : ICommand
  {
    private readonly IDatabaseEncryptionService _databaseEncryptionService;
    private readonly ApplicationSettings _applicationSettings;

    public bool CanCancel { get { return false; } }

    public SetPasswordCommand(IDatabaseEncryptionService databaseEncryptionService, ApplicationSettings applicationSettings)
    {
      _databaseEncryptionService = databaseEncryptionService;
      _applicationSettings = applicationSettings;
    }

    public string Info
    {
      get { return "Creates or removes password for CyveTor database"; }
    }

    public void Help()
    {
      Output.WriteLine(Info);
      Output.WriteLine();
      Output.WriteLine("Usage: mtc setpassword [/d:<db directory>]");
      Output.WriteLine("                       [/p:<new password>]");
      Output.WriteLine();
      Output.WriteLine("  /d:<db directory>        Database directory");
      Output.WriteLine("                           If not set, default database directory will be used");
      Output.WriteLine("  /t:<temp directory>      Directory for temporary files");
      Output.WriteLine("                           If not set, database directory will be used");
      Output.WriteLine("  /p:<new password>        New database password");
      Output.WriteLine("                           If not set, database password will be removed ");
      Output.WriteLine("  /w:<process id list>     Comma-separated id list of processes to wait");
      Output.WriteLine("  /c:<shell command>       Shell command to execute after restore");
      Output.WriteLine("  /ca:<shell command args> Shell command arguments");
      Output.WriteLine("");
      Output.WriteLine("Example: mtc setpassword /p:password");
    }

    public CommandResult Execute(string[] args)
    {
      var arguments = new SetPasswordCommandArguments(args);
      if (!string.IsNullOrEmpty(arguments.Error))
      {
        Output.WriteLine(arguments.Error);
        return new CommandResult();
      }
      // The default database directory comes from the application's local settings folder.
      var databaseDirectory = arguments.DatabaseDirectory ?? _applicationSettings.LocalSettingsFolder;
      var temporaryDirectory = arguments.TemporaryDirectory ?? databaseDirectory;

      var databasePath = Path.Combine(databaseDirectory, "CyveTorCore.db");
      // Existence is recorded before waiting for processes to stop; the encryption service is told
      // which files to process from these flags.
      var containsDatabase = File.Exists(databasePath);

      var reportsDatabasePath = Path.Combine(databaseDirectory, "CyveTorReports.db");
      var containsReportsDatabase = File.Exists(reportsDatabasePath);

      var temporaryDatabasePath = PathGenerator.GetNextFreeFilePath(Path.Combine(temporaryDirectory, "CyveTorCore.db"), ".Encrypt");
      var temporaryReportsDatabasePath = PathGenerator.GetNextFreeFilePath(Path.Combine(temporaryDirectory, "CyveTorReports.db"), ".Encrypt");

      // Thrown outside the try blocks, so this error reaches the caller instead of being printed.
      if (!Directory.Exists(databaseDirectory))
      {
        throw new DirectoryNotFoundException("Database directory does not exist");
      }

      if (arguments.ProcessIds != null)
      {
        Output.WriteLine("Waiting for CyveTor to stop...");
        // Polls once a second until none of the listed IDs is running, and keeps waiting as long
        // as any of them is.
        while (Process.GetProcesses().Select(p => p.Id).Any(id => arguments.ProcessIds.Contains(id)))
        {
          Thread.Sleep(1000);
        }
      }

      Output.WriteLine("Setting password for database...");
      try
      {
        // Backup database files
        if (containsDatabase)
          File.Copy(databasePath, temporaryDatabasePath, true);
        if (containsReportsDatabase)
          File.Copy(reportsDatabasePath, temporaryReportsDatabasePath, true);

        // A failure while making the copies skips this inner block and is reported by the outer
        // catch, so no database has been changed at that point.
        try
        {
          // A null NewPassword, when /p: is missing or blank, is passed on as is; the help text
          // says this removes the password.
          _databaseEncryptionService.EncryptAsync(databaseDirectory, arguments.NewPassword, containsDatabase, containsReportsDatabase, CancellationToken.None).Wait();

          // Settings are saved only after encryption succeeds, so the stored password matches the
          // database.
          _applicationSettings.LocalSettings.Password = arguments.NewPassword;
          // A throw from Save is caught below like an encryption failure, so the copies taken
          // before encryption are written back.
          _applicationSettings.LocalSettings.Save();

          // Returning here still runs the finally block, which removes the temporary copies.
          return new CommandResult(arguments.ShellCommand == null ? null : new ProcessStartInfo(arguments.ShellCommand, arguments.ShellCommandArguments), false);
        }
        catch (Exception ex)
        {
          ApplicationLog.WriteError(ex);
          // Overwrites each database with its copy taken before encryption; a file with no copy
          // keeps whatever state the service left it in.
          if (File.Exists(temporaryDatabasePath))
            File.Copy(temporaryDatabasePath, databasePath, true);
          if (File.Exists(temporaryReportsDatabasePath))
            File.Copy(temporaryReportsDatabasePath, reportsDatabasePath, true);

          // The error is printed, not rethrown, so the method ends with an empty CommandResult and
          // no shell command runs.
          Output.WriteLine(string.Format("Error setting password for database: {0}\nSee log for more details:\n{1}", ex.Message, ApplicationLog.FilePath));
        }
      }
      catch (Exception ex)
      {
        // Reached when making the copies, or writing them back in the inner catch, throws.
        ApplicationLog.WriteError(ex);
        Output.WriteLine(string.Format("Error occurred: {0}\nSee log for more details:\n{1}", ex.Message, ApplicationLog.FilePath));
      }
      finally
      {
        // Runs after success and failure alike, removing the copies once they are no longer needed
        // for rollback.
        if(File.Exists(temporaryDatabasePath))
          File.Delete(temporaryDatabasePath);
        if(File.Exists(temporaryReportsDatabasePath))
          File.Delete(temporaryReportsDatabasePath);
      }
      // Both error paths inside the try end here with an empty result.
      return new CommandResult();
    }
  }
}
