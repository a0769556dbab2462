/*
 * Checks how ApplicationSettings chooses its local settings folder. A /datadir switch on the
 * command line is used when there is no override file, but a /datadir line in an override file
 * wins over it. The logs folder and saved local settings then follow the chosen folder.
 */
using System.IO;
using Oblatix.CyveTor.Common;
using Xunit;

namespace CyveTor.Tests.Common
{
    public class ApplicationSettingsTests
    {
        [Fact]
        public void DataDirSwitchOfOverrideFileWinsAndLocalSettingsAreSavedThere()
        {
            using (var dir = new TempFolder())
            {
                var overrideFile = Path.Combine(dir.Path, "override.txt");
                File.WriteAllText(overrideFile, "/datadir:" + Path.Combine(dir.Path, "fromFile") + "\n");
                var args = new[] { "/datadir:" + Path.Combine(dir.Path, "fromArgs") };

                Assert.Equal(Path.Combine(dir.Path, "fromArgs"), Create(args, null).LocalSettingsFolder);

                var settings = Create(args, overrideFile);
                Assert.Equal(Path.Combine(dir.Path, "fromFile"), settings.LocalSettingsFolder);
                Assert.Equal(Path.Combine(dir.Path, "fromFile", "Logs"), settings.LogsFolder);

                // Saving and then building fresh settings from the same inputs shows that the
                // password was written to, and read back from, the folder named in the override
                // file.
                settings.LocalSettings.Password = "secret";
                settings.LocalSettings.Save();
                Assert.Equal("secret", Create(args, overrideFile).LocalSettings.Password);
            }
        }

        private static ApplicationSettings Create(string[] args, string overrideFile)
        {
            return new ApplicationSettings(new StartupArguments(args, overrideFile), new CyveTorSettings(), SettingsFileRepositoryFactory.Create);
        }
    }
}
