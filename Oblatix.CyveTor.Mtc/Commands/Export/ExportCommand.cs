/*
 * Runs the export command: it parses the arguments, connects to the tracker through the shared
 * MessageClient, and sends one export request. It then prints progress percentages as progress
 * responses arrive, and disconnects at the end. Execute blocks on ExecuteAsync. Argument errors,
 * connection timeouts and export failures are printed, and export failures are also logged; every
 * path returns an empty CommandResult.
 */
using Oblatix.CyveTor.Common.Export.Messaging;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Mtc.Commands.Export
{
    public class ExportCommand : ICommand
    {
        /// <summary>
        /// Month and day may have one or two digits, so both "2017-1-1" and "2017-01-31" parse.
        /// </summary>
        public const string InputDateFormat = "yyyy-M-d";

        private readonly MessageClient _messageClient;

        public string Info { get { return "Exports timeline activities"; } }

        /// <summary>
        /// Execute always passes CancellationToken.None, so a run cannot be cancelled from here.
        /// </summary>
        public bool CanCancel { get { return false; } }

        public ExportCommand(MessageClient messageClient)
        {
            _messageClient = messageClient;
        }

        public void Help()
        {
            Output.WriteLine(this.Info);
            Output.WriteLine();
            Output.WriteLine("Usage: mtc export <timeline schema> <file path> [/fd:<from date>] [/td:<to date>]");
            Output.WriteLine("                                                [/tab]");
            Output.WriteLine();
            Output.WriteLine("  <timeline schema>        Schema of local timeline to export");
            Output.WriteLine("                           Available schemas:");
            Output.WriteLine("                           CyveTor/Tags");
            Output.WriteLine("                           CyveTor/ComputerUsage");
            Output.WriteLine("                           CyveTor/Applications");
            Output.WriteLine("                           CyveTor/Documents");
            Output.WriteLine("  <file path>              Full path with file name");
            Output.WriteLine("  /fd:<from date>          From date (yyyy-mm-dd)");
            Output.WriteLine("  /td:<to date>            To date (yyyy-mm-dd)");
            Output.WriteLine("  /tab                     Use Tab-separated values(TSV) format ");
            Output.WriteLine("                           (default format is Comma-separated values(CSV))");
            Output.WriteLine();
            Output.WriteLine("Example: mtc export CyveTor/Tags C:\\path\\filename.csv /fd:2017-1-1 /td:2017-1-31");
        }

        public CommandResult Execute(string[] args)
        {
            // Blocks the calling thread until the whole asynchronous export, including the
            // disconnect, has finished.
            return ExecuteAsync(args, CancellationToken.None).Result;
        }

        public async Task<CommandResult> ExecuteAsync(string[] args, CancellationToken cancellationToken)
        {
            var arguments = new ExportCommandArguments(args);
            // When the arguments are invalid, only the error is printed and no connection is
            // attempted.
            if (!string.IsNullOrEmpty(arguments.Error))
            {
                Output.WriteLine(arguments.Error);
                return new CommandResult();
            }

            try
            {
                try
                {
                    // If the tracker does not answer within one second, this user-facing message
                    // replaces a logged error. The outer finally still runs.
                    await _messageClient.ConnectAsync(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                    Output.WriteLine("Unable to establish connection with CyveTor Tracker. Export command requires CyveTor Tracker to be running.");
                    return new CommandResult();
                }

                // Sort order is fixed to ascending and overnight inactivity is fixed to hidden;
                // the command line cannot change either.
                await ExportAsync(arguments.TimelineSchema, arguments.FilePath, arguments.From,
                    arguments.To, arguments.Delimiter, true, false, cancellationToken).ConfigureAwait(false);
            }
            catch (MessageHandlerException x)
            {
                ApplicationLog.WriteError(x);
                Output.WriteLine(string.Format("Error exporting timeline: {0}\nSee log for more details:\n{1}", x.ExceptionInfo.Message, ApplicationLog.FilePath));
            }
            catch (Exception x)
            {
                ApplicationLog.WriteError(x);
                Output.WriteLine(string.Format("Error exporting timeline: {0}\nSee log for more details:\n{1}", x.Message, ApplicationLog.FilePath));
            }
            finally
            {
                // Disconnects only when connected; for example, after a connection timeout there
                // is nothing to close.
                if (_messageClient.IsConnected)
                {
                    await _messageClient.DisconnectAsync(cancellationToken).ConfigureAwait(false);
                }
            }

            return new CommandResult();
        }

        private async Task ExportAsync(string timelineSchema, string fileName, int? fromDate, int? toDate, ExportFileDelimiter fileDelimiter, bool orderAscending, bool showOvernightInactivity, CancellationToken cancellationToken)
        {
            // Starting at -1 guarantees that the first progress value, even 0, is printed.
            var lastReportedProgress = -1;
            // Each progress response streamed back for the request is handed to ReportProgress.
            await _messageClient.EnumerateAsync<ExportActivityProgressResponse>(new ExportActivityRequest(timelineSchema, fileName, fromDate, toDate, fileDelimiter, orderAscending, showOvernightInactivity),
                (t, ct) =>
                {
                    ReportProgress(t.CurrentProgress, t.MaximumProgress);
                    return Task.FromResult(true);
                }, cancellationToken).ConfigureAwait(false);

            // Forces a final 100% once the enumeration completes. If 100 was already printed, the
            // duplicate check suppresses it.
            ReportProgress(100, 100);

            void ReportProgress(int currentProgress, int maximumProgress)
            {
                // Rounds to one decimal place before scaling, so progress moves in steps of 10.
                // For example, 37 of 100 gives 0.37, which rounds to 0.4 and prints 40.
                var progress = (int)(Math.Round(((double)currentProgress / maximumProgress), 1) * 100);
                // Printing only changed values keeps many responses from producing repeated
                // identical lines.
                if (progress != lastReportedProgress)
                {
                    DisplayProgress(lastReportedProgress = progress);
                }
            }
        }

        private static void DisplayProgress(int progress)
        {
            Output.WriteLine(string.Format("{0}%", progress));
        }
    }
}
