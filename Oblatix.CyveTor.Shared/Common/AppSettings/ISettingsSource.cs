using System.Collections.Generic;

namespace Oblatix.CyveTor.Common.AppSettings
{
    public interface ISettingsSource
    {
        /// <summary>
        /// Each pair is a setting name and its value as text.
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> GetValues();
    }
}
