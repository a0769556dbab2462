using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// The settings this machine keeps for the instance; values other than the password are kept
    /// as they are in the file.
    /// </summary>
    public class LocalSettings
    {
        private SettingsFileRepository _repository;

        public string Password { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();

        public static LocalSettings Load(SettingsFileRepository repository)
        {
            var settings = repository.Load<LocalSettings>() ?? new LocalSettings();
            settings._repository = repository;
            return settings;
        }

        public void Save()
        {
            _repository.Save(this);
        }
    }
}
