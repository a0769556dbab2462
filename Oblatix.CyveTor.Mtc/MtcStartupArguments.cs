/*
 * Splits the command line into the /ui flag, a command name and the arguments that follow it.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Mtc
{
    public class MtcStartupArguments
    {
        private const string UiToken = "/ui";

        public bool Ui { get; set; }

        public string Command { get; set; }

        public string[] CommandArgs { get; set; }

        public string[] AllArguments { get; set; }

        public MtcStartupArguments(string[] args)
        {
            AllArguments = args;
            int commandIndex = 0;

            foreach (var arg in args)
            {
                // This is incremented before the checks, so Skip(commandIndex) starts after the
                // current argument. For example, "/ui backup x" reaches "backup" at 2 and gives
                // CommandArgs ["x"].
                commandIndex++;

                if (arg.EqualsIgnoringCase(UiToken))
                {
                    Ui = true;
                }
                else if (!arg.StartsWith("/"))
                {
                    Command = arg;
                    CommandArgs = args.Skip(commandIndex).ToArray();
                    return;
                }
            }
        }
    }
}
