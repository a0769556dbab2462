using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Common.AppSettings
{
    /// <summary>
    /// Settings gathered from the sources in the order they were added; a later source wins.
    /// </summary>
    public class GlobalAppSettings
    {
        private readonly List<ISettingsSource> _sources = new List<ISettingsSource>();

        public void AddSource(ISettingsSource source)
        {
            _sources.Add(source);
        }

        public AppSettingsSnapshot GetSnapshot()
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var source in _sources)
            {
                foreach (var value in source.GetValues())
                {
                    values[value.Key] = value.Value;
                }
            }
            return new AppSettingsSnapshot(values);
        }
    }
}
