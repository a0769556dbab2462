/*
 * Forwards each output line to the application log as an info entry. Buffering and console mode
 * have no effect here.
 */
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Mtc.Outputs
{
    public class ApplicationLogOutput : IOutput
    {
        public void WriteLine(string format, params object[] args)
        {
            ApplicationLog.WriteInfo(format, args);
        }

        public void StartBuffer()
        {
        }

        public void FlushBuffer()
        {
        }

        public void SetConsoleMode(bool consoleMode)
        {
        }
    }
}
