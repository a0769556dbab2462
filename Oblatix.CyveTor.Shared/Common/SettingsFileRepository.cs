using System.IO;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Keeps one settings object as JSON in a file.
    /// </summary>
    public class SettingsFileRepository
    {
        private readonly string _filePath;

        public SettingsFileRepository(string filePath)
        {
            _filePath = filePath;
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public T Load<T>() where T : class
        {
            return File.Exists(_filePath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(_filePath)) : null;
        }

        public void Save<T>(T settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
    }
}
