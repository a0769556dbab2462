using System;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Mtc.Outputs
{
    /// <summary>
    /// Writes straight to the console, text without arguments as it is; buffering and console mode
    /// do nothing here.
    /// </summary>
    public class ConsoleOutput : IOutput
    {
        public void WriteLine(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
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
