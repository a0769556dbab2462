/*
 * Parses the export command's arguments. The timeline schema and file path are positional, and the
 * options are /fd:, /td: and /tab. Dates must match ExportCommand.InputDateFormat in the current
 * culture and are stored as ints through Date. A bad option stops parsing at once. The final
 * checks do not return, so when several fail, the last one wins: with no arguments, Error ends up
 * as "File path not set".
 */
using Oblatix.CyveTor.Shared;
using System;
using System.Globalization;
using System.Linq;

namespace Oblatix.CyveTor.Mtc.Commands.Export
{
    public class ExportCommandArguments
    {
        public string Error { get; }

        public string TimelineSchema { get; }

        public string FilePath { get; }

        public int? From { get; }

        public int? To { get; }

        public ExportFileDelimiter Delimiter { get; }

        public ExportCommandArguments(string[] args)
        {
            // Both positional values are needed; with only one argument, neither is set and no
            // options are read.
            if (args.Length > 1)
            {
                TimelineSchema = args[0];
                FilePath = args[1];
            }

            foreach (var option in args.Skip(2))
            {
                if (option.StartsWith("/fd:"))
                {
                    // A missing or blank value makes GetArgumentValue return null, which
                    // TryParseExact rejects.
                    if(!DateTime.TryParseExact(GetArgumentValue(option), ExportCommand.InputDateFormat, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.AssumeLocal, out var date))
                    {
                        Error = "Invalid 'from date' parameter";
                        return;
                    }
                    From = (int)new Date(date);
                }
                else if (option.StartsWith("/td:"))
                {
                    if(!DateTime.TryParseExact(GetArgumentValue(option), ExportCommand.InputDateFormat, DateTimeFormatInfo.CurrentInfo, DateTimeStyles.AssumeLocal, out var date))
                    {
                        Error = "Invalid 'to date' parameter";
                        return;
                    }
                    To = (int)new Date(date);
                }
                else if (option == "/tab")
                {
                    Delimiter = ExportFileDelimiter.TabSeparated;
                }
                else
                {
                    Error = "Invalid command argument: " + option;
                    return;
                }
            }

            if (TimelineSchema == null)
            {
                Error = "Timeline schema not set";
            }

            if (FilePath == null)
            {
                Error = "File path not set";
            }

            // A date range needs both ends; giving only one is an error.
            if (From.HasValue || To.HasValue)
            {
                if (!From.HasValue || !To.HasValue)
                {
                    Error = "When limiting export date, both 'from' and 'to' parameters have to be specified.";
                }
            }
        }

        private static string GetArgumentValue(string arg)
        {
            var index = arg.IndexOf(':');
            if (index != -1)
            {
                var value = arg.Substring(index + 1);
                if (value.Trim() != "")
                {
                    return value.Trim();
                }
            }

            return null;
        }
    }
}
