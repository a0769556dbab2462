/*
 * Blocks until none of the given process IDs is running, then hands back an optional shell command
 * for the caller. Arguments are parsed by WaitCommandArguments; any parse error is printed and an
 * empty result is returned without waiting. Cancellation is checked before parsing and on each
 * one-second poll, so a cancelled wait ends by throwing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Common;

namespace Oblatix.CyveTor.Mtc.Commands.Restart
{
  public class WaitCommand : ICommand
  {
    private readonly ApplicationSettings _applicationSettings;
    private readonly CommandExecutionContext _executionContext;
    public string Info
    {
      get { return "Waits for CyveTor to stop"; }
    }

    public bool CanCancel
    {
      get { return true; }
    }

    public WaitCommand(ApplicationSettings applicationSettings, CommandExecutionContext executionContext)
    {
      _applicationSettings = applicationSettings;
      _executionContext = executionContext;
    }

    public void Help()
    {
      Output.WriteLine(Info);
      Output.WriteLine("Usage: mtc wait <process id list> [/c:<shell command>] [/ca:<shell command args>]");
      Output.WriteLine();
      Output.WriteLine("  <process id list>        Comma-separated id list of processes to wait");
      Output.WriteLine("  /c:<shell command>       Shell command to execute after wait completes");
      Output.WriteLine("  /ca:<shell command args> Shell command arguments");
      Output.WriteLine();
      Output.WriteLine("Example:  mtc wait 1056,3094");
    }

    public CommandResult Execute(string[] args)
    {
      _executionContext.CancellationToken.ThrowIfCancellationRequested();

      var arguments = new WaitCommandArguments(args);
      if (!string.IsNullOrEmpty(arguments.Error))
      {
        Output.WriteLine(arguments.Error);
        return new CommandResult();
      }
      Output.WriteLine("Waiting for CyveTor to stop...");
      // Each pass takes a fresh snapshot of all running processes; if none of the listed IDs is
      // running at the start, the wait ends at once.
      while (Process.GetProcesses().Select(p => p.Id).Any(id => arguments.ProcessIds.Contains(id)))
      {
        _executionContext.CancellationToken.ThrowIfCancellationRequested();
        Thread.Sleep(1000);
      }

      // The shell command is only packaged as a ProcessStartInfo here, not started; with no /c:
      // option the start info is null.
      return new CommandResult(arguments.ShellCommand == null ? null : new ProcessStartInfo(arguments.ShellCommand, arguments.ShellCommandArguments), false);
    }
  }
}
