/*
 * Parses the wait command's arguments: a comma-separated ID list first, then /c: and /ca: options
 * in any order. Problems are reported through Error rather than thrown, and the first invalid
 * option stops parsing.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.Restart
{
  public class WaitCommandArguments
  {
    public string Error { get; private set; }
    public int[] ProcessIds { get; private set; }
    public string ShellCommand { get; private set; }
    public string ShellCommandArguments { get; private set; }

    public WaitCommandArguments(string[] args)
    {
      if (args.Length != 0)
      {
        try
        {
          // For example "1056,3094" yields [1056, 3094]; a piece that is not an integer makes
          // Convert throw, which is caught below.
          ProcessIds = args[0].Split(',').Select(id => Convert.ToInt32(id)).ToArray();
        }
        catch (Exception)
        {
          Error = "Invalid process ID list";
        }
      }

      foreach (var arg in args.Skip(1))
      {
        if (arg.StartsWith("/c:"))
        {
          ShellCommand = GetArgumentValue(arg);
          if (string.IsNullOrEmpty(ShellCommand))
          {
            Error = "Invalid shell command";
            return;
          }
        }
        else if (arg.StartsWith("/ca:"))
        {
          ShellCommandArguments = GetArgumentValue(arg);
        }
        else
        {
          Error = "Invalid command argument: " + arg;
          return;
        }
      }
      // An invalid /c: value or an unknown option returns earlier, so this check runs only when
      // every option was accepted.
      if (ProcessIds == null || ProcessIds.Length == 0)
      {
        Error = "Missing process ID list";
      }
    }

    /// <summary>
    /// Splits at the first colon, so /c:C:\tools\run.cmd gives C:\tools\run.cmd; a value that is
    /// empty or only whitespace gives null.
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
