/*
 * Runs CyveTorClientMigrator.exe as a separate process against an SQLite file shaped like the old
 * database, then reads the CyveTorCore.db it writes. CreateSourceDatabase builds that source with
 * the old tables and a few rows. RunMigrator passes the folders, source file and password on the
 * command line and turns the exit code into MigratorExitCodes. Rows reads the first column of each
 * row as text, so whole rows are compared as strings. One test checks the migrated timelines,
 * entities and documents; the other checks that a wrong or missing password gives PasswordNoMatch
 * and leaves no files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Oblatix.CyveTor.Tracker.Migration;
using Shared.Storage.SQLite;
using Xunit;

namespace CyveTor.Tests.Migrator
{
    public class MigratorProgramTests
    {
        /// <summary>
        /// Holds both a single and a double quote, so the test covers the command-line quoting in
        /// RunMigrator and a keyed file opened with such a password.
        /// </summary>
        internal const string Password = "pa'ss\"word";

        [Fact]
        public void Migrate_WritesTimelinesAndDocumentsIntoCyveTorCoreDb()
        {
            using (var temp = new TempFolder())
            {
                var sdf = CreateSourceDatabase(temp.Path);
                var dbDir = Path.Combine(temp.Path, "db");

                // The test folder itself is the temp folder (-t), so the check at the end covers
                // the migrator's temporary files.
                Assert.Equal(MigratorExitCodes.Success, RunMigrator(sdf, dbDir, temp.Path, Password));

                // Opening the result with the source password shows the new database is keyed with
                // that same password.
                using (var connection = SQLiteConnectionFactory.Open(Path.Combine(dbDir, "CyveTorCore.db"), Password))
                {
                    // Each old Timelines row becomes one Timeline whose SchemaName is the old
                    // Name; the source ids 1 and 2 carry over.
                    Assert.Equal(new[] { "1 CyveTor/Applications", "2 CyveTor/Tags" }, Rows(connection, "SELECT TimelineId || ' ' || SchemaName FROM Timeline ORDER BY TimelineId"));
                    // Ids restart at 1 per timeline and entity type: folder 10 becomes Folder 1 in
                    // timeline 1 and folder 20 becomes Folder 1 in timeline 2. Signed ARGB colors
                    // become hex without alpha: -65536 is 0xFFFF0000, giving "#FF0000". Times take
                    // the local value with an offset of local minus UTC: 09:00 local and 08:00 UTC
                    // give "09:00:00+01:00". Rows sort by EntityType as text, so Activity, Folder,
                    // Group and GroupList come in that order.
                    Assert.Equal(new[]
                    {
                        "1 Activity 1 {\"Name\":\"editor.exe\",\"GroupId\":1,\"TimeInterval\":{\"Start\":\"2024-03-04T09:00:00+01:00\",\"End\":\"2024-03-04T10:30:00+01:00\"}}",
                        "1 Folder 1 {\"Name\":\"Apps\",\"Color\":\"#FF0000\",\"Key\":\"Apps\"}",
                        "1 Group 1 {\"Name\":\"Editor\",\"Color\":\"#00FF00\",\"FolderId\":1,\"Key\":\"|\",\"DeleteWhenNotUsed\":false}",
                        "2 Activity 1 {\"GroupListId\":1,\"TimeInterval\":{\"Start\":\"2024-03-04T10:00:00+01:00\",\"End\":\"2024-03-04T11:00:00+01:00\"}}",
                        "2 Activity 2 {\"GroupId\":1,\"TimeInterval\":{\"Start\":\"2024-03-04T11:00:00+01:00\",\"End\":\"2024-03-04T11:15:00+01:00\"}}",
                        "2 Folder 1 {\"Name\":\"Projects\",\"Color\":\"#0000FF\",\"Key\":\"Projects\"}",
                        "2 Group 1 {\"Name\":\"ProjectX\",\"Color\":\"#FFFF00\",\"FolderId\":1,\"Key\":\"ProjectX\",\"DeleteWhenNotUsed\":false}",
                        "2 GroupList 1 {\"GroupIds\":[1],\"DeleteWhenNotUsed\":false}"
                    }, Rows(connection, "SELECT TimelineId || ' ' || EntityType || ' ' || EntityId || ' ' || [Values] FROM Entity ORDER BY TimelineId, EntityType, EntityId"));
                    // SettingsSerialized becomes quickbooks-settings and
                    // LastStopwatchTagSerialized becomes last-stopwatch-tag, with their JSON
                    // unchanged. The tag source's ClassName becomes ServiceProviderId and its
                    // ServerId moves into Settings. The cache's Tags and Timestamp become
                    // TagCombinations and CacheTimestamp. CommonConfigurationData produces no
                    // document.
                    Assert.Equal(new[]
                    {
                        "last-stopwatch-tag 1 {\"Tags\":[\"ProjectX\"],\"Notes\":\"writing\"}",
                        "quickbooks-settings 1 {\"JobItem\":\"Customer\",\"JobText\":\"Job\",\"IsItemUnderJob\":true,\"Billable\":true}",
                        "tag-source-instance 1 {\"TagSourceInstanceId\":1,\"ServiceProviderId\":\"ServerTags\",\"Name\":\"Team tags\",\"IsApprovedTagSource\":false,\"Settings\":{\"ServerId\":\"srv-1\"}}",
                        "tag-source-instance-cache 1 {\"TagCombinationListId\":1,\"CacheTimestamp\":\"cache-7\",\"TagCombinations\":[{\"Tags\":[\"a\",\"b\"],\"Notes\":\"n\"}]}"
                    }, Rows(connection, "SELECT DocumentType || ' ' || Id || ' ' || Body FROM Document ORDER BY DocumentType"));
                    // COUNT skips NULL, so "2" means both tag-source documents have a Timestamp
                    // and the two values differ.
                    Assert.Equal(new[] { "2" }, Rows(connection, "SELECT COUNT(DISTINCT Timestamp) FROM Document WHERE DocumentType LIKE 'tag-source-instance%'"));
                }
                // No file with .migrating in its name may be left in the folder given as -t.
                Assert.Empty(Directory.GetFiles(temp.Path, "*.migrating*"));
            }
        }

        [Fact]
        public void Migrate_WithWrongPassword_ExitsWithPasswordNoMatchAndLeavesNoDatabase()
        {
            using (var temp = new TempFolder())
            {
                var sdf = CreateSourceDatabase(temp.Path);
                var dbDir = Path.Combine(temp.Path, "db");

                // Here the temp folder is the database folder, so the final check also covers
                // temporary files. The second run passes no -pwd at all.
                Assert.Equal(MigratorExitCodes.PasswordNoMatch, RunMigrator(sdf, dbDir, dbDir, "wrong"));
                Assert.Equal(MigratorExitCodes.PasswordNoMatch, RunMigrator(sdf, dbDir, dbDir, null));

                // GetFiles throws when the folder is missing and lists only top-level files, so
                // this passes only if the folder exists with no files directly in it; the logs
                // subfolder does not count.
                Assert.Empty(Directory.GetFiles(dbDir));
            }
        }

        private static MigratorExitCodes RunMigrator(string sdf, string dbDir, string tempDir, string password)
        {
            // The same four switches are always passed; the source file goes in with -s.
            var arguments = string.Format("migrate -d \"{0}\" -l \"{1}\" -t \"{2}\" -s \"{3}\"", dbDir, Path.Combine(tempDir, "logs"), tempDir, sdf);
            // A null password leaves out -pwd entirely. An inner double quote is escaped as \" so
            // the command-line parser keeps it: pa'ss"word is passed as -pwd "pa'ss\"word".
            if (password != null)
                arguments += " -pwd \"" + password.Replace("\"", "\\\"") + "\"";
            // The migrator is expected beside the test assembly. UseShellExecute must be false for
            // output redirection to work.
            var startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CyveTorClientMigrator.exe"), arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                // All output is read before WaitForExit, so a full output pipe cannot block the
                // child while the test waits for it.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Console.WriteLine(output);
                // An exit code outside the enum still casts, but then equals no named value and
                // fails the assertion.
                return (MigratorExitCodes)process.ExitCode;
            }
        }

        /// <summary>
        /// DBNull.ToString() gives an empty string, so a NULL column reads as "".
        /// </summary>
        private static string[] Rows(SqliteConnection connection, string sql)
        {
            var rows = new List<string>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(reader.GetValue(0).ToString());
                }
            }
            return rows.ToArray();
        }

        /// <summary>
        /// An .sdf stand-in: an SQLite file keyed with the password, holding the old tables the
        /// migration reads.
        /// </summary>
        internal static string CreateSourceDatabase(string directory, string password = Password)
        {
            // Despite the .sdf name, this is an SQLite file; the migrator test relies on the SqlCe
            // classes that open .sdf files as SQLite.
            var path = Path.Combine(directory, "old.sdf");
            // Opened with the password, so the file is keyed; a wrong key later fails to open it.
            using (var connection = SQLiteConnectionFactory.Open(path, password))
            {
                Execute(connection, @"
CREATE TABLE ctlSettings (Id TEXT, Settings TEXT, Value TEXT);
CREATE TABLE Timelines (Id INTEGER, Name TEXT, Color TEXT, IsCommon INTEGER, IsShared INTEGER, Sequence INTEGER, ServerId INTEGER);
CREATE TABLE Folders (Id INTEGER, TimelineID INTEGER, Name TEXT, Color TEXT, Key TEXT, Sequence INTEGER, Type INTEGER, IsNested INTEGER, IsCascadeSupported INTEGER, ParentId INTEGER, AutoStarts TEXT, AutoStops TEXT);
CREATE TABLE Groups (Id INTEGER, FolderId INTEGER, Sequence INTEGER, Name TEXT, Color TEXT, Type TEXT, Key TEXT, TagTreatment TEXT, WithRuleAction TEXT, ShortcutKey TEXT, ThumbnailTagApply INTEGER);
CREATE TABLE GroupLists (Id INTEGER, GroupId INTEGER, Subject TEXT, UpdatedDateTime TEXT, StateType INTEGER, State TEXT, IgnoreStateChecksums INTEGER, CurrentTagId INTEGER, CurrentTagSource TEXT);
CREATE TABLE GroupListItems (Id INTEGER, GroupListId INTEGER, DateTime TEXT, Duration INTEGER, Type INTEGER, ServerId INTEGER);
CREATE TABLE GroupListUsedTags (GroupListItemId INTEGER, TagId INTEGER, TagSource TEXT, Sequence INTEGER);
CREATE TABLE GroupListItemAnnotations (GroupListItemId INTEGER, Text TEXT, Sequence INTEGER);
CREATE TABLE Activities (Id INTEGER, TimelineID INTEGER, UtcStartTime TEXT, UtcEndTime TEXT, LocalStartTime TEXT, LocalEndTime TEXT, LocalDayOfYearId INTEGER, RawTimeZoneOffsetValues TEXT, Type INTEGER, CreateType INTEGER, CreationType INTEGER, GroupId INTEGER, GroupName TEXT, GroupType INTEGER, GroupKey TEXT, GroupTagTreatment INTEGER, Details TEXT, Uids TEXT, ContainsUnknownIds INTEGER, AdjustedStartTime TEXT, AdjustedEndTime TEXT, IsBelongsToCommonTimeline INTEGER);
CREATE TABLE [refs.TagSourceInstanceDocuments] (ClassName TEXT, DisplayName TEXT, Key TEXT, ServerId TEXT, LatestImportDate TEXT, LatestSuccessfulImportDate TEXT, IsEnabled INTEGER, Customizations TEXT, UpgradeInfo TEXT, DeletedOnServer INTEGER, ClientDeletedAfter INTEGER, AccountInfo TEXT, StateInfo TEXT, InstanceSettings TEXT, InstanceDescription TEXT);
CREATE TABLE TagSourceInstanceCacheDocument (SerializedDocument TEXT, TagSourceInstanceId INTEGER);");
                // This row fills Settings rather than Value and has no counterpart among the
                // expected documents.
                Execute(connection, "INSERT INTO ctlSettings (Id, Settings, Value) VALUES (@Id, @Settings, NULL)", "CommonConfigurationData", "{\"DatabaseId\":\"db-1\"}");
                Execute(connection, "INSERT INTO ctlSettings (Id, Value) VALUES (@Id, @Value)", "SettingsSerialized", "{\"JobItem\":\"Customer\",\"JobText\":\"Job\",\"IsItemUnderJob\":true,\"Billable\":true}");
                Execute(connection, "INSERT INTO ctlSettings (Id, Value) VALUES (@Id, @Value)", "LastStopwatchTagSerialized", "{\"Tags\":[\"ProjectX\"],\"Notes\":\"writing\"}");
                Execute(connection, "INSERT INTO Timelines (Id, Name, Sequence) VALUES (@Id, @Name, @Sequence)", 1, "CyveTor/Applications", 1);
                Execute(connection, "INSERT INTO Timelines (Id, Name, Sequence) VALUES (@Id, @Name, @Sequence)", 2, "CyveTor/Tags", 2);
                // Fixed Sequence, Type and flags; the values bind by position to Id, TimelineID,
                // Name, Color and Key.
                const string folder = "INSERT INTO Folders (Id, TimelineID, Name, Color, Key, Sequence, Type, IsNested, IsCascadeSupported) VALUES (@Id, @TimelineID, @Name, @Color, @Key, 1, 0, 0, 0)";
                Execute(connection, folder, 10, 1, "Apps", "-65536", "k-apps");
                Execute(connection, folder, 20, 2, "Projects", "-16776961", "k-projects");
                const string group = "INSERT INTO Groups (Id, FolderId, Sequence, Name, Color, Type, Key, TagTreatment, WithRuleAction) VALUES (@Id, @FolderId, 1, @Name, @Color, 'g', @Key, 't', 'w')";
                Execute(connection, group, 100, 10, "Editor", "-16711936", "editor");
                Execute(connection, group, 200, 20, "ProjectX", "-256", "project-x");
                // Group list 300 hangs under group 200 and becomes GroupList 1 with GroupIds [1]
                // in timeline 2.
                Execute(connection, "INSERT INTO GroupLists (Id, GroupId, Subject, UpdatedDateTime) VALUES (@Id, @GroupId, 'List', '2024-03-01 08:00:00')", 300, 200);
                // The shared activity row takes values in this order: Id, TimelineID, UTC start
                // and end, local start and end, GroupId, GroupName and GroupType.
                const string activity = "INSERT INTO Activities (Id, TimelineID, UtcStartTime, UtcEndTime, LocalStartTime, LocalEndTime, LocalDayOfYearId, Type, CreateType, CreationType, GroupId, GroupName, GroupType, ContainsUnknownIds) VALUES (@Id, @TimelineID, @UtcStart, @UtcEnd, @LocalStart, @LocalEnd, 64, 0, 0, 0, @GroupId, @GroupName, @GroupType, 0)";
                Execute(connection, activity, 1000, 1, "2024-03-04 08:00:00", "2024-03-04 09:30:00", "2024-03-04 09:00:00", "2024-03-04 10:30:00", 100, "editor.exe", 1);
                // GroupId 300 here names the group list, marked by GroupType 2, so it becomes
                // GroupListId 1. Activity 2001 has GroupType 1 and becomes GroupId 1.
                Execute(connection, activity, 2000, 2, "2024-03-04 09:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 11:00:00", 300, "List", 2);
                Execute(connection, activity, 2001, 2, "2024-03-04 10:00:00", "2024-03-04 10:15:00", "2024-03-04 11:00:00", "2024-03-04 11:15:00", 200, "ProjectX", 1);
                // Key "5" is matched by the cache row's TagSourceInstanceId 5 below; both end up
                // with id 1.
                Execute(connection, "INSERT INTO [refs.TagSourceInstanceDocuments] (ClassName, DisplayName, Key, ServerId) VALUES (@ClassName, @DisplayName, @Key, @ServerId)", "ServerTags", "Team tags", "5", "srv-1");
                Execute(connection, "INSERT INTO TagSourceInstanceCacheDocument (SerializedDocument, TagSourceInstanceId) VALUES (@Document, @Id)", "{\"Tags\":[{\"Tags\":[\"a\",\"b\"],\"Notes\":\"n\"}],\"Timestamp\":\"cache-7\"}", 5);
            }
            return path;
        }

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // For the folder insert this yields @Id, @TimelineID, @Name, @Color and @Key; the
                // table script has no @ and takes no values.
                var names = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+");
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue(names[i].Value, values[i]);
                command.ExecuteNonQuery();
            }
        }
    }
}
