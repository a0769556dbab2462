using System;
using System.Dynamic;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
  /// <summary>
  /// A tag source instance as the new database stores it (document type "tag-source-instance").
  /// </summary>
  public class TagSourceInstanceDocument
  {
    #region Constructors and Destructors

    /// <summary>
    /// Without this, the type would have no parameterless constructor, because the other
    /// constructor exists.
    /// </summary>
    public TagSourceInstanceDocument()
    {
    }

    public TagSourceInstanceDocument(int tagSourceInstanceId, string serviceProviderId, string name, string[] startingTags,
      bool isApprovedTagSource, ExpandoObject settings, DateTime? updatedUtcTime, string timestamp)
    {
      TagSourceInstanceId = tagSourceInstanceId;
      ServiceProviderId = serviceProviderId;
      Name = name;
      StartingTags = startingTags;
      IsApprovedTagSource = isApprovedTagSource;
      Settings = settings;
      UpdatedUtcTime = updatedUtcTime;
      Timestamp = timestamp;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The migrator numbers this from 1 before saving and keeps whatever value SaveAsync returns.
    /// </summary>
    public int TagSourceInstanceId { get; set; }
    public string ServiceProviderId { get; set; }
    public string Name { get; set; }
    public string[] StartingTags { get; set; }
    public bool IsApprovedTagSource { get; set; }
    /// <summary>
    /// An ExpandoObject, so no type fixes the settings' keys.
    /// </summary>
    public ExpandoObject Settings { get; set; }
    public DateTime? UpdatedUtcTime { get; set; }
    public string Timestamp { get; set; }

    #endregion
  }
}
