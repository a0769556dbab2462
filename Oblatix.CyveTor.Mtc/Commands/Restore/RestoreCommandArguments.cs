/*
 * Parses the restore command line into a backup path, optional database and temporary directories,
 * a shell command with its arguments and a list of process IDs to wait for. The constructor fills
 * every property in one pass and leaves any problem in Error, which RestoreCommand checks before
 * using the other values; when a switch is repeated, the later value replaces the earlier one.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.Restore
{
  public class RestoreCommandArguments
  {
    public string Error { get; private set; }
    public string BackupFilePath { get; private set; }
    public string DatabaseDirectory { get; private set; }
    public string TemporaryDirectory { get; private set; }
    public string ShellCommand { get; private set; }
    public string ShellCommandArguments { get; private set; }
    /// <summary>
    /// Null when no /w: switch is given; RestoreCommand then skips the wait loop.
    /// </summary>
    public int[] ProcessIds { get; private set; }

    public RestoreCommandArguments(string[] args)
    {
      // The first argument is always taken as the backup path, even if it looks like a switch.
      if (args.Length != 0)
        BackupFilePath = args[0];
      foreach (var arg in args.Skip(1))
      {
        if (arg.StartsWith("/d:"))
        {
          DatabaseDirectory = GetArgumentValue(arg);
          if (string.IsNullOrEmpty(DatabaseDirectory))
          {
            Error = "Invalid database directory";
            break;
          }
        }
        else if (arg.StartsWith("/t:"))
        {
          TemporaryDirectory = GetArgumentValue(arg);
          if (string.IsNullOrEmpty(TemporaryDirectory))
          {
            Error = "Invalid temporary directory";
            break;
          }
        }
        else if (arg.StartsWith("/c:"))
        {
          ShellCommand = GetArgumentValue(arg);
          if (string.IsNullOrEmpty(ShellCommand))
          {
            Error = "Invalid shell command";
            break;
          }
        }
        else if (arg.StartsWith("/ca:"))
        {
          // A blank /ca: value leaves ShellCommandArguments null without setting Error.
          ShellCommandArguments = GetArgumentValue(arg);
        }
        else if (arg.StartsWith("/w:"))
        {
          try
          {
            var processIdArg = GetArgumentValue(arg);
            if (string.IsNullOrEmpty(processIdArg)) throw new ArgumentException();
            // Same list format as the wait command; an invalid list sets Error but parsing of
            // later switches carries on.
            ProcessIds = processIdArg.Split(',').Select(id => Convert.ToInt32(id)).ToArray();
          }
          catch (Exception)
          {
            Error = "Invalid process ID list";
          }
        }
        else
        {
          Error = "Invalid command argument: " + arg;
          break;
        }
      }
      // Checked last, so this message overrides any switch error when no path was given.
      if (BackupFilePath == null)
      {
        Error = "Backup file path not set";
      }
    }


    /// <summary>
    /// Takes the text after the first colon, so a drive letter survives: "/d: C:\Data " gives
    /// "C:\Data". A blank value gives null, which the /d:, /t: and /c: branches turn into an error.
    /// </summary>
    private static string GetArgumentValue(string arg)
    {
      var delimiter = arg.IndexOf(':');
      if (delimiter != -1)
      {
        var value = arg.Substring(delimiter + 1);
        if (value.Trim() != "")
        {
          return value.Trim();
        }
      }
      return null;
    }
  }

}
