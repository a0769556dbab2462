/*
 * Carries the cancellation token that Program registers in the container, so components resolved
 * there can receive it.
 */
using System.Threading;

namespace Oblatix.CyveTor.Mtc.Commands
{
    public class CommandExecutionContext
    {
        public CancellationToken CancellationToken { get; }

        public CommandExecutionContext(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }
    }
}
