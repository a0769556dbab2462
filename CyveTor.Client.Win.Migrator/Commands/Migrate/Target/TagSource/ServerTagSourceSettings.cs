/*
 * Holds the server identifier given at construction; the public setter lets it be replaced later.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
  public class ServerTagSourceSettings
  {
    #region Constructors and Destructors

    public ServerTagSourceSettings(string serverId)
    {
      ServerId = serverId;
    }

    #endregion

    #region Properties

    public string ServerId { get; set; }

    #endregion
  }
}
