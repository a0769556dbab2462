/*
 * Runs mtc's export command end to end against a real tracker process. The test first seeds a core
 * database with two timelines, one group and several activities. It then runs an export before any
 * tracker is running, to get the connection error. Next it starts the tracker executable on the
 * same data folder and instance name, and checks the progress lines, CSV output, tab-separated
 * output and an unknown-schema error. The tracker prints a "Listening on pipe" line on standard
 * output, and the test reads one such line before each export. Keep those reads in step with the
 * exports, or ReadLine will wait for a line that never comes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Timelines;
using Xunit;

namespace CyveTor.Tests.Mtc
{
    public class ExportCommandTests
    {
        [Fact]
        public void ExportAsksTheRunningTrackerToWriteTheActivitiesOfTheDateRange()
        {
            using (var dir = new TempFolder())
            {
                // A new instance name, given to both MtcHost and the tracker, pairs these two with
                // each other and with no other running instance.
                var instance = "test-" + Guid.NewGuid().ToString("N");
                CreateCoreDatabase(Path.Combine(dir.Path, "CyveTorCore.db"));
                var file = Path.Combine(dir.Path, "export.csv");

                using (var mtc = new MtcHost(dir.Path, instance))
                {
                    // No tracker has been started yet, so this call must only print the connection
                    // error.
                    mtc.Run("export", "CyveTor/Applications", file);
                    Assert.Equal(new[] { "Unable to establish connection with CyveTor Tracker. Export command requires CyveTor Tracker to be running." }, mtc.Lines);

                    using (var tracker = StartTracker(dir.Path, instance))
                    {
                        try
                        {
                            // Both /fd and /td are 2024-3-4, so the browser activity on the 5th
                            // and the Tags timeline activity are left out. Mail is kept although
                            // it ends on the 5th. Rows come out by start time, so entity 2
                            // (editor) comes before entity 1 (mail). Mail's name comes from Group
                            // 1 through its GroupId. The comma in "editor, v2" makes the CSV quote
                            // the value.
                            mtc.Run("export", "CyveTor/Applications", file, "/fd:2024-3-4", "/td:2024-3-4");
                            Assert.Equal(new[] { "50%", "100%" }, mtc.Lines);
                            Assert.Equal(new[]
                            {
                                "Name,Start,End,Duration",
                                "\"editor, v2\",2024-03-04 09:00:00,2024-03-04 10:30:00,01:30:00",
                                "mail,2024-03-04 23:00:00,2024-03-05 00:15:00,01:15:00"
                            }, File.ReadAllLines(file));

                            // The stand-in listens again once a connection has ended.
                            WaitUntilListening(tracker);
                            // With no date switches, the file has a header plus three rows
                            // (editor, mail, browser): four lines in all. The Tags timeline is
                            // still left out, and /tab separates fields with tabs.
                            mtc.Run("export", "CyveTor/Applications", file, "/tab");
                            Assert.Equal("mail\t2024-03-04 23:00:00\t2024-03-05 00:15:00\t01:15:00", File.ReadAllLines(file)[2]);
                            Assert.Equal(4, File.ReadAllLines(file).Length);

                            WaitUntilListening(tracker);
                            mtc.Run("export", "CyveTor/Unknown", file);
                            Assert.StartsWith("Error exporting timeline: Timeline with schema 'CyveTor/Unknown' does not exist.", mtc.Text);
                        }
                        finally
                        {
                            // Kill runs in finally, so a failed assertion does not leave the
                            // tracker process running.
                            tracker.Kill();
                        }
                    }
                }
            }
        }

        private static Process StartTracker(string dataDir, string instance)
        {
            // The tracker is started from the test's output folder. The /datadir switch is quoted
            // so a temp path with spaces stays one argument. UseShellExecute is false because
            // standard output can only be redirected that way.
            var tracker = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyveTorTracker.exe"),
                string.Format("\"/datadir:{0}\" /instance:{1}", dataDir, instance))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            WaitUntilListening(tracker);
            return tracker;
        }

        private static void WaitUntilListening(Process tracker)
        {
            // Reads exactly one line, blocking until the tracker writes it.
            Assert.StartsWith("Listening on pipe", tracker.StandardOutput.ReadLine());
        }

        private static void CreateCoreDatabase(string path)
        {
            // The initialization service creates the core schema, and Wait blocks until it
            // finishes so the inserts below find their tables.
            var storage = new StorageConfigurationService(new StorageConfiguration(path, null));
            new DatabaseInitializationService(storage).StartAsync(CancellationToken.None).Wait();
            using (var connection = storage.OpenConnection())
            {
                Execute(connection, "INSERT INTO Timeline (TimelineId, SchemaName) VALUES (1, @value)", "CyveTor/Applications");
                Execute(connection, "INSERT INTO Timeline (TimelineId, SchemaName) VALUES (2, @value)", "CyveTor/Tags");
                // The Entity columns are positional: timeline id, kind, id, JSON. Activities in
                // timelines 1 and 2 can reuse the same ids.
                Execute(connection, "INSERT INTO Entity VALUES (1, 'Group', 1, @value)", "{\"Name\":\"mail\"}");
                Execute(connection, "INSERT INTO Entity VALUES (1, 'Activity', 1, @value)", Activity("\"GroupId\":1", "2024-03-04T23:00:00+01:00", "2024-03-05T00:15:00+01:00"));
                Execute(connection, "INSERT INTO Entity VALUES (1, 'Activity', 2, @value)", Activity("\"Name\":\"editor, v2\"", "2024-03-04T09:00:00+01:00", "2024-03-04T10:30:00+01:00"));
                Execute(connection, "INSERT INTO Entity VALUES (1, 'Activity', 3, @value)", Activity("\"Name\":\"browser\"", "2024-03-05T08:00:00+01:00", "2024-03-05T09:00:00+01:00"));
                Execute(connection, "INSERT INTO Entity VALUES (2, 'Activity', 1, @value)", Activity("\"GroupId\":1", "2024-03-04T12:00:00+01:00", "2024-03-04T13:00:00+01:00"));
            }
        }

        private static string Activity(string name, string start, string end)
        {
            // For example, Activity("\"Name\":\"browser\"", s, e) gives
            // {"Name":"browser","TimeInterval":{"Start":"s","End":"e"}}. The name argument is
            // inserted as a raw JSON fragment.
            return "{" + name + ",\"TimeInterval\":{\"Start\":\"" + start + "\",\"End\":\"" + end + "\"}}";
        }

        private static void Execute(SqliteConnection connection, string sql, string value)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // The JSON goes in as a parameter, so its quotes and braces need no SQL escaping.
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
        }
    }
}
