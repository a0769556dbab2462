/*
 * Tells Program what to do after a command ends: which process to start, if any, and whether the
 * window waits for its Close button.
 */
using System.Diagnostics;

namespace Oblatix.CyveTor.Mtc.Commands
{
    public class CommandResult
    {
        public ProcessStartInfo ProcessStartInfo { get; private set; }
        public bool WaitForCloseButton { get; private set; }

        public CommandResult() : this(null, true)
        {
        }

        public CommandResult(ProcessStartInfo processStartInfo, bool waitForCloseButton)
        {
            ProcessStartInfo = processStartInfo;
            WaitForCloseButton = waitForCloseButton;
        }
    }
}
