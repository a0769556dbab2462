namespace Oblatix.CyveTor.Tracker.Migration
{
    /// <summary>
    /// The exit codes of CyveTorClientMigrator.exe.
    /// </summary>
    public enum MigratorExitCodes
    {
        Success = 0,
        PasswordNoMatch = 1,
        Error = 2
    }
}
