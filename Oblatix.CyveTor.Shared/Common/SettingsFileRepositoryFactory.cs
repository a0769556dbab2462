namespace Oblatix.CyveTor.Common
{
    public static class SettingsFileRepositoryFactory
    {
        /// <summary>
        /// Its signature fits ApplicationSettings' Func&lt;string, SettingsFileRepository&gt;, and
        /// the tests pass it as that.
        /// </summary>
        public static SettingsFileRepository Create(string filePath)
        {
            return new SettingsFileRepository(filePath);
        }
    }
}
