/*
 * Exercises mtc's help, wait, backup, restore and setpassword commands through MtcHost, each test
 * in its own temp folder. The databases are small SQLite files with a one-row Marker table. Each
 * marker value shows which file ended up at which path and whether it opens with a given password.
 * Restore tests reuse MigratorProgramTests to build an old .sdf source and its password.
 * MtcHost.Run clears Lines, so each assertion sees only the output of the latest run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using CyveTor.Tests.Migrator;
using Oblatix.CyveTor.Tracker.Migration;
using Shared.Storage.SQLite;
using Xunit;

namespace CyveTor.Tests.Mtc
{
    public class MtcCommandTests
    {
        [Fact]
        public void HelpListsCommandsAndShowsUsageOfOne()
        {
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(dir.Path))
            {
                mtc.Run("help");
                // Listed commands are the lines indented by two spaces, and the first word of each
                // is the name. The names are sorted so the printed order does not matter.
                var listed = mtc.Lines.Where(l => l.StartsWith("  ")).Select(l => l.Trim().Split(' ')[0]).ToArray();
                Assert.Equal(new[] { "backup", "export", "restore", "setpassword", "wait" }, listed.OrderBy(n => n));

                mtc.Run("help", "backup");
                Assert.Contains("Usage: mtc backup <backup directory> [/d:<db directory>]", mtc.Lines);

                // An unknown command name falls back to the general listing instead of failing.
                mtc.Run("help", "nothing");
                Assert.Contains("Available commands:", mtc.Lines);
            }
        }

        [Fact]
        public void WaitReturnsOnceTheProcessExitedAndHandsBackTheShellCommand()
        {
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(dir.Path))
            {
                // Starts a process that lives about one second, which needs a sleep executable on
                // the path.
                var process = Process.Start("sleep", "1");
                // /c and /ca give a command and its arguments, and the result hands them back as a
                // ProcessStartInfo.
                var result = mtc.Run("wait", process.Id.ToString(), "/c:notify", "/ca:done now");

                // HasExited being true right after Run returns shows that wait blocked until the
                // process ended.
                Assert.True(process.HasExited);
                Assert.Equal("notify", result.ProcessStartInfo.FileName);
                Assert.Equal("done now", result.ProcessStartInfo.Arguments);

                mtc.Run("wait");
                // This is the only line printed, so the command stops before doing anything else.
                Assert.Equal(new[] { "Missing process ID list" }, mtc.Lines);
            }
        }

        [Fact]
        public void BackupCopiesTheKeyedDatabaseOfTheDbDirectoryAndKeepsTheNewest()
        {
            // The data folder is a subfolder here, so the database folder named with /d: is a
            // different folder from the one in the settings.
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(Path.Combine(dir.Path, "data")))
            {
                // The stored password keys the database. The backup opens with it and throws
                // SqliteException without it, so the copy keeps the key.
                mtc.ApplicationSettings.LocalSettings.Password = "secret";
                var dbDir = Path.Combine(dir.Path, "db");
                var backupDir = Path.Combine(dir.Path, "backup");
                CreateDatabase(Path.Combine(dbDir, "CyveTorCore.db"), "secret", "core");

                mtc.Run("backup", backupDir, "/d:" + dbDir);
                var backup = Directory.GetFiles(backupDir).Single();
                // The backup name adds a yyyy-MM-dd_HH-mm-ss timestamp to the database name.
                Assert.Matches(@"CyveTorCore_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d\.db$", backup);
                Assert.Equal("core", ReadMarker(backup, "secret"));
                Assert.ThrowsAny<SqliteException>(() => ReadMarker(backup, null));

                // Worked example: the real backup is renamed to the 2000 date and joined by empty
                // 2001 and 2002 files. A new backup with /k:2 keeps the two newest, the 2002 file
                // and the new one. After sorting by name, 2002 comes first.
                File.WriteAllText(Path.Combine(backupDir, "CyveTorCore_2001-01-01_00-00-00.db"), "");
                File.WriteAllText(Path.Combine(backupDir, "CyveTorCore_2002-01-01_00-00-00.db"), "");
                File.Move(backup, Path.Combine(backupDir, "CyveTorCore_2000-01-01_00-00-00.db"));
                mtc.Run("backup", backupDir, "/d:" + dbDir, "/k:2");
                var kept = Directory.GetFiles(backupDir).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                Assert.Equal(2, kept.Length);
                Assert.Equal("CyveTorCore_2002-01-01_00-00-00.db", kept[0]);

                mtc.Run("backup", backupDir, "/o", "/k:2");
                // /o and /k are rejected together, with this message as the only output.
                Assert.Equal(new[] { "Overwrite old and number of backups to keep cannot be both set" }, mtc.Lines);
            }
        }

        [Fact]
        public void RestoreReplacesTheCoreDatabaseAndMovesTheOldOneAside()
        {
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(dir.Path))
            {
                var databasePath = Path.Combine(dir.Path, "CyveTorCore.db");
                var backupPath = Path.Combine(dir.Path, "backup {1}.db");
                CreateDatabase(databasePath, null, "current");
                // An old .Restore file is already there, so the current database must be moved to
                // .Restore1 instead and the leftover kept.
                File.WriteAllText(databasePath + ".Restore", "an earlier leftover");
                CreateDatabase(backupPath, null, "backup");

                mtc.Run("restore", backupPath);

                Assert.Contains("Core database restored successfully!", mtc.Lines);
                Assert.Equal("backup", ReadMarker(databasePath, null));
                Assert.Equal("current", ReadMarker(databasePath + ".Restore1", null));

                mtc.Run("restore", Path.Combine(dir.Path, "missing.db"));
                // A missing backup file gives an error message, not an exception out of Run.
                Assert.StartsWith("Error restoring database: Backup file does not exist", mtc.Text);
            }
        }

        [Fact]
        public void RestoreFromAnSdfBackupMigratesItWithTheStoredPassword()
        {
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(Path.Combine(dir.Path, "data")))
            {
                // The core database lives in the settings' LocalSettingsFolder, under the data
                // subfolder given to MtcHost.
                var databasePath = Path.Combine(mtc.ApplicationSettings.LocalSettingsFolder, "CyveTorCore.db");
                CreateDatabase(databasePath, null, "current");
                // Restore uses the stored password both to read the .sdf and to key the migrated
                // database, so the check below opens it with the same password.
                mtc.ApplicationSettings.LocalSettings.Password = MigratorProgramTests.Password;
                var sdf = MigratorProgramTests.CreateSourceDatabase(dir.Path);

                mtc.Run("restore", sdf);

                Assert.Contains("Migration successfull.", mtc.Lines);
                Assert.Contains("Core database restored successfully!", mtc.Lines);
                using (var connection = SQLiteConnectionFactory.Open(databasePath, MigratorProgramTests.Password))
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT group_concat(SchemaName) FROM Timeline";
                    // The migrated database holds the two timelines of the source database, in
                    // this order.
                    Assert.Equal("CyveTor/Applications,CyveTor/Tags", command.ExecuteScalar());
                }
                // No leftover .Restore existed, so the current database is moved aside without a
                // number suffix.
                Assert.Equal("current", ReadMarker(databasePath + ".Restore", null));
            }
        }

        [Fact]
        public void RestoreFromAnSdfWithoutTheOldTablesMovesTheDatabasesBack()
        {
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(dir.Path))
            {
                mtc.ApplicationSettings.LocalSettings.Password = "secret";
                var databasePath = Path.Combine(dir.Path, "CyveTorCore.db");
                var reportsPath = Path.Combine(dir.Path, "CyveTorReports.db");
                CreateDatabase(databasePath, "secret", "current");
                CreateDatabase(reportsPath, "secret", "reports");
                var sdf = Path.Combine(dir.Path, "empty.sdf");
                // This file has only a Marker table, so migration fails with the Error exit code.
                // Both current databases must then be moved back unchanged.
                CreateDatabase(sdf, "secret", "no old tables");

                mtc.Run("restore", sdf);

                Assert.Contains("Current databases moved back to original location.", mtc.Lines);
                Assert.StartsWith(string.Format("Error restoring database: Migrator error. [{0}]", (int)MigratorExitCodes.Error), mtc.Lines.Last());
                Assert.Equal("current", ReadMarker(databasePath, "secret"));
                Assert.Equal("reports", ReadMarker(reportsPath, "secret"));

                // The .sdf migrates without a password, but the change of the stored one cannot
                // be saved after the migrated database took the core database's place.
                Directory.CreateDirectory(Path.Combine(dir.Path, "LocalSettings.json"));
                // This source database is created with a null password.
                mtc.Run("restore", MigratorProgramTests.CreateSourceDatabase(dir.Path, null));

                Assert.Contains("Current databases moved back to original location.", mtc.Lines);
                Assert.StartsWith("Error restoring database: Access to the path", mtc.Lines.Last());
                // Even after this later failure, the core database is back in place with its old
                // key.
                Assert.Equal("current", ReadMarker(databasePath, "secret"));
            }
        }

        [Fact]
        public void SetPasswordRekeysBothDatabasesAndStoresThePassword()
        {
            using (var dir = new TempFolder())
            using (var mtc = new MtcHost(dir.Path))
            {
                mtc.ApplicationSettings.LocalSettings.Password = "old";
                var databasePath = Path.Combine(dir.Path, "CyveTorCore.db");
                var reportsPath = Path.Combine(dir.Path, "CyveTorReports.db");
                CreateDatabase(databasePath, "old", "core");
                CreateDatabase(reportsPath, "old", "reports");

                // Both databases are rekeyed. The core database now opens with "new" and throws
                // with "old".
                mtc.Run("setpassword", "/p:new");

                Assert.Equal("core", ReadMarker(databasePath, "new"));
                Assert.Equal("reports", ReadMarker(reportsPath, "new"));
                Assert.ThrowsAny<SqliteException>(() => ReadMarker(databasePath, "old"));
                // A second host on the same folder loads settings from disk, which shows the
                // password was saved and not only set in memory.
                using (var restarted = new MtcHost(dir.Path))
                    Assert.Equal("new", restarted.ApplicationSettings.LocalSettings.Password);

                // Without /p, the key is removed: both databases open with no password and the
                // stored password becomes null.
                mtc.Run("setpassword");

                Assert.Equal("core", ReadMarker(databasePath, null));
                Assert.Equal("reports", ReadMarker(reportsPath, null));
                Assert.Null(mtc.ApplicationSettings.LocalSettings.Password);
            }
        }

        internal static void CreateDatabase(string path, string password, string marker)
        {
            // The folder is created first because tests pass paths in folders that do not exist
            // yet, such as the db folder.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var connection = SQLiteConnectionFactory.Open(path, password))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE Marker(Value TEXT); INSERT INTO Marker VALUES (@value)";
                command.Parameters.AddWithValue("@value", marker);
                command.ExecuteNonQuery();
            }
        }

        internal static string ReadMarker(string path, string password)
        {
            // A wrong or missing password shows up as SqliteException here, which the tests use to
            // prove a file is keyed.
            using (var connection = SQLiteConnectionFactory.Open(path, password))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Value FROM Marker";
                return (string)command.ExecuteScalar();
            }
        }
    }
}
