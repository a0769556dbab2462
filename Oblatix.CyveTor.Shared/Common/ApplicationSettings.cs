using System;
using System.IO;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Where this instance keeps its data: the /datadir: folder, else CyveTor under the local
    /// application data folder. The local settings are read from there when first asked for.
    /// </summary>
    public class ApplicationSettings
    {
        private const string DataDirSwitch = "datadir";
        private const string InstanceSwitch = "instance";
        private const string LocalSettingsFileName = "LocalSettings.json";
        private const string DefaultInstanceName = "CyveTor";

        private readonly Func<string, SettingsFileRepository> _createRepository;
        private LocalSettings _localSettings;

        public ApplicationSettings(StartupArguments startupArguments, CyveTorSettings cyveTorSettings, Func<string, SettingsFileRepository> createRepository)
        {
            _createRepository = createRepository;
            // A /datadir: value decides the folder; without one it is CyveTor under local
            // application data. The tests show an override file's /datadir: winning over the
            // command line.
            LocalSettingsFolder = startupArguments.GetValue(DataDirSwitch)
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor");
            InstanceName = startupArguments.GetValue(InstanceSwitch) ?? DefaultInstanceName;
        }

        public string LocalSettingsFolder { get; }

        public string LogsFolder
        {
            get { return Path.Combine(LocalSettingsFolder, "Logs"); }
        }

        public string InstanceName { get; }

        public LocalSettings LocalSettings
        {
            get
            {
                // LocalSettings.json is read on first access and cached, so every later access
                // returns the same object.
                return _localSettings ?? (_localSettings = LocalSettings.Load(_createRepository(Path.Combine(LocalSettingsFolder, LocalSettingsFileName))));
            }
        }
    }
}
