/*
 * Contract for an mtc command: description, help output, synchronous execution and cancellation
 * support.
 */
namespace Oblatix.CyveTor.Mtc.Commands
{
    public interface ICommand
    {
        string Info { get; }

        void Help();

        CommandResult Execute(string[] args);

        bool CanCancel { get; }
    }
}
