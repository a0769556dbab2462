using System.Collections.Generic;
using System.IO;

namespace Oblatix.CyveTor.Common.AppSettings
{
    public class AppSettingsSnapshot
    {
        private readonly IReadOnlyDictionary<string, string> _values;

        public AppSettingsSnapshot(IReadOnlyDictionary<string, string> values)
        {
            _values = values;
        }

        /// <summary>
        /// The TempDir setting, else CyveTor in the system's temporary folder; created when missing.
        /// </summary>
        public string TempDir()
        {
            var tempDir = _values.TryGetValue("TempDir", out var value) && !string.IsNullOrEmpty(value)
                ? value
                : Path.Combine(Path.GetTempPath(), "CyveTor");
            Directory.CreateDirectory(tempDir);
            return tempDir;
        }
    }
}
