/*
 * Prints command-line help: either the general usage line with a table of every other command the
 * factory can create, or the chosen command's own Help text. Execute switches on console mode and
 * buffers output, so whatever either path writes is flushed together at the end.
 */
using System;
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.Help
{
  public class HelpCommand : ICommand
  {
    private readonly CommandFactory _commandFactory;
    public string Info
    {
      get { return "Displays help for selected command"; }
    }

    public bool CanCancel
    {
      get { return false; }
    }

    public HelpCommand(CommandFactory commandFactory)
    {
      _commandFactory = commandFactory;
    }

    public void Help()
    {
      Output.WriteLine("usage: mtc help <command>");
    }

    public CommandResult Execute(string[] args)
    {
      Output.SetConsoleMode(true);
      Output.StartBuffer();
      // A missing or empty argument list, or a name the factory returns null for, falls through to
      // the general listing.
      var selectedCommand = args == null || args.Length == 0 ? null : _commandFactory.Create(args[0]);
      if (selectedCommand == null)
      {
        DisplayHelp();
      }
      else
      {
        selectedCommand.Help();
      }
      Output.FlushBuffer();

      return new CommandResult();
    }

    public void DisplayHelp()
    {
      Output.WriteLine("usage: mtc [/ui] <command> [<args>]");
      Output.WriteLine();
      Output.WriteLine("Available commands:");
      // Comparing runtime types keeps the help command out of its own list.
      foreach (var command in _commandFactory.CreateAll().Where(c => c.GetType() != GetType()).ToArray())
      {
        // Names are left-aligned in 12 characters so descriptions line up; a longer name just
        // pushes its description right.
        Output.WriteLine("  {0, -12} {1}", _commandFactory.GetCommandName(command.GetType()).ToLowerInvariant(),
                         command.Info);
      }
      Output.WriteLine();
      Output.WriteLine("Run 'mtc help <command>' for more help on each command.");
    }
  }
}
