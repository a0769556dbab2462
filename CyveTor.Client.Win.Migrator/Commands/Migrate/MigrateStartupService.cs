/*
 * Copies an old SQL Server Compact database, opened with a password, into a new SQLite store and
 * then moves the finished file into place. StartAsync checks the password before anything is
 * written, so a wrong one ends the run with its own exit code. Inside one transaction it copies
 * each timeline's folders, groups, group lists and activities as JSON rows of an Entity table,
 * each with a new id. On the same connection it then stores tag sources, their caches and a few
 * single settings documents through a document database. The file is moved only after the commit,
 * so a failure before then moves nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.Commands.Migrate.App;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using CyveTor.Storage;
using Microsoft.Data.Sqlite;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Tracker.Migration;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    /// <summary>
    /// Opens the old database with the password, writes all it migrates into the new database
    /// being built, and only when all of it succeeded moves that to &lt;db dir&gt;/CyveTorCore.db.
    /// </summary>
    public class MigrateStartupService : IStartupService
    {
        /// <summary>
        /// Name the finished database gets inside the -d directory; File.Move throws when a file of
        /// this name is already there, and that happens after all the work is done.
        /// </summary>
        public const string CoreDatabaseFileName = "CyveTorCore.db";

        /// <summary>
        /// Path and password of the old database, used only to build the reader.
        /// </summary>
        private readonly MigrateConfiguration _configuration;
        /// <summary>
        /// Only DatabaseDir is read here, as the directory the finished file is moved into.
        /// </summary>
        private readonly MigrateCommandArguments _arguments;
        /// <summary>
        /// Supplies the connection to the database being built and, through its Configuration, the
        /// path of that file, which StartAsync moves at the end.
        /// </summary>
        private readonly StorageConfigurationService _storage;

        public MigrateStartupService(MigrateConfiguration configuration, MigrateCommandArguments arguments, StorageConfigurationService storage)
        {
            _configuration = configuration;
            _arguments = arguments;
            _storage = storage;
        }

        /// <summary>
        /// The order of steps is fixed: password check, then every write inside one transaction,
        /// then the move. Each step runs only when the one before it succeeded.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            var reader = new SourceDatabaseReader(_configuration.SourceDatabasePath, _configuration.DatabasePassword);
            try
            {
                // Only a SqlCeException whose NativeError is the password mismatch becomes a
                // MigrationException with the PasswordNoMatch exit code; any other error,
                // including other SqlCe errors, propagates unchanged.
                reader.AssertPassword(cancellationToken);
            }
            catch (SqlCeException e) when (e.NativeError == SqlCeConnection.PasswordNoMatchNativeError)
            {
                throw new MigrationException(MigratorExitCodes.PasswordNoMatch, "The password does not open " + _configuration.SourceDatabasePath + ".", e);
            }
            Console.WriteLine("Opened {0}.", _configuration.SourceDatabasePath);

            // All timeline rows and documents share this transaction. If anything throws before
            // Commit, disposing it uncommitted rolls back, and the move below is never reached.
            using (var connection = _storage.OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // All timelines are read before the first is migrated; each is then migrated on
                // its own, with entity ids counted from 1 again.
                foreach (var timeline in reader.GetTimelines(cancellationToken).ToArray())
                {
                    MigrateTimeline(reader, connection, timeline, cancellationToken);
                }
                // Documents come after the timelines, in the same transaction and on the same
                // connection.
                await MigrateDocumentsAsync(reader, new DocumentDatabase(connection), cancellationToken).ConfigureAwait(false);
                transaction.Commit();
            }

            // For example, -d C:\Data gives C:\Data\CyveTorCore.db.
            var targetPath = Path.Combine(_arguments.DatabaseDir, CoreDatabaseFileName);
            // CreateDirectory does nothing when the directory already exists.
            Directory.CreateDirectory(_arguments.DatabaseDir);
            // Runs only after the commit and after the connection and transaction have been
            // disposed.
            File.Move(_storage.Configuration.DatabasePath, targetPath);
            Console.WriteLine("Wrote {0}.", targetPath);
        }

        /// <summary>
        /// Inserts one timeline row, then its entities in the order of their references: folders,
        /// groups that refer to folders, group lists that refer to groups, and activities that
        /// refer to all three. Only the groups and group lists that some activity uses are read.
        /// </summary>
        private static void MigrateTimeline(SourceDatabaseReader reader, SqliteConnection connection, SourceTimeline timeline, CancellationToken cancellationToken)
        {
            // The SchemaName column takes the timeline's TypeName.
            Execute(connection, "INSERT INTO Timeline (TimelineId, SchemaName, DisplayName) VALUES (@TimelineId, @SchemaName, @DisplayName)",
                timeline.TimelineId, timeline.TypeName, timeline.DisplayName);

            var folders = reader.GetFolders(timeline.TimelineId, cancellationToken).ToArray();
            var activities = reader.GetActivities(timeline.TimelineId, cancellationToken).ToArray();
            // Only group lists that some activity points to are read, each id once.
            var groupLists = reader.GetGroupLists(activities.Where(a => a.GroupListId != null).Select(a => a.GroupListId.Value).Distinct().ToArray(), cancellationToken).ToArray();
            // Groups used directly by an activity or through one of those group lists; the
            // Distinct below drops the repeats.
            var groupIds = activities.Where(a => a.GroupId != null).Select(a => a.GroupId.Value).Concat(groupLists.SelectMany(l => l.GroupIds));
            var groups = reader.GetGroups(groupIds.Distinct().ToArray(), cancellationToken).ToArray();

            // New entity ids count from 1 for each entity type of the timeline.
            var folderIdMap = new Dictionary<int, int>();
            foreach (var folder in folders)
            {
                // The map entry is added before Insert, so Count already equals the new id. For
                // example, old folder ids 42 then 7 become 1 and 2, and Insert receives 1 and then
                // 2.
                folderIdMap[folder.FolderId] = folderIdMap.Count + 1;
                Insert(connection, timeline, "Folder", folderIdMap.Count, EntityValueFactory.CreateFolder(timeline.TypeName, folder));
            }
            var groupIdMap = new Dictionary<int, int>();
            // Maps each old group id to its Key, which is passed to CreateActivity together with
            // the id maps.
            var groupKeyHashes = new Dictionary<int, string>();
            foreach (var group in groups)
            {
                groupIdMap[group.Id] = groupIdMap.Count + 1;
                groupKeyHashes[group.Id] = group.Key;
                // CreateGroup receives folderIdMap, so folders must already be numbered.
                Insert(connection, timeline, "Group", groupIdMap.Count, EntityValueFactory.CreateGroup(timeline.TypeName, group, folderIdMap));
            }
            var groupListIdMap = new Dictionary<int, int>();
            foreach (var groupList in groupLists)
            {
                groupListIdMap[groupList.GroupListId] = groupListIdMap.Count + 1;
                // CreateGroupList receives groupIdMap, so groups must already be numbered.
                Insert(connection, timeline, "GroupList", groupListIdMap.Count, EntityValueFactory.CreateGroupList(groupList, groupIdMap));
            }
            var relatedActivityIdMap = new Dictionary<int, int>();
            var skipped = 0;
            foreach (var activity in activities)
            {
                // The relatedActivityIdMap passed here holds only the activities inserted before
                // this one, because each activity is added after its values are made.
                var values = EntityValueFactory.CreateActivity(timeline.TypeName, activity, groupKeyHashes, groupIdMap, groupListIdMap, relatedActivityIdMap);
                // A null result leaves the activity out. It gets no new id, so the remaining
                // activities are still numbered without gaps, and it is only counted in skipped.
                if (values == null)
                {
                    skipped++;
                    continue;
                }
                relatedActivityIdMap[activity.ActivityId] = relatedActivityIdMap.Count + 1;
                Insert(connection, timeline, "Activity", relatedActivityIdMap.Count, values);
            }

            // The activity count printed is relatedActivityIdMap.Count, so it covers the inserted
            // activities only.
            Console.WriteLine("Timeline {0}: {1} folders, {2} groups, {3} group lists, {4} activities ({5} with an invalid time interval skipped).",
                timeline.TypeName, folders.Length, groups.Length, groupLists.Length, relatedActivityIdMap.Count, skipped);
        }

        /// <summary>
        /// Tag source instances are saved first because their cache documents refer to them through
        /// the id map; the single settings documents follow.
        /// </summary>
        private static async Task MigrateDocumentsAsync(SourceDatabaseReader reader, DocumentDatabase documentDatabase, CancellationToken cancellationToken)
        {
            var databaseSettings = reader.GetDatabaseSettings(cancellationToken);
            // When there is no settings row, the MigrationInfo gets a null DatabaseId.
            var migrationInfo = new MigrationInfo(databaseSettings == null ? null : databaseSettings.DatabaseId);

            // The new instances are numbered from 1; the map leads from the old ids to them.
            var tagSourceInstanceDatabase = new TagSourceInstanceDatabase(documentDatabase);
            var tagSourceInstanceIdMap = new Dictionary<int, int>();
            foreach (var pair in TagSourceHelper.CreateTagSourceInstanceDocuments(reader, migrationInfo, cancellationToken))
            {
                // Item1 is the old id and Item2 the new document. The new id is set before the
                // save, counting from 1 in the order the helper returns the documents.
                pair.Item2.TagSourceInstanceId = tagSourceInstanceIdMap.Count + 1;
                var saved = await tagSourceInstanceDatabase.SaveAsync(pair.Item2, cancellationToken).ConfigureAwait(false);
                // The map stores the id of the document returned by the save, and the cache
                // documents use that id.
                tagSourceInstanceIdMap[pair.Item1] = saved.TagSourceInstanceId;
            }

            // Configured before any cache is created. The id is taken from TagCombinationListId
            // rather than generated, and Timestamp comes from the computed-timestamp setting and
            // is left out of the serialized document.
            documentDatabase.Configure(DocumentConfiguration.Create<TagCombinationListDto>()
                                                            .SetDocumentType("tag-source-instance-cache")
                                                            .SetId(x => x.TagCombinationListId, isAutomaticallyGenerated: false)
                                                            .SetComputedTimestamp(x => x.Timestamp, x => RandomSequence.Parse(x).Next().Format())
                                                            .DoNotSerialize(x => x.Timestamp));
            // The caches receive tagSourceInstanceIdMap so that they point to the new instance
            // ids.
            var caches = TagSourceHelper.CreateTagSourceInstanceCacheDocuments(reader, tagSourceInstanceIdMap, cancellationToken);
            foreach (var cache in caches)
            {
                await documentDatabase.CreateAsync(cache, cancellationToken).ConfigureAwait(false);
            }
            Console.WriteLine("Tag sources: {0}, with {1} caches.", tagSourceInstanceIdMap.Count, caches.Length);

            // Each single document goes through SaveSingleAsync, which skips null, so a setting
            // missing from the old database leaves no document.
            await SaveSingleAsync(documentDatabase, "quickbooks-settings", QuickBooksSettingsMapper.CreateQuickBooksSettings(reader, cancellationToken), cancellationToken).ConfigureAwait(false);

            var controller = reader.GetLastActiveTagController(cancellationToken);
            // A null source gives null here, so no document is saved; otherwise only the name is
            // copied into the new type.
            await SaveSingleAsync(documentDatabase, "last-active-tag-controller", controller == null ? null : new LastActiveTagController(controller.Name), cancellationToken).ConfigureAwait(false);
            var stopwatch = reader.GetLastStopwatchTag(cancellationToken);
            await SaveSingleAsync(documentDatabase, "last-stopwatch-tag", stopwatch == null ? null : new LastStopwatchTag(stopwatch.Tags, stopwatch.Notes), cancellationToken).ConfigureAwait(false);
            var durations = reader.GetLastTimerDurations(cancellationToken);
            // Each duration pair keeps its key and TimeSpan value in the new list.
            await SaveSingleAsync(documentDatabase, "last-timer-durations", durations == null ? null : new LastTimerDurations(durations.DurationList.Select(d => new LastDurationKeyValuePair(d.Key, d.Value)).ToList()), cancellationToken).ConfigureAwait(false);
            var pomodoro = reader.GetLastPomodoroTag(cancellationToken);
            // The work tag and the break tag may each be null on their own; ToTagNoteCombination
            // passes the null through instead of dereferencing it.
            await SaveSingleAsync(documentDatabase, "last-pomodoro-tag", pomodoro == null ? null : new LastPomodoroTag(ToTagNoteCombination(pomodoro.WorkTag), ToTagNoteCombination(pomodoro.BreakTag)), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null for null; otherwise returns a new combination with the same tags and notes.
        /// </summary>
        private static TagNoteCombination ToTagNoteCombination(SourceTagNoteCombination combination)
        {
            return combination == null ? null : new TagNoteCombination(combination.Tags, combination.Notes);
        }

        /// <summary>
        /// Stores the one document of its type under the id "1"; nothing when the old database had
        /// none.
        /// </summary>
        private static async Task SaveSingleAsync<T>(DocumentDatabase documentDatabase, string documentType, T document, CancellationToken cancellationToken) where T : class
        {
            // A null document returns before Configure, so no configuration is registered for that
            // type.
            if (document == null)
                return;
            // Configured on each call, just before the create, for the one document type being
            // saved.
            documentDatabase.Configure(DocumentConfiguration.Create<T>().SetDocumentType(documentType).SetId(x => 1, isAutomaticallyGenerated: false));
            await documentDatabase.CreateAsync(document, cancellationToken).ConfigureAwait(false);
            Console.WriteLine("Migrated {0}.", documentType);
        }

        /// <summary>
        /// Writes one entity row. The values are serialized to JSON and stored in the [Values]
        /// column, which is bracketed in the SQL because VALUES is an SQL keyword.
        /// </summary>
        private static void Insert(SqliteConnection connection, SourceTimeline timeline, string entityType, int entityId, EntityValues values)
        {
            Execute(connection, "INSERT INTO Entity (TimelineId, EntityType, EntityId, [Values]) VALUES (@TimelineId, @EntityType, @EntityId, @Values)",
                timeline.TimelineId, entityType, entityId, values.ToJson());
        }

        /// <summary>
        /// The values go to the SQL's parameters in the order the SQL names them.
        /// </summary>
        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Every @name in the SQL text is matched, in order of appearance. For example, the
                // Entity insert yields @TimelineId, @EntityType, @EntityId and @Values for its
                // four values.
                var names = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+");
                for (var i = 0; i < values.Length; i++)
                {
                    // Null becomes DBNull.Value so that the parameter stands for SQL NULL. The
                    // values must match the names one for one: a value beyond the last name has no
                    // match, and names[i] throws.
                    command.Parameters.AddWithValue(names[i].Value, values[i] ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
