/*
 * Pairs a tag array with notes text; both are set once in the constructor and exposed read-only.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
  public class TagCombinationDto
  {
    #region Fields

    private readonly string[] _tags;
    private readonly string _notes;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// The array is stored as given, not copied, so later changes to the caller's array show
    /// through Tags.
    /// </summary>
    public TagCombinationDto(string[] tags, string notes)
    {
      _tags = tags;
      _notes = notes;
    }

    #endregion

    #region Properties

    public string[] Tags
    {
      get { return _tags; }
    }

    public string Notes
    {
      get { return _notes; }
    }

    #endregion
  }
}
