using System;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// The old database keeps the keys of the built-in folders and groups as hashes: the SHA-1 of
    /// the key's UTF-8 bytes in lower-case hex.
    /// </summary>
    internal static class KeyHash
    {
        public static string Compute(string key)
        {
            using (var sha1 = SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
