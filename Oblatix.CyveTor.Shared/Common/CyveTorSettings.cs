using System.IO;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// The installation's settings, read from CyveTorSettings.json in the application folder.
    /// </summary>
    public class CyveTorSettings
    {
        public const string FileName = "CyveTorSettings.json";

        /// <summary>
        /// Its value is the path of the file whose switches override the command line's.
        /// </summary>
        public Setting StartupArguments { get; set; }

        /// <summary>
        /// Empty settings when the file is missing.
        /// </summary>
        public static CyveTorSettings Load()
        {
            var path = Path.Combine(Paths.ApplicationDir, FileName);
            if (!File.Exists(path))
                return new CyveTorSettings();

            return JsonConvert.DeserializeObject<CyveTorSettings>(File.ReadAllText(path)) ?? new CyveTorSettings();
        }

        public class Setting
        {
            public string Value { get; set; }
        }
    }
}
