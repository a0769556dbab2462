using System.IO;

namespace Oblatix.CyveTor.Shared
{
    public static class PathGenerator
    {
        /// <summary>
        /// Appends the suffix, and a number from 1 on when that name is taken, until no file or
        /// folder has the name, e.g. "CyveTorCore.db.Restore", then "CyveTorCore.db.Restore1".
        /// </summary>
        public static string GetNextFreeFilePath(string path, string suffix)
        {
            var candidate = path + suffix;
            for (var i = 1; File.Exists(candidate) || Directory.Exists(candidate); i++)
            {
                candidate = path + suffix + i;
            }
            return candidate;
        }
    }
}
