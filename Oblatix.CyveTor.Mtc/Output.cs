/*
 * A static fan-out that hands every write, buffer and console-mode call to each IOutput in Outs,
 * in list order. Program fills Outs at startup with the window or console output first and then
 * the log output.
 */
using System;
using System.Collections.Generic;
using Oblatix.CyveTor.Mtc.Outputs;

namespace Oblatix.CyveTor.Mtc
{
    public static class Output
    {
        public static List<IOutput> Outs { get; private set; }

        static Output()
        {
            Outs = new List<IOutput>();
        }

        public static void WriteLine()
        {
            // An empty format with no args is passed on as is, and the window ignores empty
            // writes.
            WriteLine("");
        }

        public static void WriteLine(string format, params object[] args)
        {
            EachOutput(o => o.WriteLine(format, args));
        }

        public static void StartBuffer()
        {
            EachOutput(o => o.StartBuffer());
        }

        public static void FlushBuffer()
        {
            EachOutput(o => o.FlushBuffer());
        }

        public static void SetConsoleMode(bool consoleMode)
        {
            EachOutput(o => o.SetConsoleMode(consoleMode));
        }

        private static void EachOutput(Action<IOutput> action)
        {
            foreach (var output in Outs)
            {
                action(output);
            }
        }
    }
}
