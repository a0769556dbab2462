using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Common.AppSettings
{
    /// <summary>
    /// The top-level values of a JSON object file; none when the file is missing.
    /// </summary>
    public class FileSettingsSource : ISettingsSource
    {
        private readonly string _filePath;

        public FileSettingsSource(string filePath)
        {
            _filePath = filePath;
        }

        public IEnumerable<KeyValuePair<string, string>> GetValues()
        {
            if (!File.Exists(_filePath))
                return Enumerable.Empty<KeyValuePair<string, string>>();

            return JObject.Parse(File.ReadAllText(_filePath)).Properties()
                .Select(p => new KeyValuePair<string, string>(p.Name, p.Value.ToString()));
        }
    }
}
