/*
 * Builds a storage QuickBooks settings object from the export settings that the source database
 * reader returns, copying each value across unchanged, or returns null when the source has none.
 */
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.App
{
  using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
  using Shared.Storage.QuickBooksSettings;

  internal class QuickBooksSettingsMapper
  {
    #region Methods

    /// <summary>
    /// Holds no state; the cancellation token is used only for the reader call, so cancellation
    /// takes effect during that read.
    /// </summary>
    public static QuickBooksSettings CreateQuickBooksSettings(SourceDatabaseReader sourceDatabaseReader,
      CancellationToken cancellationToken)
    {
      var sourceSettings =
        sourceDatabaseReader.GetQuickBooksExportSettings(cancellationToken);
      // A null result is passed on instead of being replaced by defaults, so callers must check
      // for null.
      if (sourceSettings == null)
      {
        return null;
      }
      return new QuickBooksSettings
      {
        JobItem = sourceSettings.JobItem,
        JobText = sourceSettings.JobText,
        EmployeeItem = sourceSettings.EmployeeItem,
        EmployeeText = sourceSettings.EmployeeText,
        ServiceItemItem = sourceSettings.ServiceItemItem,
        ServiceItemText = sourceSettings.ServiceItemText,
        IsItemUnderJob = sourceSettings.IsItemUnderJob,
        PayrollItemItem = sourceSettings.PayrollItemItem,
        PayrollItemText = sourceSettings.PayrollItemText,
        NotesItem = sourceSettings.NotesItem,
        NotesText = sourceSettings.NotesText,
        BillableItem = sourceSettings.BillableItem,
        Billable = sourceSettings.Billable
      };
    }

    #endregion
  }
}
