using System;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Activity;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source {
  /// <summary>
  /// Record of one tracked activity from the source; the constructor does no validation,
  /// so end before start is not rejected.
  /// </summary>
  public class SourceActivity {
    /// <summary>
    /// The GroupType of an activity whose GroupId is the id of a group list.
    /// </summary>
    public const int GroupListGroupType = 2;

    private int? _groupType;

    public SourceActivity() {
    }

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

    public int ActivityId { get; set; }
    public string DisplayName { get; set; }
    /// <summary>
    /// Null when the activity has no group link; likewise for GroupListId.
    /// </summary>
    public int? GroupId { get; set; }
    public int? GroupListId { get; private set; }
    /// <summary>
    /// DateTimeOffset keeps the source offset alongside the time.
    /// </summary>
    public DateTimeOffset StartTime { get; private set; }
    public DateTimeOffset EndTime { get; private set; }
    public string TextData { get; set; }

    /// <summary>
    /// The row's local times with their distance from the UTC ones are StartTime and EndTime, so
    /// the UTC times must be set first.
    /// </summary>
    public DateTime UtcStartTime { get; set; }
    public DateTime UtcEndTime { get; set; }

    public DateTime LocalStartTime {
      get { return StartTime.DateTime; }
      set { StartTime = WithOffset(value, UtcStartTime); }
    }

    public DateTime LocalEndTime {
      get { return EndTime.DateTime; }
      set { EndTime = WithOffset(value, UtcEndTime); }
    }

    /// <summary>
    /// Set after GroupId: the group list type moves GroupId to GroupListId.
    /// </summary>
    public int? GroupType {
      get { return _groupType; }
      set {
        _groupType = value;
        if (value == GroupListGroupType) {
          GroupListId = GroupId;
          GroupId = null;
        }
      }
    }

    public int LocalDayOfYearId { get; set; }
    public string RawTimeZoneOffsetValues { get; set; }
    public int Type { get; set; }
    public int CreateType { get; set; }
    public ConversionCreationTypeEnum CreationType { get; set; }
    public string GroupKey { get; set; }
    public int? GroupTagTreatment { get; set; }
    public string Uids { get; set; }
    public bool ContainsUnknownIds { get; set; }
    public DateTime? AdjustedStartTime { get; set; }
    public DateTime? AdjustedEndTime { get; set; }

    private static DateTimeOffset WithOffset(DateTime local, DateTime utc) {
      local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
      return new DateTimeOffset(local, local - DateTime.SpecifyKind(utc, DateTimeKind.Unspecified));
    }
  }
}
