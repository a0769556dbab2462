namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Activity
{
    /// <summary>
    /// How an activity was created, as the number the old database stores; no value is named
    /// because the migration reads none.
    /// </summary>
    public enum ConversionCreationTypeEnum
    {
    }
}
