namespace Shared.Storage.Timelines
{
    /// <summary>
    /// Where the core database is and the key it has (none when the password is empty).
    /// </summary>
    public class StorageConfiguration
    {
        public StorageConfiguration(string databasePath, string password)
        {
            DatabasePath = databasePath;
            Password = password;
        }

        public string DatabasePath { get; private set; }
        public string Password { get; private set; }
    }
}
