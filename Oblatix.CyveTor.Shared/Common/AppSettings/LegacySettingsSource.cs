using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Common.AppSettings
{
    /// <summary>
    /// Serves the values that the application's local settings file holds besides its password.
    /// </summary>
    public class LegacySettingsSource : ISettingsSource
    {
        private readonly ApplicationSettings _applicationSettings;
        private readonly IPw _pw;

        public LegacySettingsSource(ApplicationSettings applicationSettings, IPw pw)
        {
            _applicationSettings = applicationSettings;
            _pw = pw;
        }

        public IEnumerable<KeyValuePair<string, string>> GetValues()
        {
            // ToArray fixes the pairs at call time, so later changes to the local settings don't
            // show in a result already returned.
            return _applicationSettings.LocalSettings.Values
                .Select(v => new KeyValuePair<string, string>(v.Key, v.Value.ToString()))
                .ToArray();
        }
    }
}
