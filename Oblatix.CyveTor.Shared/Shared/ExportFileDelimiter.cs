/*
 * Chooses whether an export file separates its fields with commas or tabs.
 */
namespace Oblatix.CyveTor.Shared
{
    public enum ExportFileDelimiter
    {
        CommaSeparated = 0,
        TabSeparated = 1
    }
}
