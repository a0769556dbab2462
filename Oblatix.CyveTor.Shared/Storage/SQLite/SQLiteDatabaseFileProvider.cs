using System.IO;
using Oblatix.CyveTor.Common;

namespace Shared.Storage.SQLite
{
    /// <summary>
    /// Where one of the instance's SQLite files lies and the password it is keyed with.
    /// </summary>
    public abstract class SQLiteDatabaseFileProvider
    {
        private readonly ApplicationSettings _applicationSettings;
        private readonly string _fileName;

        protected SQLiteDatabaseFileProvider(ApplicationSettings applicationSettings, string fileName)
        {
            _applicationSettings = applicationSettings;
            _fileName = fileName;
        }

        public string Password
        {
            get { return _applicationSettings.LocalSettings.Password; }
        }

        /// <summary>
        /// The file in the given folder, or in the local settings folder when none is given.
        /// </summary>
        public string GetDatabasePath(string databaseDirectory)
        {
            return Path.Combine(databaseDirectory ?? _applicationSettings.LocalSettingsFolder, _fileName);
        }
    }
}
