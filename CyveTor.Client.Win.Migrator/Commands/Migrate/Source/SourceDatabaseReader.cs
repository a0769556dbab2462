/*
 * Reads a SQL Server Compact database file, optionally password protected, and turns its rows and
 * stored JSON settings into Source objects for the migration. Every public method opens its own
 * connection through CreateOpenedConnection, using the connection string built in the constructor,
 * and disposes it when it finishes. Each method runs fixed queries and either maps result columns
 * by position or deserializes a JSON value kept in ctlSettings. Methods that return IEnumerable
 * are iterators: no query runs until the caller enumerates, and the connection stays open until
 * enumeration ends. The group-list, timesheet and FreshBooks readers load child rows with separate
 * IN queries and attach them in memory by id. The token is checked before every query and while
 * rows are handed out.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Oblatix.CyveTor.Shared.Database;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Profiling;
using Newtonsoft.Json;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Activity;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Folder;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListItem;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Group.SourceGroupListUsedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.RecentSearch;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.TimeZoneInfos;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets.TimeZoneTransitions;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Set once in the constructor and used for every connection this reader opens. It is the
        /// only state the instance keeps, so one reader can serve many calls, and no call depends
        /// on another having run first.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Builds a connection string from a file path and an optional password. For example, path
        /// data.sdf with password ab"c gives Data Source="data.sdf";Password="ab""c". With no
        /// password it gives Data Source="data.sdf"; with nothing after the semicolon. No
        /// connection is opened here, so a wrong path or password only shows up on the first call
        /// that opens one.
        /// </summary>
        public SourceDatabaseReader(string databasePath, string databasePassword)
        {
            // Starts empty so that an absent password adds nothing to the final string.
            var passwordString = string.Empty;
            // A null or empty password adds no Password clause, so an unprotected file opens with
            // just the Data Source part.
            if (!string.IsNullOrEmpty(databasePassword))
            {
                // The value is wrapped in double quotes and every embedded double quote is
                // doubled. That is how a quoted connection-string value holds a literal quote;
                // without the doubling, a quote inside the password would end the value early.
                passwordString = string.Format("Password=\"{0}\"", databasePassword.Replace("\"", "\"\""));
            }
            // The path is quoted so that spaces or semicolons in it stay part of the value.
            // passwordString is appended after the semicolon whether or not it is empty.
            _connectionString = string.Format(@"Data Source=""{0}"";{1}", databasePath, passwordString);
        }
        
        /// <summary>
        /// Reads the common configuration JSON from the Settings column of the ctlSettings row
        /// whose Id is CommonConfigurationData. It is deserialized with the shared
        /// JsonSettings.Default options. This method is not an iterator, so it runs as soon as it
        /// is called. The other ctlSettings readers further down read the Value column instead of
        /// Settings.
        /// </summary>
        public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
        {
            // The profiler scope covers the whole method, including opening the connection, and
            // closes when the using block ends.
            using (Profiler.Task("GetDatabaseSettings", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    // Checked after the open, so a cancellation requested while the file was
                    // opening stops the method before the query runs. Every reader below repeats
                    // this check at the same point.
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Settings] FROM [ctlSettings] WHERE [Id] = 'CommonConfigurationData'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);
                    // A null scalar is treated as "no stored document" and returns null rather
                    // than a default settings object, so callers must check for null. Malformed
                    // JSON is not caught here; the exception from JsonConvert reaches the caller.
                    return serializedDocument != null ? JsonConvert.DeserializeObject<SourceDatabaseSettings>(serializedDocument, JsonSettings.Default) : null;
                }
            }
        }
        
        /// <summary>
        /// Streams every timeline, ordered by its Sequence column. As an iterator, none of the body
        /// runs until the first MoveNext. After that, the profiler scope and the connection stay
        /// open until the caller finishes enumerating or disposes the enumerator; foreach does the
        /// disposing when a caller stops early. The Name column fills TypeName and Sequence fills
        /// DisplayOrder.
        /// </summary>
        public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTimelines", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [Name], [Color], [IsCommon], [IsShared], [Sequence], [ServerId] FROM [Timelines] ORDER BY [Sequence]";
                    
                    // Nullable columns are tested with IsDBNull before reading; Id and Sequence
                    // are read directly and must hold values. TakeWhile checks the token before
                    // each row is passed on, so a cancellation in the middle of the stream ends
                    // the sequence without an exception.
                    var sourceTimelines = connection.Query(query, r => new SourceTimeline
                    {
                        TimelineId = r.GetInt32(0),
                        TypeName = r.IsDBNull(1) ? null : r.GetString(1),
                        Color = r.IsDBNull(2) ? null : r.GetString(2),
                        IsCommon = r.IsDBNull(3) ? (bool?)null : r.GetBoolean(3),
                        IsShared = r.IsDBNull(4) ? (bool?)null : r.GetBoolean(4),
                        DisplayOrder = r.GetInt32(5),
                        ServerId = r.IsDBNull(6) ? (int?)null : r.GetInt32(6)
                    }).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    foreach (var sourceTimeline in sourceTimelines)
                    {
                        // Throws only if cancellation arrives after TakeWhile has let the current
                        // row through. A cancellation that TakeWhile sees ends the loop quietly,
                        // so a caller that needs to tell a complete read from a cut-off one has to
                        // check the token itself afterwards.
                        cancellationToken.ThrowIfCancellationRequested();
                        yield return sourceTimeline;
                    }
                }
            }
        }

        /// <summary>
        /// Streams the folders of one timeline. Id, TimelineID, Key, Sequence, Type, IsNested and
        /// IsCascadeSupported are read without a null test and must hold values. Type is cast to
        /// EntityType without any range check, so any stored integer passes through unchanged.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetFolders", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Important: sorting folders by Id ascending is applying rules for all possible situations
                    const string query = @"SELECT [Id], [TimelineID], [Name], [Color], [Key], [Sequence], [Type], [IsNested], [IsCascadeSupported], [ParentId], [AutoStarts], [AutoStops] FROM [Folders] WHERE [TimelineID] = @TimelineID ORDER BY [Id] ASC";

                    // The timeline id is passed as a named parameter, not formatted into the SQL.
                    // The Name column fills DisplayName; ParentId, AutoStarts and AutoStops may be
                    // null.
                    var folders = connection.Query(query, r => new SourceFolder
                    {
                        FolderId = r.GetInt32(0),
                        TimelineId = r.GetInt32(1),
                        DisplayName = r.IsDBNull(2) ? null : r.GetString(2),
                        Color = r.IsDBNull(3) ? null : r.GetString(3),
                        Key = r.GetString(4),
                        Sequence = r.GetInt32(5),
                        Type = (EntityType)r.GetInt32(6),
                        IsNested = r.GetBoolean(7),
                        IsCascadeSupported = r.GetBoolean(8),
                        ParentId = r.IsDBNull(9) ? (int?)null : r.GetInt32(9),
                        AutoStarts = r.IsDBNull(10) ? null : r.GetString(10),
                        AutoStops = r.IsDBNull(11) ? null : r.GetString(11)
                    }, new KeyValuePair<string, object>("TimelineId", timelineId)).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    // This loop has no cancellation check of its own; a cancelled token simply
                    // ends the sequence through TakeWhile.
                    foreach (var folder in folders)
                    {
                        yield return folder;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same column mapping as the timeline overload, but selects folders whose Id is
        /// in folderIds, ordered by Id. The whole array is passed as the value of the FolderIds
        /// parameter named in the IN clause. Ids with no matching row produce nothing. A duplicated
        /// id still matches its row once, because IN tests membership.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetFolders(by folderIds)", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [TimelineID], [Name], [Color], [Key], [Sequence], [Type], [IsNested], [IsCascadeSupported], [ParentId], [AutoStarts], [AutoStops] FROM [Folders] WHERE [Id] IN (@FolderIds) ORDER BY [Id] ASC";

                    var folders = connection.Query(query, r => new SourceFolder
                    {
                        FolderId = r.GetInt32(0),
                        TimelineId = r.GetInt32(1),
                        DisplayName = r.IsDBNull(2) ? null : r.GetString(2),
                        Color = r.IsDBNull(3) ? null : r.GetString(3),
                        Key = r.GetString(4),
                        Sequence = r.GetInt32(5),
                        Type = (EntityType)r.GetInt32(6),
                        IsNested = r.GetBoolean(7),
                        IsCascadeSupported = r.GetBoolean(8),
                        ParentId = r.IsDBNull(9) ? (int?)null : r.GetInt32(9),
                        AutoStarts = r.IsDBNull(10) ? null : r.GetString(10),
                        AutoStops = r.IsDBNull(11) ? null : r.GetString(11)
                    }, new KeyValuePair<string, object>("FolderIds", folderIds)).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    foreach (var folder in folders)
                    {
                        yield return folder;
                    }
                }
            }
        }

        /// <summary>
        /// Looks folders up by their Key column instead of Id, with the same mapping. Results are
        /// ordered by Id, so the output order does not follow the order of folderKeys.
        /// </summary>
        public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetFolders(by folderKeys)", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [TimelineID], [Name], [Color], [Key], [Sequence], [Type], [IsNested], [IsCascadeSupported], [ParentId], [AutoStarts], [AutoStops] FROM [Folders] WHERE [Key] IN (@FolderKeys) ORDER BY [Id] ASC";

                    var folders = connection.Query(query, r => new SourceFolder
                    {
                        FolderId = r.GetInt32(0),
                        TimelineId = r.GetInt32(1),
                        DisplayName = r.IsDBNull(2) ? null : r.GetString(2),
                        Color = r.IsDBNull(3) ? null : r.GetString(3),
                        Key = r.GetString(4),
                        Sequence = r.GetInt32(5),
                        Type = (EntityType)r.GetInt32(6),
                        IsNested = r.GetBoolean(7),
                        IsCascadeSupported = r.GetBoolean(8),
                        ParentId = r.IsDBNull(9) ? (int?)null : r.GetInt32(9),
                        AutoStarts = r.IsDBNull(10) ? null : r.GetString(10),
                        AutoStops = r.IsDBNull(11) ? null : r.GetString(11)
                    }, new KeyValuePair<string, object>("FolderKeys", folderKeys)).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    foreach (var folder in folders)
                    {
                        yield return folder;
                    }
                }
            }
        }

        /// <summary>
        /// Reads groups by id, ordered by Id. Type, TagTreatment and WithRuleAction are required
        /// strings copied as they are. Name, Color, Key and ShortcutKey may be null.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetGroups(by groupIds)", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // if [ThumbnailTagApply] is null then consider it as true (because we want behavior to preserve default value when upgrading old releases)
                    const string query = @"SELECT [Id], [FolderId], [Sequence], [Name], [Color], [Type], [Key], [TagTreatment], [WithRuleAction], [ShortcutKey], 
    (CASE WHEN([ThumbnailTagApply] IS NULL) THEN 1 ELSE [ThumbnailTagApply] END) AS [ThumbnailTagApply] FROM [Groups] WHERE [Id] IN (@GroupIds) ORDER BY [Id] ASC";

                    // Because of the CASE in the query, column 10 is never null: a stored null
                    // comes back as 1, a stored 0 stays 0 and a stored 1 stays 1. The value is
                    // read with GetInt32 into ThumbnailTagApply.
                    var groups = connection.Query(query, r => new SourceGroup
                    {
                        Id = r.GetInt32(0),
                        FolderId = r.GetInt32(1),
                        Sequence = r.GetInt32(2),
                        Name = r.IsDBNull(3) ? null : r.GetString(3),
                        Color = r.IsDBNull(4) ? null : r.GetString(4),
                        Type = r.GetString(5),
                        Key = r.IsDBNull(6) ? null : r.GetString(6),
                        TagTreatment = r.GetString(7),
                        WithRuleAction = r.GetString(8),
                        ShortcutKey = r.IsDBNull(9) ? null : r.GetString(9),
                        ThumbnailTagApply = r.IsDBNull(10) ? (int?)null : r.GetInt32(10)
                    }, new KeyValuePair<string, object>("GroupIds", groupIds)).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    foreach (var group in groups)
                    {
                        yield return group;
                    }
                }
            }
        }

        /// <summary>
        /// The key-based version of the id overload, with the same CASE and the same mapping. A
        /// group whose Key is null can never match the IN list. Results are ordered by Id whatever
        /// the order of groupKeys.
        /// </summary>
        public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetGroups(by groupKeys)", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // if [ThumbnailTagApply] is null then consider it as true (because we want behavior to preserve default value when upgrading old releases)
                    const string query = @"SELECT [Id], [FolderId], [Sequence], [Name], [Color], [Type], [Key], [TagTreatment], [WithRuleAction], [ShortcutKey], 
    (CASE WHEN([ThumbnailTagApply] IS NULL) THEN 1 ELSE [ThumbnailTagApply] END) AS [ThumbnailTagApply] FROM [Groups] WHERE [Key] IN (@GroupKeys) ORDER BY [Id] ASC";

                    var groups = connection.Query(query, r => new SourceGroup
                    {
                        Id = r.GetInt32(0),
                        FolderId = r.GetInt32(1),
                        Sequence = r.GetInt32(2),
                        Name = r.IsDBNull(3) ? null : r.GetString(3),
                        Color = r.IsDBNull(4) ? null : r.GetString(4),
                        Type = r.GetString(5),
                        Key = r.IsDBNull(6) ? null : r.GetString(6),
                        TagTreatment = r.GetString(7),
                        WithRuleAction = r.GetString(8),
                        ShortcutKey = r.IsDBNull(9) ? null : r.GetString(9),
                        ThumbnailTagApply = r.IsDBNull(10) ? (int?)null : r.GetInt32(10)
                    }, new KeyValuePair<string, object>("GroupKeys", groupKeys)).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    foreach (var group in groups)
                    {
                        yield return group;
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds group lists together with their items, and each item's used tags and annotations,
        /// using four queries on one connection. All four results are read into memory and joined
        /// by id before the first list is yielded; only the final loop hands items out one at a
        /// time. Each SourceGroupList gets a one-element GroupIds array holding its single GroupId
        /// column.
        /// </summary>
        public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetGroupLists(by groupListIds)", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string queryGroupLists = @"SELECT [Id], [GroupId], [Subject], [UpdatedDateTime], [StateType], [State], [IgnoreStateChecksums], [CurrentTagId], [CurrentTagSource] FROM [GroupLists] WHERE [Id] IN (@GroupListIds) ORDER BY [Id] ASC";
                    // Items are selected by list id, not by item id, so every item of the
                    // requested lists comes back, ordered by Id. That order carries into each
                    // list's Items array, because Where keeps the source order.
                    const string queryGroupListItems = @"SELECT [Id], [GroupListId], [DateTime], [Duration], [Type], [ServerId] FROM [GroupListItems] WHERE [GroupListId] IN (@GroupListIds) ORDER BY [Id] ASC";
                    // Neither this query nor the annotation query sorts. Each row carries its
                    // Sequence value, and the grouping below keeps rows in the order they were
                    // read.
                    const string queryUsedTags = @"SELECT [GroupListItemId], [TagId], [TagSource], [Sequence] FROM [GroupListUsedTags] WHERE [GroupListItemId] IN (@GroupListItemIds)";
                    const string queryAnnotations = @"SELECT [GroupListItemId], [Text], [Sequence] FROM [GroupListItemAnnotations] WHERE [GroupListItemId] IN (@GroupListItemIds)";
                    
                    // ToArray runs the query at once. No TakeWhile is used in this method, so a
                    // cancellation during these loads is only noticed by the checks in the loops
                    // below. UpdatedDateTime must hold a value.
                    var groupLists = connection.Query(queryGroupLists, r => new SourceGroupList
                    {
                        GroupListId = r.GetInt32(0),
                        GroupIds = new[] { r.GetInt32(1) },
                        Subject = r.IsDBNull(2) ? null : r.GetString(2),
                        UpdatedDateTime = r.GetDateTime(3),
                        StateType = r.IsDBNull(4) ? (int?)null : r.GetInt32(4),
                        State = r.IsDBNull(5) ? null : r.GetString(5),
                        IgnoreStateChecksums = r.IsDBNull(6) ? (bool?)null : r.GetBoolean(6),
                        CurrentTagId = r.IsDBNull(7) ? (int?)null : r.GetInt32(7),
                        CurrentTagSource = r.IsDBNull(8) ? null : r.GetString(8)
                    }, new KeyValuePair<string, object>("GroupListIds", groupListIds)).ToArray();

                    // A null Type becomes 0 rather than null, unlike the other optional columns,
                    // so a stored 0 and an empty column look the same afterwards. DateTime and
                    // Duration must hold values.
                    var groupListItems = connection.Query(queryGroupListItems, r => new SourceGroupListItem
                    {
                        Id = r.GetInt32(0),
                        GroupListId = r.GetInt32(1),
                        DateTime = r.GetDateTime(2),
                        Duration = r.GetInt32(3),
                        Type = r.IsDBNull(4) ? 0 : r.GetInt32(4),
                        ServerId = r.IsDBNull(5) ? (int?)null : r.GetInt32(5)
                    }, new KeyValuePair<string, object>("GroupListIds", groupListIds)).ToArray();

                    // The ids of the loaded items become the IN parameter of both child queries;
                    // the same array is reused for each.
                    var groupListItemIds = groupListItems.Select(i => i.Id).ToArray();

                    // GroupBy followed by ToDictionary gives one array per item id. For example,
                    // rows for items 7, 9, 7 become {7: [first, third], 9: [second]}. ToDictionary
                    // cannot meet a duplicate key here, because GroupBy has already merged equal
                    // ids.
                    var usedTags = connection.Query(queryUsedTags, r => new SourceGroupListUsedTag
                    {
                        GroupListItemId = r.GetInt32(0),
                        TagId = r.GetInt32(1),
                        TagSource = r.GetString(2),
                        Sequence = r.GetInt32(3)
                    }, new KeyValuePair<string, object>("GroupListItemIds", groupListItemIds)).GroupBy(i => i.GroupListItemId).ToDictionary(g => g.Key, g => g.ToArray());

                    var annotations = connection.Query(queryAnnotations, r => new SourceGroupListAnnotation
                    {
                        GroupListItemId = r.GetInt32(0),
                        Text = r.GetString(1),
                        Sequence = r.GetInt32(2)
                    }, new KeyValuePair<string, object>("GroupListItemIds", groupListItemIds)).GroupBy(i => i.GroupListItemId).ToDictionary(g => g.Key, g => g.ToArray());

                    // Tags and annotations are attached to items before items are attached to
                    // lists, so each list's Items already carry their children when the list is
                    // yielded.
                    foreach (var groupListItem in groupListItems)
                    {
                        // Checked once per item so a long attach pass can be interrupted. This
                        // check throws, unlike the quiet TakeWhile stop used by the streaming
                        // readers.
                        cancellationToken.ThrowIfCancellationRequested();
                        // An item with no used tag or annotation gets null, not an empty array, so
                        // code reading UsedTags or Annotations must allow for null. Items below,
                        // and the timesheet child arrays, come back as empty arrays instead.
                        groupListItem.UsedTags = usedTags.ContainsKey(groupListItem.Id) ? usedTags[groupListItem.Id] : null;
                        groupListItem.Annotations = annotations.ContainsKey(groupListItem.Id) ? annotations[groupListItem.Id] : null;
                    }

                    foreach (var groupList in groupLists)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        groupList.Items = groupListItems.Where(i => i.GroupListId == groupList.GroupListId).ToArray();
                        // A list is yielded as soon as its items are attached, and the next list
                        // is filled only when the caller moves on.
                        yield return groupList;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns how many rows GetActivities yields for the same timeline when no cancellation
        /// cuts it short. The condition here is "flag not null OR TimelineID equal". It selects the
        /// same rows as GetActivities' "(TimelineID equal AND flag null) OR flag not null": a row
        /// with the flag set is counted once either way. Unlike that iterator, this method runs
        /// immediately.
        /// </summary>
        public int CountActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("CountActivities", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The integer is formatted straight into the SQL text; for example, timeline 3
                    // gives "... OR [TimelineID] = 3".
                    var query = $"SELECT COUNT([Id]) FROM [Activities] WHERE [IsBelongsToCommonTimeline] IS NOT NULL OR [TimelineID] = {timelineId}";
                    
                    // COUNT always returns one row, even when nothing matches, so a timeline with
                    // no activities gives 0.
                    return connection.ExecuteScalar<int>(query);
                }
            }
        }

        /// <summary>
        /// Streams the activities of one timeline plus every activity whose
        /// IsBelongsToCommonTimeline column is set, whichever timeline that activity has. Rows are
        /// ordered by local start time. Calling it once per timeline therefore returns the common
        /// activities on every call. GroupName fills DisplayName and Details fills TextData.
        /// </summary>
        public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetActivities", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [UtcStartTime], [UtcEndTime], [LocalStartTime], [LocalEndTime], [LocalDayOfYearId], [RawTimeZoneOffsetValues], [Type], [CreateType], [CreationType], [GroupId], [GroupName], [GroupType], [GroupKey], [GroupTagTreatment], [Details], 
        [Uids], [ContainsUnknownIds], [AdjustedStartTime], [AdjustedEndTime] 
FROM [Activities] 
WHERE (([TimelineID] = @TimelineID) AND ([IsBelongsToCommonTimeline] IS NULL)) OR ([IsBelongsToCommonTimeline] IS NOT NULL) ORDER BY [LocalStartTime] ASC";

                    // A null GroupId stays null: the activity has no group. The CreationType cast
                    // does not check the value. The UTC and local start and end
                    // times, LocalDayOfYearId, Type, CreateType and ContainsUnknownIds must not be
                    // null.
                    var activities = connection.Query(query, r => new SourceActivity
                    {
                        ActivityId = r.GetInt32(0),
                        UtcStartTime = r.GetDateTime(1),
                        UtcEndTime = r.GetDateTime(2),
                        LocalStartTime = r.GetDateTime(3),
                        LocalEndTime = r.GetDateTime(4),
                        LocalDayOfYearId = r.GetInt32(5),
                        RawTimeZoneOffsetValues = r.IsDBNull(6) ? null : r.GetString(6),
                        Type = r.GetInt32(7),
                        CreateType = r.GetInt32(8),
                        CreationType = (ConversionCreationTypeEnum)r.GetInt32(9),
                        GroupId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                        DisplayName = r.IsDBNull(11) ? null : r.GetString(11),
                        GroupType = r.IsDBNull(12) ? (int?)null : r.GetInt32(12),
                        GroupKey = r.IsDBNull(13) ? null : r.GetString(13),
                        GroupTagTreatment = r.IsDBNull(14) ? (int?)null : r.GetInt32(14),
                        TextData = r.IsDBNull(15) ? null : r.GetString(15),
                        Uids = r.IsDBNull(16) ? null : r.GetString(16),
                        ContainsUnknownIds = r.GetBoolean(17),
                        AdjustedStartTime = r.IsDBNull(18) ? (DateTime?)null : r.GetDateTime(18),
                        AdjustedEndTime = r.IsDBNull(19) ? (DateTime?)null : r.GetDateTime(19)
                    }, new KeyValuePair<string, object>("TimelineId", timelineId)).TakeWhile(t => !cancellationToken.IsCancellationRequested);

                    foreach (var activity in activities)
                    {
                        yield return activity;
                    }
                }
            }
        }        

        /// <summary>
        /// Opens and immediately disposes a connection without reading any data. Any problem
        /// opening the file, such as a password the engine rejects, reaches the caller as the
        /// exception Open throws. This method is not an iterator, so it runs when called.
        /// </summary>
        public void AssertPassword(CancellationToken cancellationToken)
        {
            using (var connection = CreateOpenedConnection(cancellationToken))
            {
                // With a token that is already cancelled, CreateOpenedConnection throws before
                // opening, so in that case the password is never tried.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Reads the whole stsDbGroupStatistics table with no filter and no ORDER BY, so rows come
        /// in whatever order the engine returns. Every column is read without a null test and must
        /// hold a value. The statistics readers that follow use the same pattern.
        /// </summary>
        public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetGroupStatistics", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [Duration], [Category], [FolderId], [TimelineId], [DayOfStudyKey] FROM [stsDbGroupStatistics]";

                    var statistics = connection.Query(query, r => new SourceDbGroupStatistics
                    {
                        Id = r.GetInt32(0),
                        Duration = r.GetInt32(1),
                        Category = r.GetString(2),
                        FolderId = r.GetInt32(3),
                        TimelineId = r.GetInt32(4),
                        DayOfStudyKey = r.GetInt32(5)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var item in statistics)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for stsDbTopStatistics. Uids is a required string here, whereas
        /// GetActivities accepts a null Uids.
        /// </summary>
        public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTopStatistics", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [GroupId], [Uids], [Duration], [FolderId], [TimelineId], [DayOfStudyKey] FROM [stsDbTopStatistics]";

                    var statistics = connection.Query(query, r => new SourceDbTopStatistics
                    {
                        Id = r.GetInt32(0),
                        GroupId = r.GetInt32(1),
                        Uids = r.GetString(2),
                        Duration = r.GetInt32(3),
                        FolderId = r.GetInt32(4),
                        TimelineId = r.GetInt32(5),
                        DayOfStudyKey = r.GetInt32(6)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var item in statistics)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only Id and DayOfStudyKey from stsDbGroupStatisticsGroup; both must hold values.
        /// </summary>
        public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetGroupStatisticsGroup", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [DayOfStudyKey] FROM [stsDbGroupStatisticsGroup]";

                    var statisticsGroups = connection.Query(query, r => new SourceDbGroupStatisticsGroup
                    {
                        Id = r.GetInt32(0),
                        DayOfStudyKey = r.GetInt32(1)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var item in statisticsGroups)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// No Id is selected, so each object carries only status, server id, type, key and state.
        /// Key and State are required strings.
        /// </summary>
        public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetStatistics", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Status], [ServerId], [Type], [Key], [State] FROM [stsDbStatistics]";

                    var statistics = connection.Query(query, r => new SourceDbStatistics
                    {
                        Status = r.GetInt32(0),
                        ServerId = r.GetInt32(1),
                        Type = r.GetInt32(2),
                        Key = r.GetString(3),
                        State = r.GetString(4),
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var item in statistics)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Same as GetStatistics but reads stsDbStatisticsGroup, which has no Key column in its
        /// select list.
        /// </summary>
        public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetStatisticsGroups", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Status], [ServerId], [Type], [State] FROM [stsDbStatisticsGroup]";

                    var statisticsGroups = connection.Query(query, r => new SourceDbStatisticsGroup
                    {
                        Status = r.GetInt32(0),
                        ServerId = r.GetInt32(1),
                        Type = r.GetInt32(2),
                        State = r.GetString(3)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var item in statisticsGroups)
                    {
                        yield return item;
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads every timesheet and attaches its time zone infos, time zone transitions and
        /// tag-source instance uids. The timesheets are read into a list first. Then each of the
        /// three child tables is queried once for all loaded ids and turned into a lookup, and the
        /// final loop fills each timesheet from the lookups and yields it. Offsets are kept as raw
        /// tick counts in long values, one next to each DateTime they belong to.
        /// </summary>
        public IEnumerable<SourceTimeSheet> GetTimesheets(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTimesheets", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string queryTimesheets = @"SELECT 
    [Subject], 
    [Folder], 
    [Type], 
    [DateTimeStart], 
    [DateTimeEnd], 
    [LocalDayOfYearId], 
    [DateTimeStartWithTimeZone_DateTime], [DateTimeStartWithTimeZone_OffsetInTicks], 
    [DateTimeEndWithTimeZone_DateTime],   [DateTimeEndWithTimeZone_OffsetInTicks], 
    [DateTimeLocalStart],                 [DateTimeLocalStart_OffsetInTicks], 
    [DateTimeLocalEnd],                   [DateTimeLocalEnd_OffsetInTicks], 
    [DateTimeUtcStart], 
    [DateTimeUtcEnd], 
    [PlaceholderType], 
    [CanBeDeleted], 
    [IsEndTimeUnknown], 
    [Id] 
FROM [srv.Timesheets]";
                    
                    // The display name comes from a single row picked without ORDER BY, so the
                    // engine decides which row supplies it, and that one value is copied into
                    // every timesheet. An empty table gives null through FirstOrDefault, and a
                    // null column value also gives null.
                    var firstDateTimeWithTimeZoneTimeZoneDisplayName = connection.Query(@"SELECT TOP 1 [DateTimeWithTimeZone_TimeZoneDisplayName] FROM [srv.Timesheets]", r => r.IsDBNull(0) ? null : r.GetString(0)).FirstOrDefault();
                    
                    // ToList forces the whole read before the child queries run. If cancellation
                    // cuts the list short, the child queries still run for the ids read so far.
                    // The check in the final loop then throws before anything is yielded, unless
                    // the list is empty. The three child arrays start empty and are replaced in
                    // that loop.
                    var timesheets = connection.Query(queryTimesheets, r => new SourceTimeSheet
                    {
                        DateTimeWithTimeZoneTimeZoneDisplayName = firstDateTimeWithTimeZoneTimeZoneDisplayName,
                        Subject = r.GetString(0),
                        Folder = r.IsDBNull(1) ? null : r.GetString(1),
                        Type = r.GetString(2),
                        DateTimeStart = r.GetDateTime(3),
                        DateTimeEnd = r.GetDateTime(4),
                        LocalDayOfYearId = r.GetInt32(5),
                        DateTimeStartWithTimeZone_DateTime = r.GetDateTime(6),
                        DateTimeStartWithTimeZone_OffsetInTicks = r.GetInt64(7),
                        DateTimeEndWithTimeZone_DateTime = r.GetDateTime(8),
                        DateTimeEndWithTimeZone_OffsetInTicks = r.GetInt64(9),
                        DateTimeLocalStart = r.GetDateTime(10),
                        DateTimeLocalStart_OffsetInTicks = r.GetInt64(11),
                        DateTimeLocalEnd = r.GetDateTime(12),
                        DateTimeLocalEnd_OffsetInTicks = r.GetInt64(13),
                        DateTimeUtcStart = r.GetDateTime(14),
                        DateTimeUtcEnd = r.GetDateTime(15),
                        PlaceholderType = r.IsDBNull(16) ? (int?)null : r.GetInt32(16),
                        CanBeDeleted = r.GetBoolean(17),
                        IsEndTimeUnknown = r.IsDBNull(18) ? (bool?)null : r.GetBoolean(18),
                        Id = r.GetInt32(19),
                        TimeZoneInfos = new SourceTimeZoneInfo[0],
                        TimeZoneTransitions = new SourceTimeZoneTransition[0],
                        TagSourceInstanceUids = new string[0]
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested).ToList();

                    // Cache query results
                    var givenTimesheetIds = timesheets.Select(i => i.Id).ToArray();
                    // Declared outside the profiler block so they outlive it. An ILookup returns
                    // an empty sequence for an id with no rows, so a timesheet without child rows
                    // gets empty arrays, never null.
                    ILookup<int, SourceTimeZoneInfo> timeZoneInfos;
                    ILookup<int, SourceTimeZoneTransition> timeZoneTransitions;
                    ILookup<int, string> tagSourceInstanceUids;
                    
                    using (Profiler.Task("get all related data for given timesheets", connectionString: null))
                    {
                        // Time zone infos and transitions are not sorted, so several transitions
                        // for one timesheet keep the order in which they were read.
                        const string queryTimeZoneInfos = @"SELECT [TimesheetId], [BaseUtcOffsetTicks], [DisplayName], [StandardDisplayName], [DaylightDisplayName], [SupportsDaylightSavingTime] FROM [srv.TimesheetsTimeZoneInfos] WHERE [TimesheetId] IN (@IDs)";
                        const string queryTimeZoneTransitions = @"SELECT [TimesheetId], [AbsoluteTicks], [DaylightOffsetTicks], [DaylightDelta], [IsDaylight], [TimeOfDay] FROM [srv.TimesheetsTimeZoneTransitions] WHERE [TimesheetId] IN (@IDs)";
                        // Only this child query sorts. ToLookup keeps source order within each
                        // key, so each timesheet's uid array follows Sequence; for example, rows
                        // with Sequence 2, 0, 1 come out as 0, 1, 2.
                        const string queryTagSourceInstanceUids = @"SELECT [TimesheetId], [Uid], [Type], [Sequence] FROM [srv.TimesheetsTagSourceInstanceUids] WHERE [TimesheetId] IN (@IDs) ORDER BY [TimesheetId] ASC, [Sequence] ASC";

                        timeZoneInfos = connection.Query(queryTimeZoneInfos, r => new SourceTimeZoneInfo
                        {
                            TimesheetId = r.GetInt32(0),
                            BaseUtcOffsetTicks = r.GetInt64(1),
                            DisplayName = r.IsDBNull(2) ? null : r.GetString(2),
                            StandardDisplayName = r.IsDBNull(3) ? null : r.GetString(3),
                            DaylightDisplayName = r.IsDBNull(4) ? null : r.GetString(4),
                            SupportsDaylightSavingTime = r.GetBoolean(5)
                        }, new KeyValuePair<string, object>("IDs", givenTimesheetIds)).ToLookup(a => a.TimesheetId, a => a);

                        timeZoneTransitions = connection.Query(queryTimeZoneTransitions, r => new SourceTimeZoneTransition
                        {
                            TimesheetId = r.GetInt32(0),
                            AbsoluteTicks = r.GetInt64(1),
                            DaylightOffsetTicks = r.GetInt64(2),
                            DaylightDelta = r.GetInt64(3),
                            IsDaylight = r.GetBoolean(4),
                            TimeOfDay = r.GetDateTime(5)
                        }, new KeyValuePair<string, object>("IDs", givenTimesheetIds)).ToLookup(a => a.TimesheetId, a => a);

                        // Type is read into each object, but the lookup keeps only Uid, so the
                        // type of each instance uid is not passed on.
                        tagSourceInstanceUids = connection.Query(queryTagSourceInstanceUids, r => new SourceTagSourceInstanceUid
                        {
                            TimesheetId = r.GetInt32(0),
                            Uid = r.GetString(1),
                            Type = r.GetString(2)
                        }, new KeyValuePair<string, object>("IDs", givenTimesheetIds)).ToLookup(a => a.TimesheetId, a => a.Uid);
                    }

                    // Populate results with cache
                    foreach (var sourceTimeSheet in timesheets)
                    {
                        // This loop throws on cancellation instead of ending quietly as the
                        // TakeWhile streams do.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Indexing a lookup with an absent key is allowed and yields nothing, so
                        // these three lines never throw for a timesheet without child rows.
                        sourceTimeSheet.TimeZoneInfos = timeZoneInfos[sourceTimeSheet.Id].ToArray();
                        sourceTimeSheet.TimeZoneTransitions = timeZoneTransitions[sourceTimeSheet.Id].ToArray();
                        sourceTimeSheet.TagSourceInstanceUids = tagSourceInstanceUids[sourceTimeSheet.Id].ToArray();
                        // Each timesheet is yielded right after its arrays are filled. The three
                        // lookups stay in memory until enumeration ends.
                        yield return sourceTimeSheet;
                    }
                }
            }
        }
        
        /// <summary>
        /// Streams tag shortcuts in engine order. GroupId is stored as an integer but converted to
        /// a string here, so 42 becomes "42", while a null column stays null.
        /// </summary>
        public IEnumerable<SourceTagShortcut> GetTagShortcuts(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTagShortcuts", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [Key], [Name], [GroupId], [Sequence] FROM [TagShortcuts]";

                    var tagShortcuts = connection.Query(query, r => new SourceTagShortcut
                    {
                        Id = r.GetInt32(0),
                        ShortcutKey = r.IsDBNull(1) ? null : r.GetString(1),
                        Name = r.IsDBNull(2) ? null : r.GetString(2),
                        GroupId = r.IsDBNull(3) ? null : r.GetInt32(3).ToString(),
                        Sequence = r.GetInt32(4)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var tagShortcut in tagShortcuts)
                    {
                        yield return tagShortcut;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the pinned tags from the JSON in the Value column of the
        /// PinnedTagsListSerialized row. The JSON is deserialized as a wrapper document, and only
        /// its PinnedTags array is returned. A null scalar returns null. This method is not an
        /// iterator, so it runs when called.
        /// </summary>
        public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetPinnedTags", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'PinnedTagsListSerialized'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(serializedDocument, JsonSettings.Default).PinnedTags;
                }
            }
        }
        
        /// <summary>
        /// Like each single-document reader down to GetQuickBooksExportSettings, this reads the
        /// Value column of one ctlSettings row chosen by a fixed Id. It deserializes the whole
        /// value into its own type with JsonSettings.Default and returns null when the scalar is
        /// null.
        /// </summary>
        public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetLastActiveTagController", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'ActiveTagControllerSerialized'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourceLastActiveTagController>(serializedDocument, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Reads the row with Id LastStopwatchTagSerialized and deserializes it directly, without
        /// the wrapper used for pinned tags.
        /// </summary>
        public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetLastStopwatchTag", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'LastStopwatchTagSerialized'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourceLastStopwatchTag>(serializedDocument, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Reads the row with Id TimerDurationsSerialized; the whole JSON becomes one
        /// SourceLastTimerDurations.
        /// </summary>
        public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetLastTimerDurations", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'TimerDurationsSerialized'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourceLastTimerDurations>(serializedDocument, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Reads the row with Id PomodoroTagSerialized into SourceLastPomodoroTag.
        /// </summary>
        public SourceLastPomodoroTag GetLastPomodoroTag(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetLastPomodoroTag", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'PomodoroTagSerialized'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourceLastPomodoroTag>(serializedDocument, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Reads the row with Id RecentSearchesDocument into SourceRecentSearches.
        /// </summary>
        public SourceRecentSearches GetRecentSearches(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetRecentSearches", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'RecentSearchesDocument'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourceRecentSearches>(serializedDocument, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Reads the row with Id SettingsSerialized. As in the other readers, the target type is
        /// fixed by the method, not by anything stored in the row.
        /// </summary>
        public SourceQuickBooksExportSettings GetQuickBooksExportSettings(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetQuickBooksExportSettings", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSettings] WHERE [Id] = 'SettingsSerialized'";
                    var serializedDocument = connection.ExecuteScalar<string>(query);

                    return serializedDocument == null ? null : JsonConvert.DeserializeObject<SourceQuickBooksExportSettings>(serializedDocument, JsonSettings.Default);
                }
            }
        }

        /// <summary>
        /// Streams the tag-source instance rows. Every column may be null, including Key and
        /// ServerId. Text columns such as Customizations, UpgradeInfo, AccountInfo, StateInfo and
        /// InstanceSettings are passed on as raw strings without parsing.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceDocument> GetTagSourceInstanceDocuments(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTagSourceInstanceDocuments", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [ClassName], [DisplayName], [Key], [ServerId], [LatestImportDate], [LatestSuccessfulImportDate], [IsEnabled], [Customizations], [UpgradeInfo], [DeletedOnServer], [ClientDeletedAfter], [AccountInfo], [StateInfo], [InstanceSettings], [InstanceDescription] FROM [refs.TagSourceInstanceDocuments]";

                    var documents = connection.Query(query, r => new SourceTagSourceInstanceDocument
                    {
                        ClassName = r.IsDBNull(0) ? null : r.GetString(0),
                        DisplayName = r.IsDBNull(1) ? null : r.GetString(1),
                        Key = r.IsDBNull(2) ? null : r.GetString(2),
                        ServerId = r.IsDBNull(3) ? null : r.GetString(3),
                        LatestImportDate = r.IsDBNull(4) ? (DateTime?)null : r.GetDateTime(4),
                        LatestSuccessfulImportDate = r.IsDBNull(5) ? (DateTime?)null : r.GetDateTime(5),
                        IsEnabled = r.IsDBNull(6) ? (bool?)null : r.GetBoolean(6),
                        Customizations = r.IsDBNull(7) ? null : r.GetString(7),
                        UpgradeInfo = r.IsDBNull(8) ? null : r.GetString(8),
                        DeletedOnServer = r.IsDBNull(9) ? (bool?)null : r.GetBoolean(9),
                        ClientDeletedAfter = r.IsDBNull(10) ? (bool?)null : r.GetBoolean(10),
                        AccountInfo = r.IsDBNull(11) ? null : r.GetString(11),
                        StateInfo = r.IsDBNull(12) ? null : r.GetString(12),
                        InstanceSettings = r.IsDBNull(13) ? null : r.GetString(13),
                        InstanceDescription = r.IsDBNull(14) ? null : r.GetString(14)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var document in documents)
                    {
                        yield return document;
                    }
                }
            }
        }

        /// <summary>
        /// Streams the cached tag-source rows. All six columns may be null, and Data and Result are
        /// kept as raw strings.
        /// </summary>
        public IEnumerable<SourceTagSourceInstanceCacheDocument> GetTagSourceInstanceCacheDocuments(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTagSourceInstanceCacheDocuments", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Type], [SerializeType], [ServerId], [CreationDatetime], [Data], [Result] FROM [refs.TagSourceInstanceCacheDocuments]";

                    var documents = connection.Query(query, r => new SourceTagSourceInstanceCacheDocument
                    {
                        Type = r.IsDBNull(0) ? null : r.GetString(0),
                        SerializeType = r.IsDBNull(1) ? null : r.GetString(1),
                        ServerId = r.IsDBNull(2) ? null : r.GetString(2),
                        CreationDatetime = r.IsDBNull(3) ? (DateTime?)null : r.GetDateTime(3),
                        Data = r.IsDBNull(4) ? null : r.GetString(4),
                        Result = r.IsDBNull(5) ? null : r.GetString(5)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var document in documents)
                    {
                        yield return document;
                    }
                }
            }
        }

        /// <summary>
        /// Streams rows of the Servers table, flattening the certificate and schedule settings into
        /// properties with prefixed names. Id, DocumentType, Version and the three submit and join
        /// dates must hold values. Schedule flags such as IsPausable are read as nullable ints, not
        /// booleans.
        /// </summary>
        public IEnumerable<SourceServer> GetServers(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetServers", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [DocumentType], [Version], [OwnerName], [OwnerEmail], [PublicAddress], [PrivateKey], [PublicKey], [Status], [LastSubmitDatetime], [LastSubmitDatetimeAllLocal], [LastJoinDatetime], [RemoteId], [ServerClientCertificate_TagGroupSigningPublicKeyXml], [ServerClientCertificate_ServerUid], [ServerClientCertificate_ClientUid], [ServerClientCertificate_ClientEmail], [ServerClientCertificate_AdvertisedPublicServerAddress], [ServerClientCertificate_ServerPublicKeyXml], [ServerClientCertificate_CertificateCreatedDatetime], [ServerClientCertificate_Base64Signature], [ScheduleConfiguration_DocumentType], [ScheduleConfiguration_Version], [ScheduleConfiguration_SyncScheduleHourOfDay], [ScheduleConfiguration_SyncScheduleFrequencyDays], [ScheduleConfiguration_TryAgainHours], [ScheduleConfiguration_DeletedPeriodDays], [ScheduleConfiguration_AutomaticSyncOff], [ScheduleConfiguration_AutomaticSyncOn], [ScheduleConfiguration_SyncEveryScheduleHours], [ScheduleConfiguration_TimeFrameFrom], [ScheduleConfiguration_TimeFrameTo], [ScheduleConfiguration_IsUsingTimeFrame], [ScheduleConfiguration_IsPausable], [ScheduleConfiguration_HasSuspend], [ScheduleConfiguration_AbsenceDetectionCycleMilliseconds], [ScheduleConfiguration_StartSupendingAfterLockingScreenMilliseconds] FROM [Servers]";

                    // The 37 columns are mapped by position, 0 through 36. Adding a column to the
                    // SELECT without shifting every later ordinal would put values into the wrong
                    // properties or fail on a type mismatch.
                    var servers = connection.Query(query, r => new SourceServer
                    {
                        Id = r.GetInt32(0),
                        DocumentType = r.GetString(1),
                        Version = r.GetInt32(2),
                        OwnerName = r.IsDBNull(3) ? null : r.GetString(3),
                        OwnerEmail = r.IsDBNull(4) ? null : r.GetString(4),
                        PublicAddress = r.IsDBNull(5) ? null : r.GetString(5),
                        PrivateKey = r.IsDBNull(6) ? null : r.GetString(6),
                        PublicKey = r.IsDBNull(7) ? null : r.GetString(7),
                        Status = r.IsDBNull(8) ? (int?)null : r.GetInt32(8),
                        LastSubmitDatetime = r.GetDateTime(9),
                        LastSubmitDatetimeAllLocal = r.GetDateTime(10),
                        LastJoinDatetime = r.GetDateTime(11),
                        RemoteId = r.IsDBNull(12) ? null : r.GetString(12),
                        ServerClientCertificate_TagGroupSigningPublicKeyXml = r.IsDBNull(13) ? null : r.GetString(13),
                        ServerClientCertificate_ServerUid = r.IsDBNull(14) ? null : r.GetString(14),
                        ServerClientCertificate_ClientUid = r.IsDBNull(15) ? null : r.GetString(15),
                        ServerClientCertificate_ClientEmail = r.IsDBNull(16) ? null : r.GetString(16),
                        ServerClientCertificate_AdvertisedPublicServerAddress = r.IsDBNull(17) ? null : r.GetString(17),
                        ServerClientCertificate_ServerPublicKeyXml = r.IsDBNull(18) ? null : r.GetString(18),
                        ServerClientCertificate_CertificateCreatedDatetime = r.IsDBNull(19) ? (DateTime?)null : r.GetDateTime(19),
                        ServerClientCertificate_Base64Signature = r.IsDBNull(20) ? null : r.GetString(20),
                        ScheduleConfiguration_DocumentType = r.IsDBNull(21) ? null : r.GetString(21),
                        ScheduleConfiguration_Version = r.IsDBNull(22) ? (int?)null : r.GetInt32(22),
                        ScheduleConfiguration_SyncScheduleHourOfDay = r.IsDBNull(23) ? (int?)null : r.GetInt32(23),
                        ScheduleConfiguration_SyncScheduleFrequencyDays = r.IsDBNull(24) ? (int?)null : r.GetInt32(24),
                        ScheduleConfiguration_TryAgainHours = r.IsDBNull(25) ? (int?)null : r.GetInt32(25),
                        ScheduleConfiguration_DeletedPeriodDays = r.IsDBNull(26) ? (int?)null : r.GetInt32(26),
                        ScheduleConfiguration_AutomaticSyncOff = r.IsDBNull(27) ? (int?)null : r.GetInt32(27),
                        ScheduleConfiguration_AutomaticSyncOn = r.IsDBNull(28) ? (int?)null : r.GetInt32(28),
                        ScheduleConfiguration_SyncEveryScheduleHours = r.IsDBNull(29) ? (int?)null : r.GetInt32(29),
                        ScheduleConfiguration_TimeFrameFrom = r.IsDBNull(30) ? (int?)null : r.GetInt32(30),
                        ScheduleConfiguration_TimeFrameTo = r.IsDBNull(31) ? (int?)null : r.GetInt32(31),
                        ScheduleConfiguration_IsUsingTimeFrame = r.IsDBNull(32) ? (int?)null : r.GetInt32(32),
                        ScheduleConfiguration_IsPausable = r.IsDBNull(33) ? (int?)null : r.GetInt32(33),
                        ScheduleConfiguration_HasSuspend = r.IsDBNull(34) ? (int?)null : r.GetInt32(34),
                        ScheduleConfiguration_AbsenceDetectionCycleMilliseconds = r.IsDBNull(35) ? (int?)null : r.GetInt32(35),
                        ScheduleConfiguration_StartSupendingAfterLockingScreenMilliseconds = r.IsDBNull(36) ? (int?)null : r.GetInt32(36)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var server in servers)
                    {
                        yield return server;
                    }
                }
            }
        }

        /// <summary>
        /// Reads refs.ServerDocuments, which has the Servers columns plus
        /// LastJoinDatetimeCheckFailed, DownloadingStatus and a certificate expiration date. Here
        /// every column may be null, and Id and Status are strings rather than ints.
        /// </summary>
        public IEnumerable<SourceServerDocument> GetServerDocuments(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetServerDocuments", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [DocumentType], [Version], [OwnerName], [OwnerEmail], [PublicAddress], [PrivateKey], [PublicKey], [Status], [LastSubmitDatetime], [LastSubmitDatetimeAllLocal], [LastJoinDatetime], [LastJoinDatetimeCheckFailed], [RemoteId], [DownloadingStatus], [ServerClientCertificate_TagGroupSigningPublicKeyXml], [ServerClientCertificate_ServerUid], [ServerClientCertificate_ClientUid], [ServerClientCertificate_ClientEmail], [ServerClientCertificate_AdvertisedPublicServerAddress], [ServerClientCertificate_ServerPublicKeyXml], [ServerClientCertificate_CertificateCreatedDatetime], [ServerClientCertificate_CertificateExpirationDatetime], [ServerClientCertificate_Base64Signature], [ScheduleConfiguration_DocumentType], [ScheduleConfiguration_Version], [ScheduleConfiguration_SyncScheduleHourOfDay], [ScheduleConfiguration_SyncScheduleFrequencyDays], [ScheduleConfiguration_TryAgainHours], [ScheduleConfiguration_DeletedPeriodDays], [ScheduleConfiguration_AutomaticSyncOff], [ScheduleConfiguration_AutomaticSyncOn], [ScheduleConfiguration_SyncEveryScheduleHours], [ScheduleConfiguration_TimeFrameFrom], [ScheduleConfiguration_TimeFrameTo], [ScheduleConfiguration_IsUsingTimeFrame], [ScheduleConfiguration_IsPausable], [ScheduleConfiguration_HasSuspend], [ScheduleConfiguration_AbsenceDetectionCycleMilliseconds], [ScheduleConfiguration_StartSupendingAfterLockingScreenMilliseconds] FROM [refs.ServerDocuments]";

                    // The 40 columns are mapped by position, 0 through 39. From column 12 on, the
                    // ordinals differ from GetServers; for example, the schedule settings start at
                    // 24 here but at 21 there.
                    var serverDocuments = connection.Query(query, r => new SourceServerDocument
                    {
                        Id = r.IsDBNull(0) ? null : r.GetString(0),
                        DocumentType = r.IsDBNull(1) ? null : r.GetString(1),
                        Version = r.IsDBNull(2) ? (int?)null : r.GetInt32(2),
                        OwnerName = r.IsDBNull(3) ? null : r.GetString(3),
                        OwnerEmail = r.IsDBNull(4) ? null : r.GetString(4),
                        PublicAddress = r.IsDBNull(5) ? null : r.GetString(5),
                        PrivateKey = r.IsDBNull(6) ? null : r.GetString(6),
                        PublicKey = r.IsDBNull(7) ? null : r.GetString(7),
                        Status = r.IsDBNull(8) ? null : r.GetString(8),
                        LastSubmitDatetime = r.IsDBNull(9) ? (DateTime?)null : r.GetDateTime(9),
                        LastSubmitDatetimeAllLocal = r.IsDBNull(10) ? (DateTime?)null : r.GetDateTime(10),
                        LastJoinDatetime = r.IsDBNull(11) ? (DateTime?)null : r.GetDateTime(11),
                        LastJoinDatetimeCheckFailed = r.IsDBNull(12) ? (bool?)null : r.GetBoolean(12),
                        RemoteId = r.IsDBNull(13) ? null : r.GetString(13),
                        DownloadingStatus = r.IsDBNull(14) ? null : r.GetString(14),
                        ServerClientCertificate_TagGroupSigningPublicKeyXml = r.IsDBNull(15) ? null : r.GetString(15),
                        ServerClientCertificate_ServerUid = r.IsDBNull(16) ? null : r.GetString(16),
                        ServerClientCertificate_ClientUid = r.IsDBNull(17) ? null : r.GetString(17),
                        ServerClientCertificate_ClientEmail = r.IsDBNull(18) ? null : r.GetString(18),
                        ServerClientCertificate_AdvertisedPublicServerAddress = r.IsDBNull(19) ? null : r.GetString(19),
                        ServerClientCertificate_ServerPublicKeyXml = r.IsDBNull(20) ? null : r.GetString(20),
                        ServerClientCertificate_CertificateCreatedDatetime = r.IsDBNull(21) ? (DateTime?)null : r.GetDateTime(21),
                        ServerClientCertificate_CertificateExpirationDatetime = r.IsDBNull(22) ? (DateTime?)null : r.GetDateTime(22),
                        ServerClientCertificate_Base64Signature = r.IsDBNull(23) ? null : r.GetString(23),
                        ScheduleConfiguration_DocumentType = r.IsDBNull(24) ? null : r.GetString(24),
                        ScheduleConfiguration_Version = r.IsDBNull(25) ? (int?)null : r.GetInt32(25),
                        ScheduleConfiguration_SyncScheduleHourOfDay = r.IsDBNull(26) ? (int?)null : r.GetInt32(26),
                        ScheduleConfiguration_SyncScheduleFrequencyDays = r.IsDBNull(27) ? (int?)null : r.GetInt32(27),
                        ScheduleConfiguration_TryAgainHours = r.IsDBNull(28) ? (int?)null : r.GetInt32(28),
                        ScheduleConfiguration_DeletedPeriodDays = r.IsDBNull(29) ? (int?)null : r.GetInt32(29),
                        ScheduleConfiguration_AutomaticSyncOff = r.IsDBNull(30) ? (int?)null : r.GetInt32(30),
                        ScheduleConfiguration_AutomaticSyncOn = r.IsDBNull(31) ? (int?)null : r.GetInt32(31),
                        ScheduleConfiguration_SyncEveryScheduleHours = r.IsDBNull(32) ? (int?)null : r.GetInt32(32),
                        ScheduleConfiguration_TimeFrameFrom = r.IsDBNull(33) ? (int?)null : r.GetInt32(33),
                        ScheduleConfiguration_TimeFrameTo = r.IsDBNull(34) ? (int?)null : r.GetInt32(34),
                        ScheduleConfiguration_IsUsingTimeFrame = r.IsDBNull(35) ? (int?)null : r.GetInt32(35),
                        ScheduleConfiguration_IsPausable = r.IsDBNull(36) ? (int?)null : r.GetInt32(36),
                        ScheduleConfiguration_HasSuspend = r.IsDBNull(37) ? (int?)null : r.GetInt32(37),
                        ScheduleConfiguration_AbsenceDetectionCycleMilliseconds = r.IsDBNull(38) ? (int?)null : r.GetInt32(38),
                        ScheduleConfiguration_StartSupendingAfterLockingScreenMilliseconds = r.IsDBNull(39) ? (int?)null : r.GetInt32(39)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var serverDocument in serverDocuments)
                    {
                        yield return serverDocument;
                    }
                }
            }
        }

        /// <summary>
        /// Streams timeline share rows. FetchingFromDateTime and CurrentServerFetching are read as
        /// strings, while the other date columns are read as DateTime values.
        /// </summary>
        public IEnumerable<SourceTimelineShare> GetTimelineShares(CancellationToken cancellationToken)
        {
            using (Profiler.Task("GetTimelineShares", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Id], [TimelineId], [ServerUid], [ServerClientUid], [SelectEndDateTime], [DownloadStartDateTime], [FetchingFromDateTime], [KeepIDsFromDateTime], [CurrentServerFetching] FROM [TimelineShare]";

                    var timelineShares = connection.Query(query, r => new SourceTimelineShare
                    {
                        Id = r.GetInt32(0),
                        TimelineId = r.GetInt32(1),
                        ServerUid = r.IsDBNull(2) ? null : r.GetString(2),
                        ServerClientUid = r.IsDBNull(3) ? null : r.GetString(3),
                        SelectEndDateTime = r.IsDBNull(4) ? (DateTime?)null : r.GetDateTime(4),
                        DownloadStartDateTime = r.IsDBNull(5) ? (DateTime?)null : r.GetDateTime(5),
                        FetchingFromDateTime = r.IsDBNull(6) ? null : r.GetString(6),
                        KeepIDsFromDateTime = r.IsDBNull(7) ? (DateTime?)null : r.GetDateTime(7),
                        CurrentServerFetching = r.IsDBNull(8) ? null : r.GetString(8)
                    }).TakeWhile(i => !cancellationToken.IsCancellationRequested);

                    foreach (var timelineShare in timelineShares)
                    {
                        yield return timelineShare;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the invoicing-plugin export documents. The documents are read into a list first,
        /// then their projects are attached by matching on the document id, and the projects'
        /// entries on the project id.
        /// </summary>
        public IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument> GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken cancellationToken)
        {
            // Three queries run before anything is yielded: documents, then projects for the
            // loaded document ids, then entries for the loaded project ids. Each later query
            // depends on the ids returned by the one before it.
            using (Profiler.Task("GetFreshBooksDailyTimeEntryPerProjectDocuments", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    // After this check, the inner block scopes the query strings and intermediate
                    // results to the read.
                    cancellationToken.ThrowIfCancellationRequested();

                    {
                        const string query = @"SELECT [Id], [Mode], [ConnectionId], [StartOfWeek], [DayPeriodStart], [DayPeriodEnd], [ExportDate], [Version] FROM [FreshBooksDailyTimeEntryPerProjectDocuments]";

                        // ToList is needed because this list supplies the ids for the project
                        // query and is iterated again in the final loop. A cancelled read leaves a
                        // shorter list; the loop below then throws at its first check if the list
                        // is not empty.
                        var sourceFreshBooksDailyTimeEntryPerProjectDocuments = connection.Query(query, r => new SourceFreshBooksDailyTimeEntryPerProjectDocument
                        {
                            Id = r.GetInt32(0),
                            Mode = r.IsDBNull(1) ? (int?)null : r.GetInt32(1),
                            ConnectionId = r.IsDBNull(2) ? null : r.GetString(2),
                            StartOfWeek = r.IsDBNull(3) ? (int?)null : r.GetInt32(3),
                            DayPeriodStart = r.IsDBNull(4) ? (DateTime?)null : r.GetDateTime(4),
                            DayPeriodEnd = r.IsDBNull(5) ? (DateTime?)null : r.GetDateTime(5),
                            ExportDate = r.IsDBNull(6) ? (DateTime?)null : r.GetDateTime(6),
                            Version = r.IsDBNull(7) ? (int?)null : r.GetInt32(7),
                            Projects = new SourceFreshBooksDailyTimeEntryPerProjectDocument.Project[0]
                        }).TakeWhile(i => !cancellationToken.IsCancellationRequested).ToList();

                        // Neither the project query nor the entry query has an ORDER BY.
                        var queryProjects = @"SELECT [Id], [FreshBooksDailyTimeEntryPerProjectDocumentId], [ProjectId], [ProjectName], [Hours], [TeuxShare], [HoursShareTeux] FROM [FreshBooksDailyTimeEntryPerProjectDocumentProject] WHERE [FreshBooksDailyTimeEntryPerProjectDocumentId] IN (@FreshBooksDailyTimeEntryPerProjectDocumentIds)";
                        var queryEntries = @"SELECT [Id], [FreshBooksDailyTimeEntryPerProjectDocumentProjectId], [DateTimeStart], [DateTimeEnd], [Description], [IsOverrideValue], [Subject], [StateKeyMatchList] FROM [FreshBooksDailyTimeEntryPerProjectDocumentProjectEntry] WHERE [FreshBooksDailyTimeEntryPerProjectDocumentProjectId] IN (@FreshBooksDailyTimeEntryPerProjectDocumentProjectIds)";
                        
                        // Projects for all loaded documents are read in one query rather than one
                        // query per document. Hours and HoursShareTeux are read as decimals, so a
                        // value such as 1.25 keeps its exact digits.
                        var sourceProjects = connection.Query(queryProjects, r => new SourceFreshBooksDailyTimeEntryPerProjectDocument.Project
                        {
                            Id = r.GetInt32(0),
                            FreshBooksDailyTimeEntryPerProjectDocumentId = r.GetInt32(1),
                            ProjectId = r.IsDBNull(2) ? null : r.GetString(2),
                            ProjectName = r.IsDBNull(3) ? null : r.GetString(3),
                            Hours = r.IsDBNull(4) ? (decimal?)null : r.GetDecimal(4),
                            TeuxShare = r.IsDBNull(5) ? (int?)null : r.GetInt32(5),
                            HoursShareTeux = r.IsDBNull(6) ? (decimal?)null : r.GetDecimal(6),
                            Entries = new SourceFreshBooksDailyTimeEntryPerProjectDocument.ProjectEntry[0]
                        }, new KeyValuePair<string, object>("FreshBooksDailyTimeEntryPerProjectDocumentIds", sourceFreshBooksDailyTimeEntryPerProjectDocuments.Select(i => i.Id).ToArray())).ToArray();

                        // Entries are fetched only for projects that matched a loaded document.
                        // Description, IsOverrideValue, Subject and StateKeyMatchList are all read
                        // with GetBoolean, so those columns must hold bit values or null.
                        var sourceEntries = connection.Query(queryEntries, r => new SourceFreshBooksDailyTimeEntryPerProjectDocument.ProjectEntry
                        {
                            Id = r.GetInt32(0),
                            FreshBooksDailyTimeEntryPerProjectDocumentProjectId = r.GetInt32(1),
                            DateTimeStart = r.IsDBNull(2) ? (DateTime?)null : r.GetDateTime(2),
                            DateTimeEnd = r.IsDBNull(3) ? (DateTime?)null : r.GetDateTime(3),
                            Description = r.IsDBNull(4) ? (bool?)null : r.GetBoolean(4),
                            IsOverrideValue = r.IsDBNull(5) ? (bool?)null : r.GetBoolean(5),
                            Subject = r.IsDBNull(6) ? (bool?)null : r.GetBoolean(6),
                            StateKeyMatchList = r.IsDBNull(7) ? (bool?)null : r.GetBoolean(7)
                        }, new KeyValuePair<string, object>("FreshBooksDailyTimeEntryPerProjectDocumentProjectIds", sourceProjects.Select(i => i.Id).ToArray())).ToArray();

                        foreach (var sourceFreshBooksDailyTimeEntryPerProjectDocument in sourceFreshBooksDailyTimeEntryPerProjectDocuments)
                        {
                            // Checked per document, and throws, like the timesheet loop.
                            cancellationToken.ThrowIfCancellationRequested();
                            // Each document gets the projects whose document id equals its own, in
                            // project order, and each project its entries; empty arrays when none match.
                            sourceFreshBooksDailyTimeEntryPerProjectDocument.Projects = sourceProjects.Where(i => i.FreshBooksDailyTimeEntryPerProjectDocumentId == sourceFreshBooksDailyTimeEntryPerProjectDocument.Id).ToArray();
                            // With D documents, P projects and E entries, attaching takes about D
                            // × P plus P × E comparisons. A project that matches no document never
                            // has its Entries scanned.
                            foreach (var project in sourceFreshBooksDailyTimeEntryPerProjectDocument.Projects)
                                project.Entries = sourceEntries.Where(i => i.FreshBooksDailyTimeEntryPerProjectDocumentProjectId == project.Id).ToArray();
                            // A document is yielded only after all its projects have their
                            // entries.
                            yield return sourceFreshBooksDailyTimeEntryPerProjectDocument;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads one named counter from the ctlSequences table. The name appears in the profiler
        /// label as well as in the query. This method runs immediately and returns int?, so callers
        /// must be ready for a null result.
        /// </summary>
        public int? GetSequenceValue(string sequenceName, CancellationToken cancellationToken)
        {
            using (Profiler.Task($"GetSequenceValue('{sequenceName}')", connectionString: null))
            {
                using (var connection = CreateOpenedConnection(cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    const string query = @"SELECT [Value] FROM [ctlSequences] WHERE [Id] = @SequenceName";
                    // The name goes in as a parameter, so any characters in it are treated as
                    // data, not SQL.
                    return connection.ExecuteScalar<int?>(query, new KeyValuePair<string, object>("SequenceName", sequenceName));
                }
            }
        }

        /// <summary>
        /// Creates and opens a new connection for one caller, who owns it and must dispose it;
        /// every public method does this with a using block. The token is checked before the open,
        /// so an operation that is already cancelled never touches the file. An exception from Open
        /// reaches the caller.
        /// </summary>
        private SqlCeConnection CreateOpenedConnection(CancellationToken cancellationToken)
        {
            using (Profiler.Task("CreateOpenedConnection", connectionString: null))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A new connection per call means no connection is shared between methods, so two
                // iterators enumerated at the same time each hold their own open connection.
                var connection = new SqlCeConnection(_connectionString);
                connection.Open();
                // Returning from inside the profiler using ends that scope as soon as the
                // connection is handed back, while the connection itself stays open for the
                // caller.
                return connection;
            }
        }
    }
}
