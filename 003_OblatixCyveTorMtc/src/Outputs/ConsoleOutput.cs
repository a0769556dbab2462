using System;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Mtc.Outputs
{
    /// <summary>
    /// Writes straight to the console; buffering and console mode do nothing here.
    /// </summary>
    public class ConsoleOutput : IOutput
    {
        public void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(format, args);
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
