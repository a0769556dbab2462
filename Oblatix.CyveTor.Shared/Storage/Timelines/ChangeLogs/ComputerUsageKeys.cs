using System;
using System.Linq;

namespace Shared.Storage.Timelines.ChangeLogs
{
    /// <summary>
    /// The keys of the computer-usage groups, and their display names.
    /// </summary>
    public static class ComputerUsageKeys
    {
        public const string Active = "Active";
        public const string Idle = "Idle";

        private static readonly Tuple<string, string>[] KeysAndNames =
        {
            Tuple.Create(Active, "Active"),
            Tuple.Create(Idle, "Idle")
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
