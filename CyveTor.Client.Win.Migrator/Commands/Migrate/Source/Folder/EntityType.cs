namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Folder
{
    /// <summary>
    /// The kind of a folder, as the number the old database stores; no value is named because
    /// the migration reads none.
    /// </summary>
    public enum EntityType
    {
    }
}
