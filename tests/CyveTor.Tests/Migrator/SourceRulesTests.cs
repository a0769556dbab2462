/*
 * Tests for the migrator's source side. The first test builds a small old-format SQLite database
 * with raw SQL and reads it back through SourceDatabaseReader to check how rows become source
 * objects. The second test passes SourceActivity values through EntityValueFactory.CreateActivity
 * and inspects the JSON it produces. The Sha1 helper builds the group-key hashes that the factory
 * is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using Shared.Storage.SQLite;
using Xunit;

namespace CyveTor.Tests.Migrator
{
    public class SourceRulesTests
    {
        /// <summary>
        /// The activity row leaves every Group* column NULL, yet the reader must still return it,
        /// with both group ids null.
        /// </summary>
        [Fact]
        public void ReaderKeepsActivitiesWithoutGroupAndAttachesFreshBooksProjectsAndEntries()
        {
            using (var temp = new TempFolder())
            {
                var path = Path.Combine(temp.Path, "old.sdf");
                // The same file name and password are passed to SourceDatabaseReader below, so the
                // reader opens the database this block writes.
                using (var connection = SQLiteConnectionFactory.Open(path, "pw"))
                using (var command = connection.CreateCommand())
                {
                    // The three per-project tables link by id: project 11 points to document 1
                    // (ConnectionId c1) with NULL numbers, project 10 points to document 2 (c2)
                    // with values, and entry 100 points to project 10.
                    command.CommandText = @"
CREATE TABLE Activities (Id INTEGER, TimelineID INTEGER, UtcStartTime TEXT, UtcEndTime TEXT, LocalStartTime TEXT, LocalEndTime TEXT, LocalDayOfYearId INTEGER, RawTimeZoneOffsetValues TEXT, Type INTEGER, CreateType INTEGER, CreationType INTEGER, GroupId INTEGER, GroupName TEXT, GroupType INTEGER, GroupKey TEXT, GroupTagTreatment INTEGER, Details TEXT, Uids TEXT, ContainsUnknownIds INTEGER, AdjustedStartTime TEXT, AdjustedEndTime TEXT, IsBelongsToCommonTimeline INTEGER);
INSERT INTO Activities (Id, TimelineID, UtcStartTime, UtcEndTime, LocalStartTime, LocalEndTime, LocalDayOfYearId, Type, CreateType, CreationType, ContainsUnknownIds)
    VALUES (1, 1, '2024-03-04 08:00:00', '2024-03-04 09:00:00', '2024-03-04 09:00:00', '2024-03-04 10:00:00', 64, 0, 0, 0, 0);
CREATE TABLE FreshBooksDailyTimeEntryPerProjectDocuments (Id INTEGER, Mode INTEGER, ConnectionId TEXT, StartOfWeek INTEGER, DayPeriodStart TEXT, DayPeriodEnd TEXT, ExportDate TEXT, Version INTEGER);
INSERT INTO FreshBooksDailyTimeEntryPerProjectDocuments (Id, ConnectionId) VALUES (1, 'c1'), (2, 'c2');
CREATE TABLE FreshBooksDailyTimeEntryPerProjectDocumentProject (Id INTEGER, FreshBooksDailyTimeEntryPerProjectDocumentId INTEGER, ProjectId TEXT, ProjectName TEXT, Hours REAL, TeuxShare INTEGER, HoursShareTeux REAL);
INSERT INTO FreshBooksDailyTimeEntryPerProjectDocumentProject VALUES (10, 2, 'p-10', 'Website', 1.5, 3, 0.5), (11, 1, 'p-11', 'Audit', NULL, NULL, NULL);
CREATE TABLE FreshBooksDailyTimeEntryPerProjectDocumentProjectEntry (Id INTEGER, FreshBooksDailyTimeEntryPerProjectDocumentProjectId INTEGER, DateTimeStart TEXT, DateTimeEnd TEXT, Description INTEGER, IsOverrideValue INTEGER, Subject INTEGER, StateKeyMatchList INTEGER);
INSERT INTO FreshBooksDailyTimeEntryPerProjectDocumentProjectEntry VALUES (100, 10, '2024-03-04 09:00:00', '2024-03-04 10:30:00', 1, 0, 1, 0);";
                    // A single ExecuteNonQuery runs the whole multi-statement script, and the
                    // using block closes the connection before the reader opens the file.
                    command.ExecuteNonQuery();
                }
                var reader = new SourceDatabaseReader(path, "pw");

                // Single() fails the test unless the reader returns exactly one activity.
                var activity = reader.GetActivities(1, CancellationToken.None).Single();
                Assert.Null(activity.GroupId);
                Assert.Null(activity.GroupListId);

                var documents = reader.GetFreshBooksDailyTimeEntryPerProjectDocuments(CancellationToken.None).ToArray();
                // Project 11 has NULL Hours, TeuxShare and HoursShareTeux, but it must still be
                // attached to document c1 rather than dropped.
                Assert.Equal("Audit", documents.Single(d => d.ConnectionId == "c1").Projects.Single().ProjectName);
                var website = documents.Single(d => d.ConnectionId == "c2").Projects.Single();
                // Assert.Equal on object arrays compares each boxed element, so the types must
                // match too. The REAL columns must come back as decimal (1.5m, 0.5m) and TeuxShare
                // as int 3.
                Assert.Equal(new object[] { "p-10", "Website", 1.5m, 3, 0.5m }, new object[] { website.ProjectId, website.ProjectName, website.Hours, website.TeuxShare, website.HoursShareTeux });
                var entry = website.Entries.Single();
                // The stored text '2024-03-04 10:30:00' must parse to a DateTime with the same
                // clock time.
                Assert.Equal(new DateTime(2024, 3, 4, 10, 30, 0), entry.DateTimeEnd);
                // The INTEGER value 1 in the Subject column must come back as the bool true.
                Assert.Equal(true, entry.Subject);
            }
        }

        /// <summary>
        /// Both calls use the same activity name, "Active", so the difference in IsIdle can only
        /// come from the group. Group 7 has the hash of "Active" and gives IsIdle false; group 8
        /// has the hash of "Idle" and gives true.
        /// </summary>
        [Fact]
        public void ComputerUsageActivityIsIdleUnlessItsGroupIsActive()
        {
            // Maps source group ids to their key hashes, in the same hex form the old database
            // stores.
            var groupKeyHashes = new Dictionary<int, string> { { 7, Sha1("Active") }, { 8, Sha1("Idle") } };
            // Maps source group ids to target group ids, so the JSON shows GroupId 1 for group 7
            // and 2 for group 8.
            var groupIdMap = new Dictionary<int, int> { { 7, 1 }, { 8, 2 } };
            var start = new DateTimeOffset(2024, 3, 4, 9, 0, 0, TimeSpan.FromHours(1));

            // Only the group id changes between the two calls. The two trailing dictionaries are
            // passed empty.
            string Create(int groupId) => EntityValueFactory.CreateActivity("CyveTor/ComputerUsage",
                new SourceActivity(1, "Active", groupId, null, start, start.AddHours(1), null),
                groupKeyHashes, groupIdMap, new Dictionary<int, int>(), new Dictionary<int, int>()).ToJson();

            // Contains on the raw JSON relies on GroupId and IsIdle being written next to each
            // other and in this order.
            Assert.Contains("\"GroupId\":1,\"IsIdle\":false", Create(7));
            Assert.Contains("\"GroupId\":2,\"IsIdle\":true", Create(8));
        }

        /// <summary>
        /// The old database keeps built-in group keys as SHA-1 hashes in lower-case hex.
        /// </summary>
        private static string Sha1(string key)
        {
            // ComputeHash gives 20 bytes, and each byte is formatted as "x2", so the result is 40
            // lower-case hex characters.
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(key)).Select(b => b.ToString("x2")));
        }
    }
}
