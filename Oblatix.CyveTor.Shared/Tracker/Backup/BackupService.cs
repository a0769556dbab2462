using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Shared.Storage.DatabaseBackup;

namespace Oblatix.CyveTor.Tracker.Backup
{
    /// <summary>
    /// Writes named backups of the core database into a folder, e.g. "CyveTorCore_2017-01-05_14-30-00.db".
    /// </summary>
    public class BackupService
    {
        private const string TimestampFormat = "yyyy-MM-dd_HH-mm-ss";
        private const string Extension = ".db";

        private readonly IDatabaseBackupService _databaseBackupService;

        public BackupService(IDatabaseBackupService databaseBackupService)
        {
            _databaseBackupService = databaseBackupService;
        }

        /// <summary>
        /// With a timestamp the file is "name_timestamp.db", else the name is the file name. An
        /// existing file is overwritten only when asked. With a keep count, only that many of the
        /// newest timestamped backups of the name are left. A null database folder is the default one.
        /// </summary>
        public void Backup(string backupDirectory, string name, DateTime? timestamp, bool overwrite, int? noOfBackupsToKeep,
            string password, string databaseDirectory, Action<string> report)
        {
            var fileName = timestamp.HasValue ? name + "_" + timestamp.Value.ToString(TimestampFormat, CultureInfo.InvariantCulture) + Extension : name;
            var backupFilePath = Path.Combine(backupDirectory, fileName);

            if (File.Exists(backupFilePath))
            {
                if (!overwrite)
                    throw new IOException(string.Format("Backup file '{0}' already exists", backupFilePath));

                File.Delete(backupFilePath);
            }

            Directory.CreateDirectory(backupDirectory);
            report(string.Format("Backing up database to '{0}'...", backupFilePath));
            _databaseBackupService.BackupAsync(databaseDirectory, backupFilePath, password, CancellationToken.None).GetAwaiter().GetResult();
            report("Database backed up successfully.");

            if (noOfBackupsToKeep.HasValue)
                DeleteOldBackups(backupDirectory, name, noOfBackupsToKeep.Value, report);
        }

        private static void DeleteOldBackups(string backupDirectory, string name, int noOfBackupsToKeep, Action<string> report)
        {
            var oldBackups = Directory.GetFiles(backupDirectory, name + "_*" + Extension)
                .Select(path => new { Path = path, Timestamp = ParseTimestamp(Path.GetFileNameWithoutExtension(path).Substring(name.Length + 1)) })
                .Where(b => b.Timestamp.HasValue)
                .OrderByDescending(b => b.Timestamp)
                .Skip(noOfBackupsToKeep);

            foreach (var oldBackup in oldBackups)
            {
                report(string.Format("Deleting old backup '{0}'", oldBackup.Path));
                File.Delete(oldBackup.Path);
            }
        }

        private static DateTime? ParseTimestamp(string value)
        {
            return DateTime.TryParseExact(value, TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var timestamp)
                ? timestamp
                : (DateTime?)null;
        }
    }
}
