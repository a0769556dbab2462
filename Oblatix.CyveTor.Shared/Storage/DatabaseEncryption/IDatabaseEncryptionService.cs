using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.DatabaseEncryption
{
    public interface IDatabaseEncryptionService
    {
        /// <summary>
        /// Re-keys the chosen databases of the folder from the stored password to the new one; a
        /// null or empty new password removes the key.
        /// </summary>
        Task EncryptAsync(string databaseDirectory, string newPassword, bool encryptDatabase, bool encryptReportsDatabase, CancellationToken cancellationToken);
    }
}
