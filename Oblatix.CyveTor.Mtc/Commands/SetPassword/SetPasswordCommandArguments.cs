/*
 * Parses the setpassword switches into properties that SetPasswordCommand reads: a new password,
 * database and temporary directories, a shell command with arguments and a process ID list. A
 * single pass sets each value, and a repeated switch replaces the earlier value. A bad path or
 * shell command stops parsing with an error. No argument is required, so an empty args array gives
 * all nulls and no error.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.SetPassword
{
  public class SetPasswordCommandArguments
  {
    public string Error { get; private set; }
    public string DatabaseDirectory { get; private set; }
    public string TemporaryDirectory { get; private set; }
    public string NewPassword { get; private set; }
    public string ShellCommand { get; private set; }
    public string ShellCommandArguments { get; private set; }
    public int[] ProcessIds { get; private set; }

    public SetPasswordCommandArguments(string[] args)
    {
      // Unlike the other commands, every argument here is a switch; there is no positional
      // argument.
      foreach (var arg in args)
      {
        // Unlike /t:, /d: and /c:, a blank /p: value is accepted and leaves NewPassword null.
        if (arg.StartsWith("/p:"))
          NewPassword = GetArgumentValue(arg);
        else if (arg.StartsWith("/t:"))
        {
          TemporaryDirectory = GetArgumentValue(arg);
          if (string.IsNullOrEmpty(TemporaryDirectory))
          {
            Error = "Invalid temporary directory";
            // Returning stops at the first invalid path or command, so later switches are not
            // read.
            return;
          }
        }
        else if (arg.StartsWith("/d:"))
        {
          DatabaseDirectory = GetArgumentValue(arg);
          if (string.IsNullOrEmpty(DatabaseDirectory))
          {
            Error = "Invalid database directory";
            return;
          }
        }
        else if (arg.StartsWith("/c:"))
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
        else if (arg.StartsWith("/w:"))
        {
          try
          {
            var processIdArg = GetArgumentValue(arg);
            if (string.IsNullOrEmpty(processIdArg)) throw new ArgumentException();
            ProcessIds = processIdArg.Split(',').Select(id => Convert.ToInt32(id)).ToArray();
          }
          catch (Exception)
          {
            // Parsing carries on after a bad process ID list, so a later switch error can replace
            // this message.
            Error = "Invalid process ID list";
          }
        }
        else
        {
          Error = "Invalid command argument: " + arg;
          return;
        }
      }
    }

    /// <summary>
    /// Same parsing as the other argument classes: "/p: secret " yields "secret". Only the first
    /// colon splits, so "/d:C:\Db" keeps "C:\Db".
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
