using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseBackup
{
    public interface IDatabaseBackupService
    {
        /// <summary>
        /// Copies the core database of the folder (the default folder when null) to the backup
        /// file, keyed with the same password.
        /// </summary>
        Task BackupAsync(string databaseDirectory, string backupFilePath, string password, CancellationToken cancellationToken);
    }
}
