/*
 * Holds the values that identify a source database (an id, an instance name and an optional
 * default-instance flag), all set once through the constructor without checks.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source {
  public class SourceDatabaseSettings {
    public SourceDatabaseSettings(string databaseId, string instanceName,
        bool? isDefaultInstanceName) {
      DatabaseId = databaseId;
      InstanceName = instanceName;
      IsDefaultInstanceName = isDefaultInstanceName;
    }

    public string DatabaseId { get; private set; }
    public string InstanceName { get; private set; }
    /// <summary>
    /// Nullable, so null stays distinct from false.
    /// </summary>
    public bool? IsDefaultInstanceName { get; private set; }
  }
}
