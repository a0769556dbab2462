using System;
using System.Linq;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// The keys of the built-in document folders, and their display names.
    /// </summary>
    public static class DocumentFolderKeys
    {
        public const string Files = "Files";
        public const string WebPages = "WebPages";

        private static readonly Tuple<string, string>[] KeysAndNames =
        {
            Tuple.Create(Files, "Files"),
            Tuple.Create(WebPages, "Web pages")
        };

        /// <summary>
        /// Null when the hash is of no known key.
        /// </summary>
        public static string GetDisplayKeyFromKeyHash(string keyHash)
        {
            return KeysAndNames.Where(k => KeyHash.Compute(k.Item1) == keyHash).Select(k => k.Item1).FirstOrDefault();
        }

        public static string GetDisplayNameFromKeyHash(string keyHash)
        {
            return KeysAndNames.Where(k => KeyHash.Compute(k.Item1) == keyHash).Select(k => k.Item2).FirstOrDefault();
        }
    }
}
