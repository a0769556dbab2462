using System;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source {
  /// <summary>
  /// Immutable record of one tracked activity from the source; the constructor does no validation,
  /// so end before start is not rejected.
  /// </summary>
  public class SourceActivity {
    public SourceActivity(int activityId, string displayName, int? groupId,
        int? groupListId, DateTimeOffset startTime, DateTimeOffset endTime, string textData) {
      ActivityId = activityId;
      DisplayName = displayName;
      GroupId = groupId;
      GroupListId = groupListId;
      StartTime = startTime;
      EndTime = endTime;
      TextData = textData;
    }

    public int ActivityId { get; private set; }
    public string DisplayName { get; private set; }
    /// <summary>
    /// Null when the activity has no group link; likewise for GroupListId.
    /// </summary>
    public int? GroupId { get; private set; }
    public int? GroupListId { get; private set; }
    /// <summary>
    /// DateTimeOffset keeps the source offset alongside the time.
    /// </summary>
    public DateTimeOffset StartTime { get; private set; }
    public DateTimeOffset EndTime { get; private set; }
    public string TextData { get; private set; }
  }
}
