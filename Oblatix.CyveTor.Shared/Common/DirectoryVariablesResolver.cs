using System;
using System.Text.RegularExpressions;

namespace Oblatix.CyveTor.Common
{
    public static class DirectoryVariablesResolver
    {
        /// <summary>
        /// Replaces %InstanceName% with the instance's name and %NAME% with the environment
        /// variable's value, e.g. "%USERPROFILE%\Backup\%InstanceName%". Unknown variables stay.
        /// </summary>
        public static string ResolveDirectoryVariables(string directory, string instanceName)
        {
            var resolved = Regex.Replace(directory, "%InstanceName%", (instanceName ?? "").Replace("$", "$$"), RegexOptions.IgnoreCase);
            return Environment.ExpandEnvironmentVariables(resolved);
        }
    }
}
