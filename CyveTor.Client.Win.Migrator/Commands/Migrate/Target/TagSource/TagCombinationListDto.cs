/*
 * Settable container for a list identifier, two timestamps kept as strings, and an array of tag
 * combinations.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
  public class TagCombinationListDto
  {
    #region Properties

    public int TagCombinationListId { get; set; }
    public string CacheTimestamp { get; set; }
    public string Timestamp { get; set; }

    public TagCombinationDto[] TagCombinations { get; set; }

    #endregion
  }
}
